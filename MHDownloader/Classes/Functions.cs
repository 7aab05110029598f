/*
 * Builds the paths of the program's data files inside one folder under the roaming
 * application-data directory, and checks a license file against an RSA public key embedded in the
 * assembly. The license check reads the key and an embedded XML template from resources. It copies
 * the name, signature and digest values from the license file into that template, then verifies
 * the template's XML signature. The names are returned only when verification succeeds. Every path
 * is built from LocalApplicationDataFolder, so changing that property moves all the files.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace MHDownloader.Classes {
	class Functions {

		/// <summary>
		/// The parts are joined with literal backslashes, so every derived path uses the Windows
		/// separator no matter what the platform uses.
		/// </summary>
		public static string LocalApplicationDataFolder {
			get {
				string appdata = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string folder = "Melrero";
				string subfolder = "DownloadCommander";
				return String.Format(@"{0}\{1}\{2}", appdata, folder, subfolder);
			}
		}

		public static string FullSettingsFilePath {
			get {
				return String.Format(@"{0}\downloader.bin", Functions.LocalApplicationDataFolder);
			}
		}

		public static string FullFileTypesFilePath {
			get {
				return String.Format(@"{0}\filetypes.bin", Functions.LocalApplicationDataFolder);
			}
		}

		public static string FullUsedFileTypesFilePath {
			get {
				return String.Format(@"{0}\UsedFileTypes.bin", Functions.LocalApplicationDataFolder);
			}
		}

		public static string FullDownloadedFilePath {
			get {
				return String.Format(@"{0}\mhdownloaded.bin", Functions.LocalApplicationDataFolder);
			}
		}

		public static string FullDownloadsFilePath {
			get {
				return String.Format(@"{0}\mhdownloads.bin", Functions.LocalApplicationDataFolder);
			}
		}

		public static string FullPasswordFilePath {
			get {
				return String.Format(@"{0}\DownloadCommander.bin", Functions.LocalApplicationDataFolder);
			}
		}

		public static string FullLicenseFilePath {
			get {
				return String.Format(@"{0}\license.xml", Functions.LocalApplicationDataFolder);
			}
		}

		/// <summary>
		/// reference is used only to find the assembly that holds the embedded resources. Both out
		/// values stay empty unless the method returns true.
		/// </summary>
		public static bool GetLicensedUserData(object reference, out string firstname, out string lastname) {
			firstname = "";
			lastname = "";
			if(!File.Exists(Functions.FullLicenseFilePath))
				return (false);
			Stream manifestResourceStream = null;
			string xmlString = string.Empty;
			StreamReader reader;
			// If the resource is absent, GetManifestResourceStream returns null, the StreamReader
			// constructor throws, and the catch turns that into false.
			try {
				manifestResourceStream = reference.GetType().Assembly.GetManifestResourceStream("MHDownloader.Resources.PubKey.xml");
				reader = new StreamReader(manifestResourceStream);
				xmlString = reader.ReadToEnd();
				reader.Close();
			} catch {
				return false;
			}
			RSACryptoServiceProvider key = new RSACryptoServiceProvider();
			key.FromXmlString(xmlString);
			XmlDocument license = new XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities named in the license
			// file.
			license.XmlResolver = null;
			license.Load(Functions.FullLicenseFilePath);

			string tempXmlFile;
			manifestResourceStream = null;
			// This read sits outside the try block, so a missing template throws to the caller
			// instead of returning false.
			manifestResourceStream = reference.GetType().Assembly.GetManifestResourceStream("MHDownloader.Resources.base.xml");
			reader = new StreamReader(manifestResourceStream);
			tempXmlFile = reader.ReadToEnd();
			reader.Close();

			XmlDocument signedXml = new XmlDocument();
			signedXml.LoadXml(tempXmlFile);
			// If any expected license element is absent, SelectSingleNode returns null and reading
			// InnerText throws out of this method.
			signedXml.SelectSingleNode("//firstName").InnerText = license.SelectSingleNode("/DOWNLOADCOMMANDER/FIRSTNAME").InnerText;
			signedXml.SelectSingleNode("//lastName").InnerText = license.SelectSingleNode("/DOWNLOADCOMMANDER/LASTNAME").InnerText;
			// The first SignatureValue and DigestValue in the XML-DSig namespace are overwritten
			// with the license's values. The check below therefore tests the license's signature
			// over a template that now carries the license names.
			XmlNode localeAssemblyValue = signedXml.GetElementsByTagName("SignatureValue", "http://www.w3.org/2000/09/xmldsig#")[0];
			localeAssemblyValue.InnerText = license.SelectSingleNode("/DOWNLOADCOMMANDER/LICENSE").InnerText;
			XmlNode node2 = signedXml.GetElementsByTagName("DigestValue", "http://www.w3.org/2000/09/xmldsig#")[0];
			node2.InnerText = license.SelectSingleNode("/DOWNLOADCOMMANDER/IDENTIFICATION").InnerText;

			SignedXml signedXml2 = new SignedXml(signedXml);
			XmlNode localeFilesNode = signedXml.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
			signedXml2.LoadXml((XmlElement)localeFilesNode);
			// CheckSignature recomputes the digest of the signed content and verifies the
			// signature value with the public key. A changed name, digest or signature makes it
			// return false.
			if(signedXml2.CheckSignature((AsymmetricAlgorithm)key)) {
				firstname = license.SelectSingleNode("/DOWNLOADCOMMANDER/FIRSTNAME").InnerText;
				lastname = license.SelectSingleNode("/DOWNLOADCOMMANDER/LASTNAME").InnerText;
				return true;
			}
			return (false);
		}

	}
}
