/*
 * Finds a saved download description in a cache folder and reads single settings out of such an
 * XML description. Exists scans the .dcsu files for one whose url and SaveToFileName elements both
 * match. The MHDownloadStartUpInfo readers take an already loaded document and return the text or
 * number of one element. None of them throw: text readers fall back to an empty string, number
 * readers to -1, and PasswordExists to false.
 */
using System;
using System.Xml;
using System.IO;
using MHDownloader.Classes;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;

namespace MHDownloader {
    public class MHDownloadChecker {

        public MHDownloadChecker() {
        }

        /// <summary>
        /// Returns the path of the first match in the order GetFiles yields. Both comparisons are
        /// exact and case-sensitive. It returns "" when nothing matches, when the folder is
        /// missing, or when any file fails to parse, because one malformed file ends the whole
        /// scan.
        /// </summary>
        public static string Exists(string cachePath, string url, string saveTo) {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try {
                foreach (string dcsu in Directory.GetFiles(cachePath, "*.dcsu")) {
                    doc.Load(dcsu);

                    XmlNode firstNode = doc.SelectSingleNode("//url");
                    XmlNode secondNode = doc.SelectSingleNode("//SaveToFileName");

                    if(firstNode != null && firstNode.InnerText == url && 
                    secondNode != null && secondNode.InnerText == saveTo) {
                        return dcsu;
                    }
                }

                return "";
            } catch {
                return "";
            }
        }

    }

    public class MHDownloadStartUpInfo {

        public MHDownloadStartUpInfo() {
        }

        /// <summary>
        /// The "//" query searches the whole document and uses the first element with that name.
        /// </summary>
        public static string GetOriginalFile(XmlDocument document) {
			try {
				XmlNode node = document.SelectSingleNode("//OriginalFileName");
				if(node != null) {
					return node.InnerText;
				}
				return "";
			} catch {
				return "";
			}
		}

		public static string GetUrl(XmlDocument document) {
			try {
				XmlNode node = document.SelectSingleNode("//url");
				if(node != null) {
					return node.InnerText;
				}
				return "";
			} catch {
				return "";
			}
		}

        public static string GetSaveToFile(XmlDocument document) {
            try {
                XmlNode node = document.SelectSingleNode("//SaveToFileName");
                if (node != null) {
                    return node.InnerText;
                }
                return "";
            } catch {
                return "";
            }
        }

		/// <summary>
		/// Convert.ToInt32 throws on empty, non-numeric or out-of-range text, and that is caught
		/// here. So -1 means the value is absent or unreadable, and a stored -1 cannot be told
		/// apart from either case.
		/// </summary>
		public static int GetNrOfDownloadThreads(XmlDocument document) {
			try {
				XmlNode node = document.SelectSingleNode("//NrOfThreads");
				if(node != null) {
					return Convert.ToInt32(node.InnerText);
				}
				return -1;
			} catch {
				return -1;
			}
		}

		public static int GetChunkSize(XmlDocument document) {
			try {
				XmlNode node = document.SelectSingleNode("//ChunkSize");
				if(node != null) {
					return Convert.ToInt32(node.InnerText);
				}
				return -1;
			} catch {
				return -1;
			}
		}

		/// <summary>
		/// Only the presence of UserName is tested, so an empty UserName element still counts, and
		/// Password is not checked at all.
		/// </summary>
		public static bool PasswordExists(XmlDocument document) {
			try {
				XmlNode node = document.SelectSingleNode("//UserName");
				if(node != null) {
					return true;
				}
				return false;
			} catch {
				return false;
			}
		}

		public static string GetUserName(XmlDocument document) {
			try {
				XmlNode node = document.SelectSingleNode("//UserName");
				if(node != null) {
					return node.InnerText;
				}
				return "";
			} catch {
				return "";
			}
		}

		public static string GetPassword(XmlDocument document) {
			try {
				XmlNode node = document.SelectSingleNode("//Password");
				if(node != null) {
					return node.InnerText;
				}
				return "";
			} catch {
				return "";
			}
		}

		public static int GetLastChunkSize(XmlDocument document) {
			try {
				XmlNode node = document.SelectSingleNode("//LastChunkSize");
				if(node != null) {
					return Convert.ToInt32(node.InnerText);
				}
				return -1;
			} catch {
				return -1;
			}
		}

		/// <summary>
		/// The length is read as an int, so a value above int.MaxValue (2147483647) overflows in
		/// Convert.ToInt32 and comes back as -1.
		/// </summary>
		public static int GetTotalLength(XmlDocument document) {
			try {
				XmlNode node = document.SelectSingleNode("//TotalLength");
				if(node != null) {
					return Convert.ToInt32(node.InnerText);
				}
				return -1;
			} catch {
				return -1;
			}
		}

	}

}
