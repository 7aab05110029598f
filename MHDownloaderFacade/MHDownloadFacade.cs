/*
 * Forwards each URL passed to Download to the handler in OnAddDownload, through an object callable
 * across application domains.
 */
using System;

namespace MHDownloaderFacade
{
    public class MHDownloadFacade : MarshalByRefObject
    {
        public delegate void AddDownloadDelegate(string url);
        public AddDownloadDelegate OnAddDownload;
        public MHDownloadFacade() { }
        /// <summary>
        /// A null lease means remoting never expires this object.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }
        public void Download(string url)
        {
            // With no handler set, the URL is dropped.
            if (OnAddDownload != null)
            {
                OnAddDownload(url);
            }
        }
    }
}
