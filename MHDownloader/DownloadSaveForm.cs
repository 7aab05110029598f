/*
 * A modal dialog that takes a URL from its caller and produces a list of download targets in
 * Downloads. On load, a URL that names an existing local file is read from disk. Any other URL is
 * fetched over HTTP, and the dialog prompts for credentials on a 401. A response whose content
 * type is not text/html is treated as a single file, and the form collapses to a path box.
 * Otherwise, links found in the page fill a checked list, and each link is pre-checked if it
 * matches the extension filter. OK makes sure the target folder exists, then adds one DownloadData
 * per chosen file. _response stays open from Load until OK or Cancel closes it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using MHHtmlLibrary;
using MHFileTypeLib;
using MHPasswordLib;
using MHDownloader.Classes;
using System.Net;
using WebDownload;

namespace MHDownloader
{
	/// <summary>
	/// Summary description for DownloadSaveForm.
	/// </summary>
	public class DownloadSaveForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Button btnOK;
		/// <summary>
		/// Output of the dialog: DownloadData entries, added only by btnOK_Click when the target
		/// folder exists or could be created.
		/// </summary>
		private System.Collections.ArrayList _downloads = new ArrayList();
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox txtUrl;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtSaveTo;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnBrowse;
		private string _url;
		private System.Windows.Forms.CheckedListBox lbFiles;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button btnCancel;
		private string _savePath;
		/// <summary>
		/// URLs the user declined in the multi-http prompt. BuildForm(response) checks this list
		/// before adding any link.
		/// </summary>
		private System.Collections.ArrayList _excludeUrls = new ArrayList();
		private MHPasswords _passwords;
		/// <summary>
		/// Credentials for _url. They come from _passwords, or from PasswordEditForm after a 401,
		/// and UsedPassword returns them.
		/// </summary>
		private MHPassword _password;
		private MHUsedFileTypes _usedFileTypes;
		private System.Windows.Forms.CheckBox chkFilter;
		private System.Windows.Forms.Button btnShowFilter;
		private MHFileTypes _fileTypes;
		private System.Windows.Forms.Button btnSelectAll;
		private System.Windows.Forms.Button btnDeselectAll;
		private System.Windows.Forms.Button btnInvert;
		private MHSettings _settings;
		private System.Windows.Forms.GroupBox grpFoundFiles;
		/// <summary>
		/// Response from the last successful GetResponse. It stays null for local files, and
		/// btnBrowse_Click relies on that to pick a folder dialog.
		/// </summary>
		private System.Net.HttpWebResponse _response;

		/// <summary>
		/// Read for proxy setup, the initial filter state and automatic folder creation.
		/// chkFilter_CheckedChanged writes UseFilter back.
		/// </summary>
		public MHSettings Settings
		{
			get
			{
				return _settings;
			}
			set
			{
				_settings = value;
			}
		}

		/// <summary>
		/// Looked up by each used file type's Description to get that type's extensions.
		/// </summary>
		public MHFileTypes FileTypes
		{
			get
			{
				return _fileTypes;
			}
			set
			{
				_fileTypes = value;
			}
		}

	
		public MHUsedFileTypes UsedFileTypes
		{
			get
			{
				return _usedFileTypes;
			}
			set
			{
				_usedFileTypes = value;
			}
		}

		public DownloadSaveForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
	}

		/// <summary>
		/// List entry that pairs a display name with a full URL. ToString returns Text, so the
		/// sorted CheckedListBox shows and orders entries by file name, and btnOK_Click builds
		/// target paths from that same name.
		/// </summary>
		private class MHCheckedItem
		{
			private string _text;
			private string _url;

			public MHCheckedItem(string text, string url)
			{
				_text = text;
				_url = url;
			}

			public string Text
			{
				get
				{
					return _text;
				}
				set
				{
					_text = value;
				}
			}

			public string Url
			{
				get
				{
					return _url;
				}
				set
				{
					_url = value;
				}
			}

			public override string ToString()
			{
				return Text;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadSaveForm));
			this.btnOK = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.txtSaveTo = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtUrl = new System.Windows.Forms.TextBox();
			this.grpFoundFiles = new System.Windows.Forms.GroupBox();
			this.lbFiles = new System.Windows.Forms.CheckedListBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.btnInvert = new System.Windows.Forms.Button();
			this.btnDeselectAll = new System.Windows.Forms.Button();
			this.btnSelectAll = new System.Windows.Forms.Button();
			this.btnShowFilter = new System.Windows.Forms.Button();
			this.chkFilter = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.grpFoundFiles.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(16, 16);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "Ok";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnBrowse);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.txtSaveTo);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.txtUrl);
			this.groupBox1.Location = new System.Drawing.Point(8, 2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(352, 80);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(320, 48);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(24, 23);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Path:";
			// 
			// txtSaveTo
			// 
			this.txtSaveTo.Location = new System.Drawing.Point(40, 48);
			this.txtSaveTo.Name = "txtSaveTo";
			this.txtSaveTo.Size = new System.Drawing.Size(272, 20);
			this.txtSaveTo.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(24, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Url:";
			// 
			// txtUrl
			// 
			this.txtUrl.Location = new System.Drawing.Point(40, 16);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.ReadOnly = true;
			this.txtUrl.Size = new System.Drawing.Size(272, 20);
			this.txtUrl.TabIndex = 0;
			this.txtUrl.TabStop = false;
			// 
			// grpFoundFiles
			// 
			this.grpFoundFiles.Controls.Add(this.lbFiles);
			this.grpFoundFiles.Location = new System.Drawing.Point(8, 84);
			this.grpFoundFiles.Name = "grpFoundFiles";
			this.grpFoundFiles.Size = new System.Drawing.Size(352, 208);
			this.grpFoundFiles.TabIndex = 2;
			this.grpFoundFiles.TabStop = false;
			this.grpFoundFiles.Text = "Found files";
			this.grpFoundFiles.Enter += new System.EventHandler(this.grpFoundFiles_Enter);
			// 
			// lbFiles
			// 
			this.lbFiles.CheckOnClick = true;
			this.lbFiles.Location = new System.Drawing.Point(8, 16);
			this.lbFiles.Name = "lbFiles";
			this.lbFiles.Size = new System.Drawing.Size(304, 184);
			this.lbFiles.Sorted = true;
			this.lbFiles.TabIndex = 5;
			this.lbFiles.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lbFiles_MouseUp);
			this.lbFiles.SelectedIndexChanged += new System.EventHandler(this.lbFiles_SelectedIndexChanged);
			this.lbFiles.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lbFiles_ItemCheck);
			this.lbFiles.Validated += new System.EventHandler(this.lbFiles_Validated);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(16, 48);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.btnOK);
			this.groupBox3.Controls.Add(this.btnCancel);
			this.groupBox3.Location = new System.Drawing.Point(368, 2);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(104, 80);
			this.groupBox3.TabIndex = 5;
			this.groupBox3.TabStop = false;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.btnInvert);
			this.groupBox4.Controls.Add(this.btnDeselectAll);
			this.groupBox4.Controls.Add(this.btnSelectAll);
			this.groupBox4.Controls.Add(this.btnShowFilter);
			this.groupBox4.Controls.Add(this.chkFilter);
			this.groupBox4.Location = new System.Drawing.Point(368, 84);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(104, 208);
			this.groupBox4.TabIndex = 6;
			this.groupBox4.TabStop = false;
			this.groupBox4.Enter += new System.EventHandler(this.groupBox4_Enter);
			// 
			// btnInvert
			// 
			this.btnInvert.Location = new System.Drawing.Point(15, 136);
			this.btnInvert.Name = "btnInvert";
			this.btnInvert.Size = new System.Drawing.Size(75, 23);
			this.btnInvert.TabIndex = 9;
			this.btnInvert.Text = "Invert";
			this.btnInvert.Click += new System.EventHandler(this.btnInvert_Click);
			// 
			// btnDeselectAll
			// 
			this.btnDeselectAll.Location = new System.Drawing.Point(15, 104);
			this.btnDeselectAll.Name = "btnDeselectAll";
			this.btnDeselectAll.Size = new System.Drawing.Size(75, 23);
			this.btnDeselectAll.TabIndex = 8;
			this.btnDeselectAll.Text = "Deselect all";
			this.btnDeselectAll.Click += new System.EventHandler(this.btnDeselectAll_Click);
			// 
			// btnSelectAll
			// 
			this.btnSelectAll.Location = new System.Drawing.Point(15, 72);
			this.btnSelectAll.Name = "btnSelectAll";
			this.btnSelectAll.Size = new System.Drawing.Size(75, 23);
			this.btnSelectAll.TabIndex = 7;
			this.btnSelectAll.Text = "Select all";
			this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
			// 
			// btnShowFilter
			// 
			this.btnShowFilter.Location = new System.Drawing.Point(16, 40);
			this.btnShowFilter.Name = "btnShowFilter";
			this.btnShowFilter.Size = new System.Drawing.Size(75, 23);
			this.btnShowFilter.TabIndex = 6;
			this.btnShowFilter.Text = "Show";
			this.btnShowFilter.Click += new System.EventHandler(this.btnShowFilter_Click);
			// 
			// chkFilter
			// 
			this.chkFilter.Location = new System.Drawing.Point(16, 16);
			this.chkFilter.Name = "chkFilter";
			this.chkFilter.Size = new System.Drawing.Size(56, 24);
			this.chkFilter.TabIndex = 6;
			this.chkFilter.TabStop = false;
			this.chkFilter.Text = "Filter";
			this.chkFilter.CheckedChanged += new System.EventHandler(this.chkFilter_CheckedChanged);
			// 
			// DownloadSaveForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 302);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.grpFoundFiles);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DownloadSaveForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Download Commander";
			this.Load += new System.EventHandler(this.DownloadSaveForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.grpFoundFiles.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Fills the list from a local HTML file. The extension filter is built first, and then
		/// each link with a file name is added once, checked when FileIsOK accepts it.
		/// </summary>
		private void BuildForm(string localFilePath)
		{
			MHHtmlDocument doc = new MHHtmlDocument();

			// With Filter checked, only types marked Use add their extensions. Unchecked, every
			// used file type contributes.
			ArrayList filter = new ArrayList();
			MHFileExtensions ext;
			if (chkFilter.Checked == true)
			{
				foreach (MHUsedFileType ut in _usedFileTypes)
				{
					if (ut.Use)
					{
						ext = _fileTypes[ut.Description];
						filter.AddRange(ext.Extensions);
					}
				}
			}
			else
			{
				foreach (MHUsedFileType ut in _usedFileTypes)
				{
					ext = _fileTypes[ut.Description];
					filter.AddRange(ext.Extensions);
				}
			}

			// A read failure is swallowed, so html stays empty and is passed on as is.
			string html = "";
			try
			{
				StreamReader sr = new StreamReader(localFilePath);
				html = sr.ReadToEnd();
				sr.Close();
			}
			catch
			{
			}
			ArrayList anchors = doc.GetAnchorsFromHtmlText(html,filter);
			// Load clears the list before each build, and ListContainsUrl keeps a link that
			// appears twice in the page from being listed twice.
			foreach(string anchor in anchors)
			{
				if (Utilities.GetFileName(anchor) != "")
				{
					if (FileIsOK(anchor, filter))
					{
						//mark it
						if (!ListContainsUrl(anchor)) lbFiles.Items.Add(new MHCheckedItem(Utilities.GetFileName(anchor), anchor), true);
					}
					else
					{
						//don,t mark it
						if (!ListContainsUrl(anchor)) lbFiles.Items.Add(new MHCheckedItem(Utilities.GetFileName(anchor), anchor), false);
					}
				}
			}
			// OK depends on whether any item is listed, not on whether any item is checked.
			if (lbFiles.Items.Count > 0)
			{
				btnOK.Enabled = true;
			}
			else
			{
				btnOK.Enabled = false;
			}
			SetFoundFilesText();
		}

		/// <summary>
		/// Linear, case-sensitive comparison against the full URL kept in each item.
		/// </summary>
		private bool ListContainsUrl(string url)
		{
			foreach (MHCheckedItem item in lbFiles.Items)
			{
				if (item.Url == url) return true;
			}
			return false;
		}

		private bool UrlContainsMoreThanOneHttp(string url)
		{
			string lurl = url.ToLower();
			int pos = 0;
			int count = 0;
			pos = lurl.IndexOf("http",pos);
			while (pos > -1)
			{
				count++;
				pos = lurl.IndexOf("http",pos + 1);
			}
			if (count > 1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Web variant of BuildForm. Types missing from _fileTypes are skipped here. Links with
		/// more than one "http" go to DoubleHttpActionForm, where OK replaces the link with ac.New,
		/// No excludes it, and Cancel closes the whole dialog.
		/// </summary>
		private void BuildForm(HttpWebResponse response)
		{
			MHHtmlDocument doc = new MHHtmlDocument();
			bool excludeAll = false;

			ArrayList filter = new ArrayList();
			MHFileExtensions ext;
			if (chkFilter.Checked == true)
			{
				foreach (MHUsedFileType ut in _usedFileTypes)
				{
					if (ut.Use)
					{
						ext = _fileTypes[ut.Description];
						if (ext != null)
						{
							filter.AddRange(ext.Extensions);
						}	
					}
				}
			}
			else
			{
				foreach (MHUsedFileType ut in _usedFileTypes)
				{
					ext = _fileTypes[ut.Description];
					if (ext != null)
					{
						filter.AddRange(ext.Extensions);
					}	
				}
			}

			ArrayList anchors = doc.GetAnchorsFromUrl(_url,filter,response);
			foreach(string anchor in anchors)
			{
				string url = anchor;
				if (Utilities.GetFileName(url) != "")
				{
					bool use = true;
					if (UrlContainsMoreThanOneHttp(url))
					{
						// After the user answers No with RemoveAll set, every later multi-http
						// link in this build is skipped without asking. excludeAll is local, so a
						// reload asks again. _excludeUrls is a field and is never cleared, so URLs
						// excluded here stay excluded on reloads.
						if (excludeAll)
						{
							use = false;
						}
						else
						{
							DoubleHttpActionForm ac = new DoubleHttpActionForm();
							ac.Url = url;
							DialogResult dr = ac.ShowDialog();
							if (dr == DialogResult.OK)
							{
								url = ac.New;
							}
							else
							{
								if (dr == DialogResult.Cancel)
								{
									// Closing here and returning skips the OK-button update and
									// the count text, because the form is going away.
									DialogResult = DialogResult.Cancel;
									Close();
									return;
								}
								else if (dr == DialogResult.No)
								{
									//No-action!
									excludeAll = ac.RemoveAll;
									_excludeUrls.Add(url);
									use = false;
								}
							}
						}
					}
					// A link excluded on an earlier load is filtered here even when it did not go
					// through the prompt this time.
					if (use && !_excludeUrls.Contains(url))
					{
						if (FileIsOK(url, filter))
						{
							//mark it
							if (!ListContainsUrl(url))
								lbFiles.Items.Add(new MHCheckedItem(Utilities.GetFileName(url), url), true);
						}
						else
						{
							//don,t mark it
							if (!ListContainsUrl(url))
								lbFiles.Items.Add(new MHCheckedItem(Utilities.GetFileName(url), url), false);
						}
					}
				}
			}
			if (lbFiles.Items.Count > 0)
			{
				btnOK.Enabled = true;
			}
			else
			{
				btnOK.Enabled = false;
			}
			SetFoundFilesText();
		}
		
		/// <summary>
		/// Credentials are attached only when a password is given, and a proxy only when Settings
		/// enables one. HttpWebRequest.GetResponse throws WebException for error statuses such as
		/// 401, and Load catches that. The caller owns the returned response and closes it.
		/// </summary>
		private HttpWebResponse GetResponse(string url, MHPassword password)
		{
			HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
			if (password != null)
			{
				NetworkCredential credential = new NetworkCredential(password.Username,password.Password);
				webRequest.Credentials = credential;
			}
			if (_settings.UseProxy)
			{
				NetworkCredential credential = new NetworkCredential(_settings.ProxyUsername,_settings.ProxyPassword,_settings.ProxyDomain);
				webRequest.Proxy = new WebProxy(_settings.ProxyAddress, _settings.ProxyPort);
				webRequest.Proxy.Credentials = credential;
			}
			return((HttpWebResponse)webRequest.GetResponse());
		}

		private bool IsLocalDirectory(string path)
		{
			return System.IO.Directory.Exists(path);
		}

		private bool IsLocalFile(string path)
		{
			return System.IO.File.Exists(path.Replace("file:///",""));
		}

		/// <summary>
		/// Builds the same filter as BuildForm and reports whether url ends with any of its
		/// extensions, comparing case-sensitively.
		/// </summary>
		private bool IsSingleFile(string url)
		{
			bool isFile = false;

			ArrayList filter = new ArrayList();
			MHFileExtensions ext;
			if (chkFilter.Checked == true)
			{
				foreach (MHUsedFileType ut in _usedFileTypes)
				{
					if (ut.Use)
					{
						ext = _fileTypes[ut.Description];
						filter.AddRange(ext.Extensions);
					}
				}
			}
			else
			{
				foreach (MHUsedFileType ut in _usedFileTypes)
				{
					ext = _fileTypes[ut.Description];
					filter.AddRange(ext.Extensions);
				}
			}

			foreach (string s in filter)
			{
				if (url.EndsWith(s))
				{
					isFile = true;
				}
			}
			return isFile;
		}

		private void SetFoundFilesText()
		{
			this.grpFoundFiles.Text = "Found " + lbFiles.Items.Count.ToString() + " files";
		}

		/// <summary>
		/// Holds results only after OK returned DialogResult.OK.
		/// </summary>
		public ArrayList Downloads
		{
			get
			{
				return _downloads;
			}
		}
		
		public string Url
		{
			set
			{
				_url = value;
			}
		}

		public string SavePath
		{
			get
			{
				return _savePath;
			}
			set
			{
				_savePath = value;
			}
		}

		/// <summary>
		/// Url is the source, and DownloadTo is the full local path of the target file.
		/// </summary>
		public class DownloadData
		{
			public string Url;
			public string DownloadTo;
			public DownloadData()
			{
			}
		}

		/// <summary>
		/// chkFilter_CheckedChanged and btnShowFilter_Click call this again to rebuild the list, so
		/// a web URL is fetched again each time.
		/// </summary>
		private void DownloadSaveForm_Load(object sender, System.EventArgs e)
		{
			// Cleared first so that a reload does not keep entries from the previous filter.
			lbFiles.Items.Clear();

			if (IsLocalFile(_url))
			{
				_url = _url.Replace("file:///","");
				txtUrl.Text = _url;
				txtSaveTo.Text = this.SavePath;
				BuildForm(_url);
			}
			else
			{
				_password = _passwords.Get(_url);

				bool gotResponse = false;
				bool newCredentialsEntered = false;
				// Repeats until a response arrives. A 401 asks for new credentials and tries
				// again. Any other error, or declining the credential prompt, cancels the dialog.
				while (gotResponse == false)
				{
					try
					{
						// Closes the previous response before a reload opens a new one.
						if (_response != null)
						{
							_response.Close();
							_response = null;
						}
						_response = GetResponse(_url,_password);
						gotResponse = true;
						// The user is offered to store credentials only after newly entered ones
						// have worked.
						if (newCredentialsEntered)
						{
							if (MessageBoxEx.Show(this,"Do you want to save the credentials?","Save",MessageBoxButtons.YesNoCancel
								,MessageBoxIcon.Question) == DialogResult.Yes)
							{
								_passwords.Replace(_password);
							}
						}
					}
					catch(WebException wex)
					{
						// The 401 is detected from the exception message text. A match at index 0
						// is not counted.
						if (wex.Message.IndexOf("401") > 0)
						{
							PasswordEditForm pef = new PasswordEditForm();
							pef.Url = _url;
							if (pef.ShowDialog() == DialogResult.OK)
							{
								_password = new MHPassword(pef.Url, pef.Username, pef.Password);
								newCredentialsEntered = true;
							}
							else
							{
								DialogResult = DialogResult.Cancel;
								return;
							}
						}
						else
						{
							MessageBoxEx.Show(this, "Unable to get a response: " + wex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							DialogResult = DialogResult.Cancel;
							return;
						}
					}
				}
				txtUrl.Text = _url;
				// Single-file mode hides the list and filter controls and shrinks the form.
				if (IsFile(_response))
				{
					this.Height = 128;
					FormBorderStyle = FormBorderStyle.FixedDialog;
					grpFoundFiles.Visible = false;
					groupBox4.Visible = false;
					btnShowFilter.Visible = false;
					chkFilter.Visible = false;
					// Appends to the current text. With an empty box, _savePath "C:\dl\" and a URL
					// ending "/b.zip", the box reads "C:\dl\b.zip".
					txtSaveTo.Text += _savePath + GetFile(_url);
				}
				else
				{
					// Setting Checked raises CheckedChanged. Because UseFilter already equals the
					// new value, that handler does not trigger another load.
					chkFilter.Checked = _settings.UseFilter;
					btnShowFilter.Enabled = chkFilter.Checked;
					this.Height = 336;
					grpFoundFiles.Visible = true;
					txtSaveTo.Text = this._savePath;
					BuildForm(_response);
				}
			}
		}

		/// <summary>
		/// A string like "C:\x.zip" is rejected by the drive test, because file[1] is ':'.
		/// Extensions match case-sensitively, so ".zip" matches "a.zip" but not "a.ZIP".
		/// </summary>
		private bool FileIsOK(string file, ArrayList filter)
		{
			//No filter: accept everything
			if (filter.Count == 0)
				return true;

			// reject local drive paths
			if (file.Length > 2 && file[1] == ':')
				return false;
			
			foreach (string ext in filter)
			{
				if (file.EndsWith(ext))
				{
					return true;
				}
			}
			return false;
		}

		public MHPasswords Passwords
		{
			set
			{
				_passwords = value;
			}
		}

		public MHPassword UsedPassword
		{
			get
			{
				return _password;
			}
		}

		/// <summary>
		/// Has three branches: a local file's links, a single web file, and a web page's links.
		/// saveNow starts true. A missing folder is created automatically when CreateFolders is
		/// set, and otherwise after asking. Declining, or a failed creation, leaves the dialog open
		/// with Downloads unchanged.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			bool saveNow = true;
			if (IsLocalFile(_url))
			{
				// The trailing separator lets txtSaveTo.Text plus a file name form a path inside
				// the folder.
				if (txtSaveTo.Text.EndsWith("\\") == false)
				{
					txtSaveTo.Text += "\\";
				}
				DirectoryInfo d = new DirectoryInfo(this.txtSaveTo.Text);

				if (!d.Exists)
				{	
					if  (_settings.CreateFolders)
					{
						try
						{
							System.IO.Directory.CreateDirectory(d.FullName);
							saveNow = true;
						}
						catch(Exception direx)
						{
							MessageBoxEx.Show(this, "Unable to create folder: " + direx.Message, "Unable to create", MessageBoxButtons.OK, MessageBoxIcon.Error);
							saveNow = false;
						}
					}
					else
					{
						if (MessageBoxEx.Show(this,"The folder does not exist. Create folder?","Create",MessageBoxButtons.YesNoCancel
							,MessageBoxIcon.Information) == DialogResult.Yes)
						{
							try
							{
								System.IO.Directory.CreateDirectory(d.FullName);
							}
							catch(Exception direx)
							{
								MessageBoxEx.Show(this, "Unable to create folder: " + direx.Message, "Unable to create", MessageBoxButtons.OK, MessageBoxIcon.Error);
								saveNow = false;
							}
						}
						else
						{
							saveNow = false;
						}
					}
				}

				if (saveNow)
				{
					this.SavePath = d.FullName;
					// CheckedIndices index into Items. A name that resolves outside the folder,
					// such as "..\x.zip", fails IsInsideFolder and is skipped.
					foreach (int item in lbFiles.CheckedIndices)
					{	
						DownloadData f = new DownloadData();
						MHCheckedItem ci = (MHCheckedItem)lbFiles.Items[item];
						string target = txtSaveTo.Text + ci.ToString();
						if (!IsInsideFolder(d.FullName, target)) continue;
						f.DownloadTo = target;
						f.Url = ci.Url;
						_downloads.Add(f);
					}
					// Returns OK even when every checked item was skipped.
					this.DialogResult = DialogResult.OK;
				}
			}
			else if (IsFile(_response))
			{
				// FileInfo.Name is empty when the text ends with a separator. In that case the
				// URL's last segment is appended, so "C:\dl\" becomes "C:\dl\b.zip".
				System.IO.FileInfo f = new FileInfo(txtSaveTo.Text);
				if (f.Name == "")
				{
					if (txtSaveTo.Text.EndsWith("\\") == false)
					{
						txtSaveTo.Text += "\\";
					}
					txtSaveTo.Text += GetFile(txtUrl.Text);
					f = new FileInfo(txtSaveTo.Text);
				}

				if (!f.Directory.Exists)
				{
					if  (_settings.CreateFolders)
					{
						try
						{
							System.IO.Directory.CreateDirectory(f.DirectoryName);
							saveNow = true;
						}
						catch(Exception direx)
						{
							MessageBoxEx.Show(this, "Unable to create folder: " + direx.Message, "Unable to create", MessageBoxButtons.OK, MessageBoxIcon.Error);
							saveNow = false;
						}
					}
					else
					{
						if (MessageBoxEx.Show(this,"The folder does not exist. Create folder?","Create",MessageBoxButtons.YesNoCancel
							,MessageBoxIcon.Information) == DialogResult.Yes)
						{
							try
							{
								System.IO.Directory.CreateDirectory(f.DirectoryName);
							}
							catch(Exception direx)
							{
								MessageBoxEx.Show(this, "Unable to create folder: " + direx.Message, "Unable to create", MessageBoxButtons.OK, MessageBoxIcon.Error);
								saveNow = false;
							}
						}
						else
						{
							saveNow = false;
						}
					}
				}

				if (saveNow)
				{
					// After the target is chosen, the dialog no longer uses the response.
					_response.Close();
					this.SavePath = f.DirectoryName;
					DownloadData d = new DownloadData();
					d.DownloadTo = txtSaveTo.Text;
					// txtUrl holds _url, which Load copied there.
					d.Url = txtUrl.Text;
					_downloads.Add(d);
					this.DialogResult = DialogResult.OK;
				}
			}
			else
			{
				if (txtSaveTo.Text.EndsWith("\\") == false)
				{
					txtSaveTo.Text += "\\";
				}
				DirectoryInfo d = new DirectoryInfo(this.txtSaveTo.Text);

				if (!d.Exists)
				{	
					if  (_settings.CreateFolders)
					{
						try
						{
							System.IO.Directory.CreateDirectory(d.FullName);
							saveNow = true;
						}
						catch(Exception direx)
						{
							MessageBoxEx.Show(this, "Unable to create folder: " + direx.Message, "Unable to create", MessageBoxButtons.OK, MessageBoxIcon.Error);
							saveNow = false;
						}
					}
					else
					{
						if (MessageBoxEx.Show(this,"The folder does not exist. Create folder?","Create",MessageBoxButtons.YesNoCancel
							,MessageBoxIcon.Information) == DialogResult.Yes)
						{
							try
							{
								System.IO.Directory.CreateDirectory(d.FullName);
							}
							catch(Exception direx)
							{
								MessageBoxEx.Show(this, "Unable to create folder: " + direx.Message, "Unable to create", MessageBoxButtons.OK, MessageBoxIcon.Error);
								saveNow = false;
							}
						}
						else
						{
							saveNow = false;
						}
					}
				}

				if (saveNow)
				{
					_response.Close();
					this.SavePath = d.FullName;
					foreach (int item in lbFiles.CheckedIndices)
					{	
						DownloadData f = new DownloadData();
						MHCheckedItem ci = (MHCheckedItem)lbFiles.Items[item];
						string target = txtSaveTo.Text + ci.ToString();
						if (!IsInsideFolder(d.FullName, target)) continue;
						f.DownloadTo = target;
						f.Url = ci.Url;
						_downloads.Add(f);
					}
					this.DialogResult = DialogResult.OK;
				}
			}
		}

		/// <summary>
		/// Returns true only when path resolves strictly below folder. For folder "C:\dl" and path
		/// "C:\dl\..\x.zip", the full path is "C:\x.zip", which does not start with "C:\dl\", so
		/// the result is false. The separator added to root keeps "C:\dl2\a" from matching "C:\dl".
		/// The length test rejects the folder itself. A path that GetFullPath cannot resolve also
		/// gives false.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			try
			{
				string root = Path.GetFullPath(folder);
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(path);
				return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// "application/zip" counts as a file. "text/html; charset=utf-8" counts as a page, because
		/// the test looks for the substring.
		/// </summary>
		private bool IsFile(System.Net.HttpWebResponse response)
		{
			//This logic ain't too great. Haven't found any other way yet.
			if (response.ContentType.ToLower().IndexOf("text/html") < 0) return true;
			return false;
		}

		/// <summary>
		/// Judges by the text after the last '/'. With no '/', the result is true. "a/b.zip" gives
		/// true, "a/index.html" gives false, and "a/.cfg" gives false because its dot is at index
		/// 0.
		/// </summary>
		private bool IsFile(string url)
		{
			int pos = url.LastIndexOf("/");
			if (pos < 0) return true;
			string file = url.Substring(pos + 1);
			file = file.ToLower();
			if (file.IndexOf(".") > 0 && !file.Trim().EndsWith(".html")) return true;
			return false;
		}

		/// <summary>
		/// With no '/' present, LastIndexOf returns -1, so the whole string is returned.
		/// </summary>
		private string GetFile(string url)
		{
			return url.Substring(url.LastIndexOf("/") + 1);
		}

		/// <summary>
		/// A null _response means a local file was loaded, so a folder is chosen. A single web file
		/// gets a save-file dialog prefilled with the URL's file name.
		/// </summary>
		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			if (_response == null)
			{
				FolderBrowserDialog d = new FolderBrowserDialog();
				d.SelectedPath = _savePath;
				if (d.ShowDialog() == DialogResult.OK)
				{
					txtSaveTo.Text = d.SelectedPath;
				}
			}
			else if (IsFile(_response))
			{
				SaveFileDialog d = new SaveFileDialog ();
				d.FileName = GetFile(_url);
				d.InitialDirectory = SavePath;
				if (d.ShowDialog() == DialogResult.OK)
				{
					txtSaveTo.Text = d.FileName;
				}
			}
			else
			{
				FolderBrowserDialog d = new FolderBrowserDialog();
				d.SelectedPath = _savePath;
				if (d.ShowDialog() == DialogResult.OK)
				{
					txtSaveTo.Text = d.SelectedPath;
				}
			}
		}

		private void groupBox4_Enter(object sender, System.EventArgs e)
		{
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// OK closes the response that Load opened; Cancel has to close it here.
			if (_response != null) _response.Close();
		}

		/// <summary>
		/// Stores the choice in Settings and reloads only when it differs from what Settings
		/// already holds.
		/// </summary>
		private void chkFilter_CheckedChanged(object sender, System.EventArgs e)
		{
			btnShowFilter.Enabled = chkFilter.Checked;
			if (_settings.UseFilter != chkFilter.Checked)
			{
				_settings.UseFilter = chkFilter.Checked;
				this.DownloadSaveForm_Load(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// After the dialog returns OK, the whole load runs again, so the filter is rebuilt from
		/// _usedFileTypes and a web URL is fetched again.
		/// </summary>
		private void btnShowFilter_Click(object sender, System.EventArgs e)
		{
			UsedFileTypesForm form = new UsedFileTypesForm();
			form.TopMost = this.TopMost;
			form.Types = _usedFileTypes;
			if (form.ShowDialog() == DialogResult.OK)
			{
				this.DownloadSaveForm_Load(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Checks every listed item, including ones FileIsOK rejected.
		/// </summary>
		private void btnSelectAll_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < lbFiles.Items.Count; i++)
			{
			 lbFiles.SetItemChecked(i, true);
			}
			// Deselect all may have disabled OK, and SetItemChecked raises no event that enables it.
			btnOK.Enabled = lbFiles.Items.Count > 0;
		}

		private void btnDeselectAll_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < lbFiles.Items.Count; i++)
			{
				lbFiles.SetItemChecked(i, false);
			}
			btnOK.Enabled = false;
		}

		/// <summary>
		/// SetItemChecked changes only item i, so the CheckedIndices test for later items still
		/// sees their original state.
		/// </summary>
		private void btnInvert_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < lbFiles.Items.Count; i++)
			{
				if (lbFiles.CheckedIndices.Contains(i))
					lbFiles.SetItemChecked(i,false);
				else
					lbFiles.SetItemChecked(i,true);
			}
			if (lbFiles.CheckedItems.Count > 0)
			{
				btnOK.Enabled = true;
			}
			else
			{
				btnOK.Enabled = false;
			}
		}

		private void lbFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void lbFiles_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
		}

		/// <summary>
		/// Runs when focus leaves the list, which catches check changes made with the keyboard.
		/// </summary>
		private void lbFiles_Validated(object sender, System.EventArgs e)
		{
			if (lbFiles.CheckedItems.Count > 0)
			{
				btnOK.Enabled = true;
			}
			else
			{
				btnOK.Enabled = false;
			}
		}

		/// <summary>
		/// With CheckOnClick, a click toggles an item, and this keeps OK in step with whether
		/// anything is checked.
		/// </summary>
		private void lbFiles_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (lbFiles.CheckedItems.Count > 0)
			{
				btnOK.Enabled = true;
			}
			else
			{
				btnOK.Enabled = false;
			}
		}

		private void grpFoundFiles_Enter(object sender, System.EventArgs e)
		{
		}
	}
}
