/*
 * Registers a browser extension during setup. It takes the install folder from the installer's
 * assembly path and adds two Internet Explorer context-menu entries for the current user, each
 * pointing at an HTML page in that folder. It then registers a library from the same folder for
 * COM, and turns any failure into an InstallException.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MHDownloadCommanderInstaller
{
    [System.ComponentModel.RunInstallerAttribute(true)]
    public class DownloadCommanderInstaller : Installer
    {
        public DownloadCommanderInstaller()
        {
        }

        public override void Install(System.Collections.IDictionary state)
        {
            try
            {
                string assembly = this.Context.Parameters["assemblypath"];
                // The folder is everything before the first "mhdownload", ignoring case, so
                // "C:\Apps\MHDownload\a.dll" gives "C:\Apps\"; if the text is absent, IndexOf
                // returns -1 and Substring throws.
                string installFolder = assembly.Substring(0, assembly.ToLower().IndexOf("mhdownload"));
                // "C:\Apps\" becomes "C:/Apps/", but the suffixes appended below still use
                // backslashes.
                installFolder = installFolder.Replace(@"\", @"/");

                RegistryKey key;
                key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\MenuExt\Download all with Download Commander", RegistryKeyPermissionCheck.ReadWriteSubTree);
                key.SetValue("", installFolder + @"IE\DownloadCommander.html");
                key.SetValue("Contexts", 243, RegistryValueKind.DWord);
                key.Close();

                key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\MenuExt\Download with Download Commander", RegistryKeyPermissionCheck.ReadWriteSubTree);

                key.SetValue("", installFolder + @"IE\DownloadCommander2.html");
                key.SetValue("Contexts", 34, RegistryValueKind.DWord);
                key.Close();


                Assembly ieLibrary = Assembly.LoadFile(installFolder + "MHDownloaderIELibrary.DLL");
                RegistrationServices regsrv = new RegistrationServices();
                // SetCodeBase records the DLL's file location so COM can load it from the install
                // folder.
                regsrv.RegisterAssembly(ieLibrary, AssemblyRegistrationFlags.SetCodeBase);
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception is not attached as the inner
                // exception.
                throw new InstallException("Unable to set registry: " + ex.Message);
            }
        }
    }
}
