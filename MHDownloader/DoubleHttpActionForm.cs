using System;
using System.Windows.Forms;

namespace MHDownloader
{
	/// <summary>
	/// Asks what to do with a link that holds more than one "http": OK uses the address in New,
	/// No skips the link (and, with RemoveAll, every later one), Cancel abandons the dialog.
	/// </summary>
	public class DoubleHttpActionForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtUrl;
		private System.Windows.Forms.TextBox txtNew;
		private System.Windows.Forms.CheckBox chkRemoveAll;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnNo;
		private System.Windows.Forms.Button btnCancel;

		public DoubleHttpActionForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.txtUrl = new System.Windows.Forms.TextBox();
			this.txtNew = new System.Windows.Forms.TextBox();
			this.chkRemoveAll = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtUrl
			// 
			this.txtUrl.Location = new System.Drawing.Point(8, 8);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.ReadOnly = true;
			this.txtUrl.Size = new System.Drawing.Size(384, 20);
			this.txtUrl.TabIndex = 0;
			this.txtUrl.TabStop = false;
			// 
			// txtNew
			// 
			this.txtNew.Location = new System.Drawing.Point(8, 40);
			this.txtNew.Name = "txtNew";
			this.txtNew.Size = new System.Drawing.Size(384, 20);
			this.txtNew.TabIndex = 1;
			// 
			// chkRemoveAll
			// 
			this.chkRemoveAll.Location = new System.Drawing.Point(8, 72);
			this.chkRemoveAll.Name = "chkRemoveAll";
			this.chkRemoveAll.Size = new System.Drawing.Size(136, 24);
			this.chkRemoveAll.TabIndex = 2;
			this.chkRemoveAll.Text = "Skip all";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(152, 72);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "Ok";
			// 
			// btnNo
			// 
			this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.btnNo.Location = new System.Drawing.Point(235, 72);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new System.Drawing.Size(75, 23);
			this.btnNo.TabIndex = 4;
			this.btnNo.Text = "Skip";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(317, 72);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// DoubleHttpActionForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(400, 104);
			this.Controls.Add(this.txtUrl);
			this.Controls.Add(this.txtNew);
			this.Controls.Add(this.chkRemoveAll);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DoubleHttpActionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Address holds more than one http";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// New starts at the part of the address from its last "http".
		/// </summary>
		public string Url
		{
			set
			{
				txtUrl.Text = value;
				txtNew.Text = value.Substring(value.ToLower().LastIndexOf("http"));
			}
		}

		public string New
		{
			get
			{
				return txtNew.Text;
			}
		}

		public bool RemoveAll
		{
			get
			{
				return chkRemoveAll.Checked;
			}
		}
	}
}
