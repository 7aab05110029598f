using System;
using System.Windows.Forms;

namespace MHDownloader
{
	/// <summary>
	/// Lists the used file types with a check where Use is set; OK writes the checks back into Use.
	/// </summary>
	public class UsedFileTypesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckedListBox lbTypes;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private MHUsedFileTypes _types;

		public UsedFileTypesForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lbTypes = new System.Windows.Forms.CheckedListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbTypes
			// 
			this.lbTypes.CheckOnClick = true;
			this.lbTypes.Location = new System.Drawing.Point(8, 8);
			this.lbTypes.Name = "lbTypes";
			this.lbTypes.Size = new System.Drawing.Size(200, 184);
			this.lbTypes.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(216, 8);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "Ok";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(216, 40);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// UsedFileTypesForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(300, 200);
			this.Controls.Add(this.lbTypes);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UsedFileTypesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Filter";
			this.ResumeLayout(false);

		}
		#endregion

		public MHUsedFileTypes Types
		{
			set
			{
				_types = value;
				lbTypes.Items.Clear();
				foreach (MHUsedFileType type in _types)
				{
					lbTypes.Items.Add(type.Description, type.Use);
				}
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < lbTypes.Items.Count; i++)
			{
				_types[(string)lbTypes.Items[i]].Use = lbTypes.GetItemChecked(i);
			}
			this.DialogResult = DialogResult.OK;
		}
	}
}
