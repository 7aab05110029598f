using System;
using System.Windows.Forms;

namespace MHDownloader.Classes {
	/// <summary>
	/// Shows a MessageBox over its owner.
	/// </summary>
	class MessageBoxEx {
		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) {
			return MessageBox.Show(owner, text, caption, buttons, icon);
		}
	}
}
