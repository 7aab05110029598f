// Plays the hosts' part, since neither Internet Explorer nor a working installutil runs here:
//   add URL   hands the address to the running program, as the IE menu page does;
//   install   runs the installer with the Context that installutil gives it.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using MHDownloadCommanderInstaller;
using MHDownloaderIELibrary;

namespace HostExample
{
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 2 && args[0] == "add")
			{
				new MHDownloaderFacadeCaller().AddDownload(args[1]);
				return 0;
			}
			if (args.Length == 1 && args[0] == "install")
			{
				DownloadCommanderInstaller installer = new DownloadCommanderInstaller();
				string assembly = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MHDownloadCommanderInstaller.dll");
				installer.Context = new InstallContext(null, new string[] { "assemblypath=" + assembly });
				try
				{
					installer.Install(new Hashtable());
				}
				catch (InstallException ex)
				{
					Console.Error.WriteLine(ex.Message);
					return 1;
				}
				return 0;
			}
			Console.Error.WriteLine("usage: HostExample.exe add URL | install");
			return 2;
		}
	}
}
