/*
 * Drives the program end to end through its outer edges: a link handed over by the IE library's
 * remoting call must open the save dialog and, after OK, download the served file into the chosen
 * folder; settings, file-type choices and passwords that are saved must come back on the next
 * load; and the installer must write both Internet Explorer menu keys. Folders, the local HTTP
 * server and the User that answers forms come from the test helpers.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MHDownloadCommanderInstaller;
using MHDownloaderIELibrary;
using MHPasswordLib;
using Xunit;

namespace MHDownloader.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void LinkHandedThroughTheFacadeOpensTheDialogAndOkDownloadsIntoTheFolder()
		{
			string folder = Places.NewFolder();
			// The IE library hands a link over only when a process named "Download Commander" runs.
			File.Copy("/bin/sleep", folder + "Download Commander");
			// The argument 60 keeps this copy alive past User's 30-second limit; it is killed once
			// the server is disposed.
			Process running = Process.Start(folder + "Download Commander", "60");
			Exception failed = null;
			using (TestServer server = new TestServer())
			{
				server.Pages["/page/index.html"] = "<a href=\"a.zip\">a</a>";
				server.Pages["/page/a.zip"] = "zip";
				Program.LoadState();
				// The IE library runs in another process: a domain of its own keeps its remoting channel apart.
				AppDomain ie = AppDomain.CreateDomain("IE", null, AppDomain.CurrentDomain.SetupInformation);
				ie.SetData("url", server.Root + "/page/index.html");
				// The handing runs on its own thread, since AddDownload may retry for about ten
				// seconds while this thread must publish and run the message loop; any exception
				// is kept in failed so the wait ends and the assert reports it.
				new Thread(delegate() { try { ie.DoCallBack(HandLink); } catch (Exception e) { failed = e; } }).Start();
				// A process that is just starting publishes the facade a little after the first call.
				Thread.Sleep(1500);
				Program.Publish();
				// The wait ends once a.zip exists or the handing failed; otherwise Finish fails
				// the test after 30 seconds.
				new User(delegate(Form f)
				{
					User.Type(f, "txtSaveTo", folder);
					User.Click(f, "btnOK");
				}).WaitFor(delegate() { return File.Exists(folder + "a.zip") || failed != null; });
			}
			running.Kill();

			Assert.Null(failed);
			Assert.Equal("zip", File.ReadAllText(folder + "a.zip"));
		}

		/// <summary>
		/// Static so DoCallBack carries no object into the IE domain; the address arrives through
		/// that domain's data instead.
		/// </summary>
		private static void HandLink()
		{
			new MHDownloaderFacadeCaller().AddDownload((string)AppDomain.CurrentDomain.GetData("url"));
		}

		[Fact]
		public void StateWrittenAfterADialogIsLoadedByTheNextStart()
		{
			// A fresh config folder, so the first load starts from defaults, in which Images is in
			// use.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Places.NewFolder());
			Program.LoadState();
			Assert.True(Program._usedFileTypes["Images"].Use);
			Program._settings.UseFilter = true;
			Program._usedFileTypes["Images"].Use = false;
			Program._passwords.Replace(new MHPassword("http://host/", "user", "pw"));
			Program.SaveState();
			Program.LoadState();

			Assert.True(Program._settings.UseFilter);
			Assert.False(Program._usedFileTypes["Images"].Use);
			Assert.Equal("pw", Program._passwords.Get("http://host/page.html").Password);
		}

		[Fact]
		public void InstallWritesBothMenuKeys()
		{
			// Mono keeps HKEY_CURRENT_USER below the home folder it read at start: point it here.
			typeof(object).Assembly.GetType("Microsoft.Win32.KeyHandler").GetField("user_store", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Places.NewFolder());
			// CodeBase is a file URI; LocalPath turns it into the path passed as assemblypath.
			string assembly = new Uri(typeof(DownloadCommanderInstaller).Assembly.CodeBase).LocalPath;
			string bin = Path.GetDirectoryName(assembly) + "/";
			DownloadCommanderInstaller installer = new DownloadCommanderInstaller();
			installer.Context = new InstallContext(null, new string[] { "assemblypath=" + assembly });
			try
			{
				installer.Install(new Hashtable());
			}
			catch (InstallException)
			{
				// The COM registration at its end: Mono has none.
			}
			RegistryKey all = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\MenuExt\Download all with Download Commander");
			RegistryKey one = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\MenuExt\Download with Download Commander");

			// The expected values join the "/"-ended bin folder to backslash-separated IE paths.
			Assert.Equal(bin + @"IE\DownloadCommander.html", all.GetValue(""));
			Assert.Equal(243, all.GetValue("Contexts"));
			Assert.Equal(bin + @"IE\DownloadCommander2.html", one.GetValue(""));
			Assert.Equal(34, one.GetValue("Contexts"));
			Assert.True(File.Exists(bin + "IE/DownloadCommander2.html"));
		}
	}
}
