using System;
using System.Windows.Forms;
using EPIBUILDER;

namespace CalveRio.EPIBuilder.Livescan
{
	/// <summary>
	/// Asks why an image type is skipped. The reasons are the statuses that the settings list for
	/// the type; Reason is the index of the chosen one.
	/// </summary>
	public class SkipImageForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container m_components = null;
		private System.Windows.Forms.Label m_labelImageType;
		private System.Windows.Forms.ListBox m_listReason;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.Button m_btnCancel;
		private EPIFingerImageType m_imageType;
		private LivescanSettings m_settings;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
				if(m_components != null)
					m_components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.m_labelImageType = new System.Windows.Forms.Label();
			this.m_listReason = new System.Windows.Forms.ListBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_labelImageType
			// 
			this.m_labelImageType.AutoSize = true;
			this.m_labelImageType.Location = new System.Drawing.Point(12, 12);
			this.m_labelImageType.Name = "labelImageType";
			this.m_labelImageType.TabIndex = 0;
			// 
			// m_listReason
			// 
			this.m_listReason.Location = new System.Drawing.Point(12, 36);
			this.m_listReason.Name = "listReason";
			this.m_listReason.Size = new System.Drawing.Size(280, 95);
			this.m_listReason.TabIndex = 1;
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(136, 142);
			this.m_btnOK.Name = "btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 2;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.UseVisualStyleBackColor = true;
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(217, 142);
			this.m_btnCancel.Name = "btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 3;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			// 
			// SkipImageForm
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(304, 177);
			this.Controls.Add(this.m_labelImageType);
			this.Controls.Add(this.m_listReason);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SkipImageForm";
			this.Text = "Skip Impression";
			this.Load += new System.EventHandler(this.SkipImageForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		public SkipImageForm(EPIFingerImageType imageType, LivescanSettings settings)
		{
			m_imageType = imageType;
			m_settings = settings;
			InitializeComponent();
		}

		/// <summary>
		/// The chosen status, as an index into the type's status list.
		/// </summary>
		public int Reason
		{
			get { return m_listReason.SelectedIndex; }
		}

		private void SkipImageForm_Load(object sender, EventArgs e)
		{
			m_labelImageType.Text = ImageTypes.Info(m_imageType).Name;
			m_settings.FillStatusListbox(m_listReason.Items, m_imageType);
			// The first status means present; the one after it is the first reason to skip.
			m_listReason.SelectedIndex = (m_listReason.Items.Count > 1) ? 1 : 0;
		}
	}
}
