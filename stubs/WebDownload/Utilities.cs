// Stand-in for the WebDownload library, which is not part of this project: only the member
// that DownloadSaveForm calls, written from its callers.
using System;

namespace WebDownload
{
	public class Utilities
	{
		/// <summary>
		/// The text after the last "/" of the address; "" when the address ends in "/".
		/// </summary>
		public static string GetFileName(string url)
		{
			return url.Substring(url.LastIndexOf("/") + 1);
		}
	}
}
