using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using MHDownloader.Classes;
using MHFileTypeLib;
using MHHtmlLibrary;
using Xunit;

namespace MHDownloader.Tests
{
	public class LibraryTests
	{
		[Fact]
		public void LicenceIsFalseWithoutALicenceFileAndForOneThatIsNotSigned()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Places.NewFolder());
			string firstname, lastname;
			Assert.False(Functions.GetLicensedUserData(new MHSettings(), out firstname, out lastname));

			Directory.CreateDirectory(Functions.LocalApplicationDataFolder);
			File.WriteAllText(Functions.FullLicenseFilePath, "<DOWNLOADCOMMANDER><FIRSTNAME>A</FIRSTNAME><LASTNAME>B</LASTNAME><LICENSE>AAAA</LICENSE><IDENTIFICATION>AAAA</IDENTIFICATION></DOWNLOADCOMMANDER>");
			Assert.False(Functions.GetLicensedUserData(new MHSettings(), out firstname, out lastname));
			Assert.Equal("", firstname + lastname);
		}

		[Fact]
		public void ResumeFilesAreFoundByUrlAndTargetAndRead()
		{
			string folder = Places.NewFolder();
			File.WriteAllText(folder + "1.dcsu", "<d><url>http://h/a.zip</url><SaveToFileName>/x/a.zip</SaveToFileName></d>");
			File.WriteAllText(folder + "2.dcsu", "<d><url>http://h/a.zip</url><SaveToFileName>/y/a.zip</SaveToFileName><NrOfThreads>4</NrOfThreads><ChunkSize>big</ChunkSize><UserName/></d>");
			File.WriteAllText(folder + "3.txt", "<d><url>http://h/a.zip</url><SaveToFileName>/z/a.zip</SaveToFileName></d>");

			Assert.Equal(folder + "2.dcsu", MHDownloadChecker.Exists(folder, "http://h/a.zip", "/y/a.zip"));
			Assert.Equal("", MHDownloadChecker.Exists(folder, "http://h/a.zip", "/z/a.zip"));
			Assert.Equal("", MHDownloadChecker.Exists(folder + "missing", "http://h/a.zip", "/x/a.zip"));

			XmlDocument doc = new XmlDocument();
			doc.Load(folder + "2.dcsu");
			Assert.Equal("http://h/a.zip", MHDownloadStartUpInfo.GetUrl(doc));
			Assert.Equal("/y/a.zip", MHDownloadStartUpInfo.GetSaveToFile(doc));
			Assert.Equal(4, MHDownloadStartUpInfo.GetNrOfDownloadThreads(doc));
			Assert.Equal(-1, MHDownloadStartUpInfo.GetChunkSize(doc));
			Assert.Equal(-1, MHDownloadStartUpInfo.GetTotalLength(doc));
			Assert.True(MHDownloadStartUpInfo.PasswordExists(doc));
			Assert.Equal("", MHDownloadStartUpInfo.GetPassword(doc));
		}

		[Fact]
		public void RelativeLinksAreResolvedAgainstThePageOrItsBaseTag()
		{
			using (TestServer server = new TestServer())
			{
				server.Pages["/docs/httpsub/page.html"] = "<a href=\"../up.zip\">1</a> <a href=\"/root.zip\">2</a> <a href='rel.zip'>3</a> <a href=\"http://other/abs.zip\">4</a> <a href=un.zip class=x>5</a>";
				server.Pages["/docs/based.html"] = "<base href=\"" + server.Root + "/base/index.html\"><a href=\"b.zip\">b</a>";
				ArrayList filter = new ArrayList(new string[] { ".zip" });

				Assert.Equal(new string[] { server.Root + "/docs/up.zip", server.Root + "/root.zip", "http://other/abs.zip", server.Root + "/docs/httpsub/rel.zip", server.Root + "/docs/httpsub/un.zip" }, Anchors(server.Root + "/docs/httpsub/page.html", filter));
				Assert.Equal(new string[] { server.Root + "/base/b.zip" }, Anchors(server.Root + "/docs/based.html", filter));
			}
		}

		private static string[] Anchors(string url, ArrayList filter)
		{
			using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
			{
				return (string[])new MHHtmlDocument().GetAnchorsFromUrl(url, filter, response).ToArray(typeof(string));
			}
		}

		[Fact]
		public void LinkFilterTakesEndingsAndStarPatterns()
		{
			MHHtmlDocument doc = new MHHtmlDocument();
			string body = "<a href=\"a.zip\">a</a> <a href=\"pics/b.png\" class=\"x\">b</a>";

			Assert.Equal(new object[] { "a.zip" }, doc.GetAnchorsFromHtmlText(body, new ArrayList(new string[] { ".zip" })).ToArray());
			Assert.Equal(new object[] { "pics/b.png" }, doc.GetAnchorsFromHtmlText(body, new ArrayList(new string[] { "pics/*" })).ToArray());
			Assert.Empty(doc.GetAnchorsFromHtmlText(body, new ArrayList()));
			Assert.Equal(2, doc.GetAnchorsFromHtmlText(body, null).Count);
		}

		[Fact]
		public void FileTypesSurviveSerialization()
		{
			MHFileTypes types = new MHFileTypes();
			MHFileExtensions ext = new MHFileExtensions();
			ext.Add(".zip");
			ext.Add(".rar");
			types.Add("Archives", ext);
			types.Add("Audio", new MHFileExtensions());
			MemoryStream stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, types);
			stream.Position = 0;
			MHFileTypes copy = (MHFileTypes)new BinaryFormatter().Deserialize(stream);

			Assert.Equal(new string[] { "Archives", "Audio" }, copy.SortedKeys);
			Assert.Equal(new string[] { ".zip", ".rar" }, copy["Archives"].Extensions);
			Assert.Null(copy["Video"]);
			MHFileExtensions sorted = copy["Archives"].Copy();
			sorted.Sort();
			Assert.Equal(new string[] { ".rar", ".zip" }, sorted.Extensions);
			Assert.Equal(".zip", copy["Archives"][0]);
		}

		[Fact]
		public void UsedFileTypesMatchByDescription()
		{
			MHUsedFileTypes types = new MHUsedFileTypes();
			types.Add(new MHUsedFileType("Video", true));
			types.Add(new MHUsedFileType("Audio"));
			types.Add(new MHUsedFileType("Audio", true));

			Assert.True(types.Contains(new MHUsedFileType("Video", false)));
			Assert.False(types["Audio"].Use);
			types.Remove("Audio");
			Assert.True(types["Audio"].Use);
			types.Sort();
			Assert.Equal(new string[] { "Audio", "Video" }, types.Descriptions());
		}
	}
}
