using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The forms share one message loop per thread, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MHDownloader.Tests
{
	/// <summary>
	/// Temporary folders; the program's state files go below them, away from the user's own.
	/// </summary>
	static class Places
	{
		public static readonly string Root = Path.Combine(Path.GetTempPath(), "MHDownloaderTests" + System.Diagnostics.Process.GetCurrentProcess().Id);

		static Places()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
			AppDomain.CurrentDomain.ProcessExit += delegate { if (Directory.Exists(Root)) Directory.Delete(Root, true); };
		}

		public static string NewFolder()
		{
			string folder = Path.Combine(Root, Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(folder);
			return folder;
		}
	}

	/// <summary>
	/// Serves Pages on 127.0.0.1; a path under /secret/ wants Basic user:pw.
	/// </summary>
	class TestServer : IDisposable
	{
		private HttpListener _listener = new HttpListener();
		public Dictionary<string, string> Pages = new Dictionary<string, string>();
		public readonly string Root;

		public TestServer()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			_listener.Prefixes.Add(Root + "/");
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve()
		{
			string basic = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pw"));
			while (true)
			{
				HttpListenerContext context;
				try { context = _listener.GetContext(); } catch { return; }
				string path = context.Request.Url.AbsolutePath, body;
				if (path.StartsWith("/secret/") && context.Request.Headers["Authorization"] != basic)
				{
					context.Response.StatusCode = 401;
					context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
				}
				else if (Pages.TryGetValue(path, out body))
				{
					context.Response.ContentType = path.EndsWith(".html") ? "text/html" : "application/octet-stream";
					byte[] data = Encoding.UTF8.GetBytes(body);
					context.Response.OutputStream.Write(data, 0, data.Length);
				}
				else
				{
					context.Response.StatusCode = 404;
				}
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}

	/// <summary>
	/// Plays the user: answer is called once for each form that shows, the dialogs and message
	/// boxes that a form opens included. After 30 seconds, or when an answer throws, every open
	/// form is closed.
	/// </summary>
	class User
	{
		private System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
		private List<Form> _seen = new List<Form>();
		private Exception _error;
		private DateTime _end = DateTime.Now.AddSeconds(30);

		public User(Action<Form> answer)
		{
			_timer.Interval = 50;
			_timer.Tick += delegate
			{
				// Only the last form opened takes input: the ones below it wait for it to close.
				Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[Application.OpenForms.Count - 1] : null;
				if (form != null && form.Visible && !_seen.Contains(form) && _error == null)
				{
					_seen.Add(form);
					// Answered from the message loop, not from Tick: a timer does not tick again while its
					// Tick runs, and an answer may open another dialog.
					form.BeginInvoke(new MethodInvoker(delegate
					{
						try { answer(form); } catch (Exception ex) { _error = ex; }
					}));
				}
				if (_error != null || DateTime.Now > _end)
				{
					foreach (Form open in new ArrayList(Application.OpenForms)) open.DialogResult = DialogResult.Abort;
				}
			};
			_timer.Start();
		}

		/// <summary>
		/// Runs the message loop until done holds.
		/// </summary>
		public void WaitFor(Func<bool> done)
		{
			while (!done() && DateTime.Now < _end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Finish();
		}

		public void Finish()
		{
			_timer.Dispose();
			if (_error != null) throw new Exception("An answer failed: " + _error.Message, _error);
			Assert.True(DateTime.Now < _end, "the forms were not answered in time");
		}

		public static DialogResult Show(Form dialog, Action<Form> answer)
		{
			User user = new User(answer);
			DialogResult result = dialog.ShowDialog();
			user.Finish();
			return result;
		}

		public static T Get<T>(Form form, string name)
		{
			return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		public static void Click(Form form, string button)
		{
			Get<Button>(form, button).PerformClick();
		}

		public static void Type(Form form, string box, string text)
		{
			Get<TextBox>(form, box).Text = text;
		}
	}
}
