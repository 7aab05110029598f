using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using MHDownloaderFacade;
using MHFileTypeLib;
using MHPasswordLib;
using MHDownloader.Classes;

namespace MHDownloader
{
	/// <summary>
	/// The start: loads the saved state, publishes the facade that the IE library calls and opens
	/// DownloadSaveForm for every link that arrives.
	/// </summary>
	public class Program
	{
		internal static MHSettings _settings;
		private static MHFileTypes _fileTypes;
		internal static MHUsedFileTypes _usedFileTypes;
		internal static MHPasswords _passwords;
		private static string _savePath;
		private static Control _invoker;

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			LoadState();
			Publish();
			Application.Run();
		}

		/// <summary>
		/// A missing file gives the defaults: new settings, a few file type groups, all of them
		/// used, and no passwords.
		/// </summary>
		public static void LoadState()
		{
			_settings = (MHSettings)Load(Functions.FullSettingsFilePath);
			if (_settings == null) _settings = new MHSettings();
			_fileTypes = (MHFileTypes)Load(Functions.FullFileTypesFilePath);
			if (_fileTypes == null)
			{
				_fileTypes = new MHFileTypes();
				AddFileType("Archives", ".zip", ".rar", ".7z", ".gz", ".tar");
				AddFileType("Images", ".jpg", ".jpeg", ".gif", ".png", ".bmp");
				AddFileType("Documents", ".pdf", ".doc", ".txt", ".rtf", ".xls");
				AddFileType("Audio", ".mp3", ".wav", ".wma", ".ogg");
				AddFileType("Video", ".avi", ".mpg", ".mpeg", ".wmv", ".mov");
			}
			_usedFileTypes = (MHUsedFileTypes)Load(Functions.FullUsedFileTypesFilePath);
			if (_usedFileTypes == null)
			{
				_usedFileTypes = new MHUsedFileTypes();
				foreach (string description in _fileTypes.SortedKeys)
				{
					_usedFileTypes.Add(new MHUsedFileType(description, true));
				}
			}
			_passwords = (MHPasswords)Load(Functions.FullPasswordFilePath);
			if (_passwords == null) _passwords = new MHPasswords();
		}

		private static void AddFileType(string description, params string[] extensions)
		{
			MHFileExtensions ext = new MHFileExtensions();
			foreach (string s in extensions) ext.Add(s);
			_fileTypes.Add(description, ext);
		}

		private static object Load(string path)
		{
			if (!File.Exists(path)) return null;
			using (FileStream stream = File.OpenRead(path))
			{
				return new BinaryFormatter().Deserialize(stream);
			}
		}

		public static void SaveState()
		{
			Directory.CreateDirectory(Functions.LocalApplicationDataFolder);
			Save(Functions.FullSettingsFilePath, _settings);
			Save(Functions.FullUsedFileTypesFilePath, _usedFileTypes);
			Save(Functions.FullPasswordFilePath, _passwords);
		}

		private static void Save(string path, object state)
		{
			using (FileStream stream = File.Create(path))
			{
				new BinaryFormatter().Serialize(stream, state);
			}
		}

		/// <summary>
		/// Links arrive on a remoting thread, so they are posted to the thread that calls this.
		/// </summary>
		public static void Publish()
		{
			_invoker = new Control();
			_invoker.CreateControl();
			Hashtable properties = new Hashtable();
			properties["port"] = 57278;
			properties["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
			MHDownloadFacade facade = new MHDownloadFacade();
			facade.OnAddDownload = new MHDownloadFacade.AddDownloadDelegate(AddDownload);
			RemotingServices.Marshal(facade, "DownloadCommander");
		}

		private static void AddDownload(string url)
		{
			_invoker.BeginInvoke(new SendOrPostCallback(ShowDownloadSaveForm), url);
		}

		/// <summary>
		/// Writes the state back after the dialog, then downloads what it hands back on OK.
		/// </summary>
		private static void ShowDownloadSaveForm(object url)
		{
			DownloadSaveForm form = new DownloadSaveForm();
			form.Url = (string)url;
			form.SavePath = _savePath;
			form.Settings = _settings;
			form.FileTypes = _fileTypes;
			form.UsedFileTypes = _usedFileTypes;
			form.Passwords = _passwords;
			DialogResult result = form.ShowDialog();
			SaveState();
			if (result == DialogResult.OK)
			{
				_savePath = form.SavePath;
				WebClient client = new WebClient();
				if (form.UsedPassword != null)
				{
					client.Credentials = new NetworkCredential(form.UsedPassword.Username, form.UsedPassword.Password);
				}
				if (_settings.UseProxy)
				{
					client.Proxy = new WebProxy(_settings.ProxyAddress, _settings.ProxyPort);
					client.Proxy.Credentials = new NetworkCredential(_settings.ProxyUsername, _settings.ProxyPassword, _settings.ProxyDomain);
				}
				foreach (DownloadSaveForm.DownloadData data in form.Downloads)
				{
					client.DownloadFile(data.Url, data.DownloadTo);
				}
			}
		}
	}
}
