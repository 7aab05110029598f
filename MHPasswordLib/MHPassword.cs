using System;
using System.Collections;

namespace MHPasswordLib
{
    [Serializable]
    public class MHPassword
    {
        private string _url;
        private string _username;
        private string _password;
        public MHPassword(string url, string username, string password) { _url = url; _username = username; _password = password; }
        public string Url { get { return _url; } }
        public string Username { get { return _username; } }
        public string Password { get { return _password; } }
    }

    [Serializable]
    public class MHPasswords : System.Collections.CollectionBase
    {
        public MHPasswords() : base() { }

        /// <summary>
        /// Returns the first entry whose Url the address starts with, or null when none does.
        /// </summary>
        public MHPassword Get(string url)
        {
            foreach (MHPassword password in this.InnerList)
            {
                if (url.StartsWith(password.Url)) return password;
            }
            return null;
        }

        /// <summary>
        /// Stores the entry in place of the one with the same Url, or adds it.
        /// </summary>
        public void Replace(MHPassword item)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (((MHPassword)this.InnerList[i]).Url == item.Url)
                {
                    this.InnerList[i] = item;
                    return;
                }
            }
            this.InnerList.Add(item);
        }
    }
}
