/*
 * Collects href targets from HTML with three regexes (double-quoted, single-quoted, unquoted) and
 * keeps those that pass FileIsOK. GetAnchorsFromHtmlText returns the raw values. GetAnchorsFromUrl
 * reads a response body and picks a base path, from a <base> tag or else the response path's
 * directory. It resolves most values into absolute links through the three-argument
 * CreateAnchorUrl, which handles "../" with CountFolderUp, MoveFolderUp and StripFolderUp. The
 * class holds no state, so calls need no order.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
namespace MHHtmlLibrary
{
	/// <summary>htmldocument for mh's html needs.</summary>
	public class MHHtmlDocument
	{
		public MHHtmlDocument(){}
		
		/// <summary>
		/// A null filter accepts everything and an empty one rejects everything. An entry with "*"
		/// matches when the file contains the text before the star, so "img*" matches "/img/a.png";
		/// other entries must end the file, so ".pdf" matches "doc.pdf".
		/// </summary>
		private bool FileIsOK(string file, ArrayList filter)
		{
			if (filter ==null)
			{
				return true;
			}
			if (filter.Count == 0)
			{
				return false;
			}
			foreach(string s in filter)
			{
				if (s.IndexOf("*") >=0)
				{
					if (file.IndexOf(s.Substring(0,s.IndexOf("*"))) < 0)
					{
						continue;
					}
				}
				else
				{
					if (!file.EndsWith(s))
					{
						continue;
					}
				}
				return true;
			}
			return false;
		}
		private string CreateAnchorUrl
			(string url, string anchor)
		{
			if (anchor.StartsWith("./")) 
			{
				anchor = anchor.Substring(2);
			}
			string s = anchor.ToLower();
			string urlLower = url.ToLower();
			if ( s.StartsWith("http:") || s.StartsWith("https:") ) 
			{
				return anchor;
			}
			if (s.StartsWith("/"))
			{
				return url + anchor;
			}
			if (urlLower.EndsWith("/"))
			{
				return url + anchor;
			}
			return url + "/" + anchor;
		}
		
		/// <summary>
		/// Backslashes count as slashes, so "..\\..\\a" and "../../a" both give 2.
		/// </summary>
		private int CountFolderUp(string url)
		{
			url = url.Replace("\\", "/");
			int cnt =0;
			for( int cntr=url.IndexOf("../");
				cntr > -1; cntr = url.IndexOf("../", cntr+1))
			{
				cnt++;
			}
			return cnt;
		}
		/// <summary>
		/// Drops one trailing segment per step, so "/a/b/c" with 2 gives "/a". Each step needs a
		/// "/" left in the path, or Substring throws on the -1 index.
		/// </summary>
		private string MoveFolderUp(string basePath, int times)
		{
			string bp = basePath.Substring(0, basePath.LastIndexOf("/"));
			times--;
			for (; times >0; times--)
			{
				bp = bp.Substring(0,bp.LastIndexOf("/"));
			}
			return bp;
		}
		private string StripFolderUp(string url)
		{
			url = url.Replace("../", "");
			return url;
		}
		private string CreateAnchorUrl
			(string uri, string basePath, string anchor)

		{
			string s = anchor.ToLower();
			string basePathLower = basePath.ToLower();
			if ( s.StartsWith("http:") || s.StartsWith("https:") ) 
			{
				return anchor;
			}
			int cnt = CountFolderUp(anchor);
			if (cnt >0) 
			{
				basePath = MoveFolderUp(basePath, cnt);
				anchor = StripFolderUp(anchor);
			}
			// The test uses s, the lowercased anchor as it was before "../" was stripped.
			if (s.StartsWith("/"))
			{
				return uri + anchor;
			}

			// A basePath taken from a <base> tag can be a full URL, so uri is not put in front.
			if ( basePathLower.StartsWith("http:") || basePathLower.StartsWith("https:"))
			{
				if (basePath.EndsWith("/"))
				{
					return basePath + anchor;
				}
				return basePath + "/" + anchor;
			}

			if (basePathLower.EndsWith("/"))
			{
				return uri + basePath + anchor;
			}
			return uri + basePath + "/" + anchor;
		}

		/// <summary>
		/// Gets anchors from html-page text.
		/// -- anchors will link to complete URI, no relative links.
		/// </summary>
		/// <param name="body">html page text.</param>
		/// <param name="filter">only anchors with this content is added to return ArrayList.</param>
		/// <returns>an arrayList with all anchors on the specified urls.</returns>
		public ArrayList GetAnchorsFromHtmlText (string body
			, ArrayList filter)
		{
			ArrayList al = new ArrayList();
			Regex re = new Regex("href\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
			MatchCollection m = re.Matches(body);
			foreach(Match match in m)
			{
				if (FileIsOK(match.Groups[1].ToString(), filter))
				{
					al.Add(match.Groups[1].ToString());
				}
			}
			// Single-quoted hrefs are matched separately, and unquoted ones by the pattern below.
			re = new Regex("href\\s*=\\s*'([^']*)'", RegexOptions.IgnoreCase);
			m = re.Matches(body);
			foreach(Match match in m)
			{
				if (FileIsOK(match.Groups[1].ToString(),filter))
				{
					al.Add(match.Groups[1].ToString());
				}
			}
			// The first character may not be a quote, space or '>', so values already taken by the
			// quoted patterns are not matched again.
			re = new Regex("href\\s*=\\s*([^\"'\\s>][^\\s>]*)", RegexOptions.IgnoreCase);
			m = re.Matches(body);
			foreach(Match match in m)
			{
				if (FileIsOK(match.Groups[1].ToString(),filter))
				{
					al.Add(match.Groups[1].ToString());
				}
			}
			return al;
		}
		private int PosLastSlash (string path)
		{
			// Lowercasing does not move characters, so the index still fits the original path.
			string p = path.ToLower();
			p = p.Replace("\\", "/");
			return p.LastIndexOf("/");
		}
		private bool BaseUrlContainsFileName (string basePath)
		{
			basePath = basePath.Replace("\\", "/");
			if (basePath.EndsWith("/")) 
			{
				return false;
			}
			int idx = basePath.LastIndexOf("/");
			if ( idx >=0) 
			{
				string fileName = basePath.Substring(idx).ToLower();
				if (fileName.IndexOf(".php") > -1 
				|| fileName.IndexOf(".asp") >-1
				|| fileName.IndexOf(".aspx") > -1
				|| fileName.IndexOf(".htm") > -1
				|| fileName.IndexOf(".html") > -1) 
				{
					return true;
				}
				return false;
			}
			return false;
		}
		private string GetBaseUrl(string body)
		{
			int idxBasePath = body.ToLower().IndexOf("<base");
			if (idxBasePath >= 0) {
				string basePath = body.Substring(idxBasePath + 5
					, body.IndexOf(">", idxBasePath + 5) - idxBasePath  - 5);
				basePath = basePath.Substring(basePath.IndexOf("=") + 1);
				if (basePath.EndsWith("/"))
				{
					basePath = basePath.Substring(0, basePath.LastIndexOf("/"));
				}
				basePath = basePath.Replace("href", "");
				basePath = basePath.Replace("\"", "");
				basePath = basePath.Replace("'", "");
				basePath = basePath.Replace(" ", "");
				basePath = basePath.Replace("=", "");
				if (BaseUrlContainsFileName(basePath))
				{
					return basePath.Substring(0, PosLastSlash(basePath));
				}
				return basePath;
			}
			return "";
		}

		/// <summary>
		/// Gets anchors from html-page.
		/// -- anchors will link to complete URI, no relative links.
		/// </summary>
		/// <param name="url">the page's url.</param>
		/// <param name="filter">only anchors with this content is added to return ArrayList.</param>
		/// <param name="response">the response whose page is read for anchors.</param>
		/// <returns>an arrayList with all anchors on the specified urls.</returns>
		public ArrayList GetAnchorsFromUrl
			(string url, ArrayList filter, HttpWebResponse response)
		{
			ArrayList al = new ArrayList();
			string body = "";
			// The whole body is read at once, and disposing the reader closes the response stream.
			using (StreamReader sr = new StreamReader(response.GetResponseStream())) 
			{
				body = sr.ReadToEnd();
			}
			string basePath = GetBaseUrl(body);
			Regex re = new Regex("href\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
						MatchCollection m = re.Matches(body);
			foreach(Match match in m)
			{
				string p = "";
				// A base from the <base> tag wins. Otherwise the response path's directory is
				// used, with backslashes from Path.GetDirectoryName turned into slashes. A null
				// directory, as for a root path, leaves the base empty.
				if (basePath != "") 
				{
					p = basePath;
				}
				else
				{
					if (Path.GetDirectoryName(response.ResponseUri.AbsolutePath) != null) 
					{
						p = Path.GetDirectoryName(response.ResponseUri.AbsolutePath).Replace("\\", "/");
					}
					else
					{
						p = "";
					}
				}
				// && binds tighter than ||. A value is kept when it is longer than 2 with a second
				// character other than ':' (so "c:/x" is skipped), or when it is exactly one
				// character such as "#". Empty and two-character values are dropped.
				if (match.Groups[1].Length  > 2 && match.Groups[1].ToString()[1] != ':'
					|| match.Groups[1].Length == 1) 
				{
					string link = CreateAnchorUrl (
						response.ResponseUri.GetLeftPart(UriPartial.Authority)
						, p, match.Groups[1].ToString());
					// Here the filter sees the resolved link, not the raw href as in
					// GetAnchorsFromHtmlText.
					if (FileIsOK(link, filter))
					{
						al.Add(link);
					}
				}
			}
			// Single-quoted values go through the same base choice and resolution.
			re = new Regex("href\\s*=\\s*'([^']*)'", RegexOptions.IgnoreCase);
			m = re.Matches(body);
			foreach(Match match in m)
			{
				string p = "";
				if (basePath != "") 
				{
					p = basePath;
				}
				else
				{
					if (Path.GetDirectoryName(response.ResponseUri.AbsolutePath) != null) 
					{
						p = Path.GetDirectoryName(response.ResponseUri.AbsolutePath).Replace("\\", "/");
					}
					else
					{
						p = "";
					}
				}

				if (match.Groups[1].Length  > 2 && match.Groups[1].ToString()[1] != ':'
					|| match.Groups[1].Length == 1) 
				{
					string link = CreateAnchorUrl (
						response.ResponseUri.GetLeftPart(UriPartial.Authority)
						, p, match.Groups[1].ToString());
					if (FileIsOK(link,filter))
					{
						al.Add(link);
					}
				}
			}
			// Unquoted values are handled the same way.
			re = new Regex("href\\s*=\\s*([^\"'\\s>][^\\s>]*)", RegexOptions.IgnoreCase);
			m = re.Matches(body);
			foreach(Match match in m)
			{
				string p = "";
				if (basePath != "") 
				{
					p = basePath;
				}
				else
				{
					if (Path.GetDirectoryName(response.ResponseUri.AbsolutePath) != null) 
					{
						p = Path.GetDirectoryName(response.ResponseUri.AbsolutePath).Replace("\\", "/");
					}
					else	
					{
						p = "";
					}
				}
				if (match.Groups[1].Length  > 2 && match.Groups[1].ToString()[1] != ':'
					|| match.Groups[1].Length == 1) 
				{
					string link = CreateAnchorUrl (
						response.ResponseUri.GetLeftPart(UriPartial.Authority)
						, p, match.Groups[1].ToString());
					if (FileIsOK(link,filter))
						{
							al.Add(link);
						}
				}
			}
			return al;
		}
	}
}
