using System;

namespace MHDownloader
{
    [Serializable]
    public class MHSettings
    {
        private bool _useFilter;
        private bool _createFolders;
        private bool _useProxy;
        private string _proxyAddress = "";
        private int _proxyPort;
        private string _proxyUsername = "";
        private string _proxyPassword = "";
        private string _proxyDomain = "";
        public MHSettings() { }
        public bool UseFilter { get { return _useFilter; } set { _useFilter = value; } }
        public bool CreateFolders { get { return _createFolders; } set { _createFolders = value; } }
        public bool UseProxy { get { return _useProxy; } set { _useProxy = value; } }
        public string ProxyAddress { get { return _proxyAddress; } set { _proxyAddress = value; } }
        public int ProxyPort { get { return _proxyPort; } set { _proxyPort = value; } }
        public string ProxyUsername { get { return _proxyUsername; } set { _proxyUsername = value; } }
        public string ProxyPassword { get { return _proxyPassword; } set { _proxyPassword = value; } }
        public string ProxyDomain { get { return _proxyDomain; } set { _proxyDomain = value; } }
    }
}
