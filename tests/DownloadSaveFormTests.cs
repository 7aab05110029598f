using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MHFileTypeLib;
using MHPasswordLib;
using Xunit;

namespace MHDownloader.Tests
{
	public class DownloadSaveFormTests : IDisposable
	{
		private TestServer _server = new TestServer();
		private string _folder = Places.NewFolder();
		private MHSettings _settings = new MHSettings();
		private MHFileTypes _fileTypes = new MHFileTypes();
		private MHUsedFileTypes _usedFileTypes = new MHUsedFileTypes();
		private MHPasswords _passwords = new MHPasswords();

		public DownloadSaveFormTests()
		{
			AddType("Archives", ".zip", true);
			AddType("Images", ".png", false);
			_server.Pages["/page/index.html"] = "<a href=\"a.zip\">a</a> <a href=\"/b.png\">b</a> <a href=\"c.xyz\">c</a> <a href='sub/d.zip'>d</a>";
		}

		public void Dispose()
		{
			_server.Dispose();
		}

		private void AddType(string description, string extension, bool use)
		{
			MHFileExtensions ext = new MHFileExtensions();
			ext.Add(extension);
			_fileTypes.Add(description, ext);
			_usedFileTypes.Add(new MHUsedFileType(description, use));
		}

		private DownloadSaveForm Open(string url)
		{
			DownloadSaveForm form = new DownloadSaveForm();
			form.Url = url;
			form.SavePath = _folder;
			form.Settings = _settings;
			form.FileTypes = _fileTypes;
			form.UsedFileTypes = _usedFileTypes;
			form.Passwords = _passwords;
			return form;
		}

		private static string Listed(Form form)
		{
			CheckedListBox files = User.Get<CheckedListBox>(form, "lbFiles");
			List<string> items = new List<string>();
			for (int i = 0; i < files.Items.Count; i++)
			{
				items.Add((files.GetItemChecked(i) ? "+" : "-") + files.Items[i]);
			}
			return string.Join(" ", items);
		}

		private static string Targets(DownloadSaveForm form)
		{
			List<string> targets = new List<string>();
			foreach (DownloadSaveForm.DownloadData data in form.Downloads)
			{
				targets.Add(data.Url + " > " + Path.GetFullPath(data.DownloadTo));
			}
			return string.Join(" ", targets);
		}

		[Fact]
		public void PageListsItsLinksAndOkHandsBackTheCheckedOnesInsideTheFolder()
		{
			DownloadSaveForm form = Open(_server.Root + "/page/index.html");
			List<string> seen = new List<string>();
			DialogResult result = User.Show(form, delegate(Form f)
			{
				seen.Add(Listed(f));
				User.Click(f, "btnDeselectAll");
				User.Click(f, "btnSelectAll");
				seen.Add(Listed(f) + (User.Get<Button>(f, "btnOK").Enabled ? " ok" : ""));
				User.Get<CheckedListBox>(f, "lbFiles").SetItemChecked(1, false);
				User.Click(f, "btnInvert");
				seen.Add(Listed(f));
				User.Click(f, "btnOK");
			});

			Assert.Equal(DialogResult.OK, result);
			Assert.Equal(new string[] { "+a.zip +b.png +d.zip", "+a.zip +b.png +d.zip ok", "-a.zip +b.png -d.zip" }, seen);
			Assert.Equal(_server.Root + "/b.png > " + _folder + "b.png", Targets(form));
		}

		[Fact]
		public void FilterBoxAndShowChangeWhichTypesAreListedAndKeepTheChoice()
		{
			List<string> seen = new List<string>();
			User.Show(Open(_server.Root + "/page/index.html"), delegate(Form f)
			{
				if (f is UsedFileTypesForm)
				{
					User.Get<CheckedListBox>(f, "lbTypes").SetItemChecked(1, true);
					User.Click(f, "btnOK");
					return;
				}
				seen.Add(Listed(f));
				User.Get<CheckBox>(f, "chkFilter").Checked = true;
				seen.Add(Listed(f));
				User.Click(f, "btnShowFilter");
				seen.Add(Listed(f));
				f.DialogResult = DialogResult.Cancel;
			});

			Assert.Equal(new string[] { "+a.zip +b.png +d.zip", "+a.zip +d.zip", "+a.zip +b.png +d.zip" }, seen);
			Assert.True(_settings.UseFilter);
			Assert.True(_usedFileTypes["Images"].Use);
		}

		[Fact]
		public void SingleFileShowsOneSavePathAndOkHandsItBackCreatingTheFolder()
		{
			_server.Pages["/files/x.zip"] = "x";
			_settings.CreateFolders = true;
			DownloadSaveForm form = Open(_server.Root + "/files/x.zip");
			form.SavePath = _folder + "new" + Path.DirectorySeparatorChar;
			string path = null;
			bool listShown = true;
			DialogResult result = User.Show(form, delegate(Form f)
			{
				path = User.Get<TextBox>(f, "txtSaveTo").Text;
				listShown = User.Get<GroupBox>(f, "grpFoundFiles").Visible;
				User.Click(f, "btnOK");
			});

			Assert.Equal(DialogResult.OK, result);
			Assert.Equal(_folder + "new/x.zip", path);
			Assert.False(listShown);
			Assert.True(Directory.Exists(_folder + "new"));
			Assert.Equal(_server.Root + "/files/x.zip > " + _folder + "new/x.zip", Targets(form));
		}

		[Fact]
		public void CancelledSingleFileLetsGoOfItsConnection()
		{
			_server.Pages["/files/x.zip"] = "x";
			ServicePointManager.FindServicePoint(new Uri(_server.Root)).ConnectionLimit = 1;
			DialogResult result = User.Show(Open(_server.Root + "/files/x.zip"), delegate(Form f)
			{
				User.Click(f, "btnCancel");
			});
			// With one connection to the host, the next request times out while the dialog's is open.
			HttpWebRequest next = (HttpWebRequest)WebRequest.Create(_server.Root + "/files/x.zip");
			next.Timeout = 5000;
			next.GetResponse().Close();

			Assert.Equal(DialogResult.Cancel, result);
		}

		[Fact]
		public void LocalHtmlFileListsItsLinksFromTheFile()
		{
			File.WriteAllText(_folder + "page.html", "<a href=\"" + _server.Root + "/files/x.zip\">x</a> <a href=\"y.txt\">y</a>");
			DownloadSaveForm form = Open(_folder + "page.html");
			string listed = null;
			DialogResult result = User.Show(form, delegate(Form f)
			{
				listed = Listed(f);
				User.Click(f, "btnOK");
			});

			Assert.Equal(DialogResult.OK, result);
			Assert.Equal("+x.zip", listed);
			Assert.Equal(_server.Root + "/files/x.zip > " + _folder + "x.zip", Targets(form));
		}

		[Fact]
		public void PageThatWants401AsksOnceAndTheSavedCredentialsAreUsedWithoutAsking()
		{
			_server.Pages["/secret/index.html"] = "<a href=\"s.zip\">s</a>";
			string url = _server.Root + "/secret/index.html";
			int prompts = 0;
			Action<Form> answer = delegate(Form f)
			{
				if (f is PasswordEditForm)
				{
					prompts++;
					User.Type(f, "txtUsername", "user");
					User.Type(f, "txtPassword", "pw");
					User.Click(f, "btnOK");
				}
				else if (f.Text == "Save")
				{
					f.DialogResult = DialogResult.Yes;
				}
				else
				{
					User.Click(f, "btnOK");
				}
			};
			User.Show(Open(url), answer);
			DownloadSaveForm second = Open(url);
			DialogResult result = User.Show(second, answer);

			Assert.Equal(1, prompts);
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal("user", second.UsedPassword.Username);
			Assert.Equal(url, _passwords.Get(url + "?again").Url);
			Assert.Equal(_server.Root + "/secret/s.zip > " + _folder + "s.zip", Targets(second));
		}

		[Fact]
		public void LinkWithTwoHttpUsesTheAddressThatIsKept()
		{
			string inner = _server.Root + "/files/x.zip";
			_server.Pages["/page/index.html"] = "<a href=\"" + _server.Root + "/go?to=" + inner + "\">x</a>";
			string offered = null;
			DownloadSaveForm form = Open(_server.Root + "/page/index.html");
			User.Show(form, delegate(Form f)
			{
				if (f is DoubleHttpActionForm)
				{
					offered = User.Get<TextBox>(f, "txtNew").Text;
				}
				User.Click(f, "btnOK");
			});

			Assert.Equal(inner, offered);
			Assert.Equal(inner + " > " + _folder + "x.zip", Targets(form));
		}

		[Fact]
		public void LinkWithTwoHttpSkippedWithSkipAllAsksOnceAndCancelAbandonsTheDialog()
		{
			_server.Pages["/page/index.html"] = "<a href=\"http://a/?http://b/1.zip\">1</a> <a href=\"http://a/?http://b/2.zip\">2</a> <a href=\"a.zip\">a</a>";
			int asked = 0;
			string listed = null;
			User.Show(Open(_server.Root + "/page/index.html"), delegate(Form f)
			{
				if (f is DoubleHttpActionForm)
				{
					asked++;
					User.Get<CheckBox>(f, "chkRemoveAll").Checked = true;
					User.Click(f, "btnNo");
					return;
				}
				listed = Listed(f);
				f.DialogResult = DialogResult.Cancel;
			});
			bool shown = false;
			DialogResult cancelled = User.Show(Open(_server.Root + "/page/index.html"), delegate(Form f)
			{
				shown = !(f is DoubleHttpActionForm);
				User.Click(f, "btnCancel");
			});

			Assert.Equal(1, asked);
			Assert.Equal("+a.zip", listed);
			Assert.Equal(DialogResult.Cancel, cancelled);
			Assert.False(shown);
		}

		[Fact]
		public void MissingFolderIsCreatedOnlyWhenTheUserSaysYes()
		{
			string folder = _folder + "asked";
			List<string> answers = new List<string> { "No", "Yes" };
			DownloadSaveForm form = Open(_server.Root + "/page/index.html");
			form.SavePath = folder;
			bool existedAfterNo = true;
			DialogResult result = User.Show(form, delegate(Form f)
			{
				if (f.Text == "Create")
				{
					existedAfterNo = Directory.Exists(folder);
					f.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), answers[0]);
					answers.RemoveAt(0);
					return;
				}
				User.Click(f, "btnOK");
				User.Click(f, "btnOK");
			});

			Assert.Equal(DialogResult.OK, result);
			Assert.Empty(answers);
			Assert.False(existedAfterNo);
			Assert.True(Directory.Exists(folder));
			Assert.Equal(3, form.Downloads.Count);
		}

		[Fact]
		public void UnreachableAddressSaysUnableToGetAResponse()
		{
			string caption = null;
			DialogResult result = User.Show(Open("http://127.0.0.1:1/page.html"), delegate(Form f)
			{
				caption = f.Text;
				f.DialogResult = DialogResult.OK;
			});

			Assert.Equal("Error", caption);
			Assert.Equal(DialogResult.Cancel, result);
		}

		[Fact]
		public void ProxyFetchesThePage()
		{
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			string requestLine = null;
			Thread answering = new Thread(delegate()
			{
				using (TcpClient client = proxy.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					requestLine = new StreamReader(stream).ReadLine();
					byte[] page = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\n\r\n<a href=\"a.zip\">a</a>");
					stream.Write(page, 0, page.Length);
				}
			});
			answering.Start();
			_settings.UseProxy = true;
			_settings.ProxyAddress = "127.0.0.1";
			_settings.ProxyPort = ((IPEndPoint)proxy.LocalEndpoint).Port;
			string listed = null;
			User.Show(Open("http://only.through.proxy/page.html"), delegate(Form f)
			{
				listed = Listed(f);
				f.DialogResult = DialogResult.Cancel;
			});
			answering.Join();
			proxy.Stop();

			Assert.Equal("GET http://only.through.proxy/page.html HTTP/1.1", requestLine);
			Assert.Equal("+a.zip", listed);
		}
	}
}
