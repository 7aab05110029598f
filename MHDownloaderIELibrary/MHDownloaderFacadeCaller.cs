/*
 * Hands a URL to a separate download process over .NET Remoting, first launching that process from
 * this library's folder if none with its name runs. AddDownload calls CheckRunning, then gets a
 * TCP proxy to a fixed local endpoint and retries Download up to ten times, a second apart, so a
 * just-launched process can start listening.
 */
using System;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Diagnostics;
using System.Threading;

using MHDownloaderFacade;
using System.Reflection;

namespace MHDownloaderIELibrary
{
    public class MHDownloaderFacadeCaller
    {
        public MHDownloaderFacadeCaller()
        {

        }
        private bool CheckRunning()
        {
            Process[] downloadCommander = Process.GetProcessesByName("Download Commander");
            if (downloadCommander.Length >= 1)
            {
                return true;
            }
            else
            {
                try
                {

                    string path = Assembly.GetExecutingAssembly().CodeBase;
                    path = path.Substring(8, path.LastIndexOf("MHDownloader") - 8);
                    Process.Start("\"" + path + "Download Commander.exe\"");
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return false;


        }


        public void AddDownload(string url)
        {
            CheckRunning();

            int i;
            int numTries = 10;
            // The first failures are swallowed and the call is retried a second later, while the
            // process comes up; only the tenth failure is rethrown, carrying the last error's
            // message.
            for (i = 0; i < numTries; i++)
            {

                MHDownloadFacade downloader;
                try
                {
                    // The proxy is built without contacting the server, so a missing listener only
                    // shows up as an exception from Download.
                    downloader = (MHDownloadFacade)Activator.GetObject(typeof(MHDownloadFacade), @"tcp://127.0.0.1:57278/DownloadCommander");
                    downloader.Download(url);
                    break;
                }
                catch (Exception e)
                {
                    if (i == numTries - 1)
                    {
                        throw new Exception("Unable to start Download Commander: " + e.Message);
                    }
                    Thread.Sleep(1000);
                }
            }


        }

    }



}
