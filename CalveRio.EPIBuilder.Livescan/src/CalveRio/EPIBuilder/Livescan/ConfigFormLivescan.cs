/*
 * Edits a settings object in a modal dialog. The Load handler copies each setting into a control.
 * The OK handler parses and range-checks every number with ReadInt and gathers the threshold rows.
 * Only when all of them pass does it write every field back and close with OK; the first bad value
 * shows a message and leaves the dialog open with the settings untouched. Cancel closes without
 * writing anything.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EPIBUILDER;

namespace CalveRio.EPIBuilder.Livescan
{
	/// <summary>
	/// Edits the Livescan settings. The settings are read on Load and written only by OK, once
	/// every value is valid; bad input is refused and the dialog stays open.
	/// </summary>
	public class ConfigFormLivescan : System.Windows.Forms.Form
	{
		/// <summary>
		/// Inclusive upper bounds passed to ReadInt; every lower bound used with them is 0.
		/// </summary>
		private const int MaxAttemptsLimit = 99;
		private const int MaxTimeoutSeconds = 3600;
		private const int MaxThreshold = 100;

		private System.ComponentModel.Container m_components = null;
		private System.Windows.Forms.Label m_labelImageType;
		private System.Windows.Forms.ComboBox m_comboImageType;
		private System.Windows.Forms.CheckBox m_checkAutoAdvance;
		private System.Windows.Forms.Label m_labelMinAttempts;
		private System.Windows.Forms.TextBox m_textMinAttempts;
		private System.Windows.Forms.Label m_labelMaxAttempts;
		private System.Windows.Forms.TextBox m_textMaxAttempts;
		private System.Windows.Forms.Label m_labelTimeout;
		private System.Windows.Forms.TextBox m_textTimeout;
		private System.Windows.Forms.CheckBox m_checkQuality;
		private System.Windows.Forms.ComboBox m_comboQualityMethod;
		private System.Windows.Forms.DataGridView m_gridThresholds;
		private System.Windows.Forms.CheckBox m_checkPromptMissing;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.Button m_btnCancel;
		/// <summary>
		/// Read by the Load handler and written only at the end of btnOK_Click, after all checks
		/// pass.
		/// </summary>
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
			this.m_comboImageType = new System.Windows.Forms.ComboBox();
			this.m_checkAutoAdvance = new System.Windows.Forms.CheckBox();
			this.m_labelMinAttempts = new System.Windows.Forms.Label();
			this.m_textMinAttempts = new System.Windows.Forms.TextBox();
			this.m_labelMaxAttempts = new System.Windows.Forms.Label();
			this.m_textMaxAttempts = new System.Windows.Forms.TextBox();
			this.m_labelTimeout = new System.Windows.Forms.Label();
			this.m_textTimeout = new System.Windows.Forms.TextBox();
			this.m_checkQuality = new System.Windows.Forms.CheckBox();
			this.m_comboQualityMethod = new System.Windows.Forms.ComboBox();
			this.m_gridThresholds = new System.Windows.Forms.DataGridView();
			this.m_checkPromptMissing = new System.Windows.Forms.CheckBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.m_gridThresholds)).BeginInit();
			this.SuspendLayout();
			// 
			// m_labelImageType
			// 
			this.m_labelImageType.AutoSize = true;
			this.m_labelImageType.Location = new System.Drawing.Point(12, 15);
			this.m_labelImageType.Name = "labelImageType";
			this.m_labelImageType.Text = "Default impression:";
			// 
			// m_comboImageType
			// 
			this.m_comboImageType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboImageType.Location = new System.Drawing.Point(175, 12);
			this.m_comboImageType.Name = "comboImageType";
			this.m_comboImageType.Size = new System.Drawing.Size(245, 21);
			this.m_comboImageType.TabIndex = 0;
			// 
			// m_checkAutoAdvance
			// 
			this.m_checkAutoAdvance.AutoSize = true;
			this.m_checkAutoAdvance.Location = new System.Drawing.Point(12, 44);
			this.m_checkAutoAdvance.Name = "checkAutoAdvance";
			this.m_checkAutoAdvance.TabIndex = 1;
			this.m_checkAutoAdvance.Text = "Advance to the next impression after a good capture";
			// 
			// m_labelMinAttempts
			// 
			this.m_labelMinAttempts.AutoSize = true;
			this.m_labelMinAttempts.Location = new System.Drawing.Point(12, 75);
			this.m_labelMinAttempts.Name = "labelMinAttempts";
			this.m_labelMinAttempts.Text = "Minimum attempts:";
			// 
			// m_textMinAttempts
			// 
			this.m_textMinAttempts.Location = new System.Drawing.Point(175, 72);
			this.m_textMinAttempts.Name = "textMinAttempts";
			this.m_textMinAttempts.Size = new System.Drawing.Size(60, 20);
			this.m_textMinAttempts.TabIndex = 2;
			// 
			// m_labelMaxAttempts
			// 
			this.m_labelMaxAttempts.AutoSize = true;
			this.m_labelMaxAttempts.Location = new System.Drawing.Point(12, 101);
			this.m_labelMaxAttempts.Name = "labelMaxAttempts";
			this.m_labelMaxAttempts.Text = "Maximum attempts:";
			// 
			// m_textMaxAttempts
			// 
			this.m_textMaxAttempts.Location = new System.Drawing.Point(175, 98);
			this.m_textMaxAttempts.Name = "textMaxAttempts";
			this.m_textMaxAttempts.Size = new System.Drawing.Size(60, 20);
			this.m_textMaxAttempts.TabIndex = 3;
			// 
			// m_labelTimeout
			// 
			this.m_labelTimeout.AutoSize = true;
			this.m_labelTimeout.Location = new System.Drawing.Point(12, 127);
			this.m_labelTimeout.Name = "labelTimeout";
			this.m_labelTimeout.Text = "Capture timeout (seconds):";
			// 
			// m_textTimeout
			// 
			this.m_textTimeout.Location = new System.Drawing.Point(175, 124);
			this.m_textTimeout.Name = "textTimeout";
			this.m_textTimeout.Size = new System.Drawing.Size(60, 20);
			this.m_textTimeout.TabIndex = 4;
			// 
			// m_checkQuality
			// 
			this.m_checkQuality.AutoSize = true;
			this.m_checkQuality.Location = new System.Drawing.Point(12, 156);
			this.m_checkQuality.Name = "checkQuality";
			this.m_checkQuality.TabIndex = 5;
			this.m_checkQuality.Text = "Check quality";
			// 
			// m_comboQualityMethod
			// 
			this.m_comboQualityMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboQualityMethod.Location = new System.Drawing.Point(175, 154);
			this.m_comboQualityMethod.Name = "comboQualityMethod";
			this.m_comboQualityMethod.Size = new System.Drawing.Size(120, 21);
			this.m_comboQualityMethod.TabIndex = 6;
			// 
			// m_gridThresholds
			// 
			this.m_gridThresholds.ColumnCount = 3;
			this.m_gridThresholds.Columns[0].HeaderText = "Minimum quality";
			this.m_gridThresholds.Columns[1].HeaderText = "Sequence match";
			this.m_gridThresholds.Columns[2].HeaderText = "Duplicate match";
			this.m_gridThresholds.Location = new System.Drawing.Point(12, 184);
			this.m_gridThresholds.Name = "gridThresholds";
			this.m_gridThresholds.RowHeadersVisible = false;
			this.m_gridThresholds.Size = new System.Drawing.Size(408, 110);
			this.m_gridThresholds.TabIndex = 7;
			// 
			// m_checkPromptMissing
			// 
			this.m_checkPromptMissing.AutoSize = true;
			this.m_checkPromptMissing.Location = new System.Drawing.Point(12, 304);
			this.m_checkPromptMissing.Name = "checkPromptMissing";
			this.m_checkPromptMissing.TabIndex = 8;
			this.m_checkPromptMissing.Text = "Ask for missing fingers";
			// 
			// m_btnOK
			// 
			this.m_btnOK.Location = new System.Drawing.Point(264, 336);
			this.m_btnOK.Name = "btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 9;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.UseVisualStyleBackColor = true;
			this.m_btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(345, 336);
			this.m_btnCancel.Name = "btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 10;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			// 
			// ConfigFormLivescan
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(432, 371);
			this.Controls.Add(this.m_labelImageType);
			this.Controls.Add(this.m_comboImageType);
			this.Controls.Add(this.m_checkAutoAdvance);
			this.Controls.Add(this.m_labelMinAttempts);
			this.Controls.Add(this.m_textMinAttempts);
			this.Controls.Add(this.m_labelMaxAttempts);
			this.Controls.Add(this.m_textMaxAttempts);
			this.Controls.Add(this.m_labelTimeout);
			this.Controls.Add(this.m_textTimeout);
			this.Controls.Add(this.m_checkQuality);
			this.Controls.Add(this.m_comboQualityMethod);
			this.Controls.Add(this.m_gridThresholds);
			this.Controls.Add(this.m_checkPromptMissing);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigFormLivescan";
			this.Text = "Livescan Settings";
			this.Load += new System.EventHandler(this.ConfigFormLivescan_Load);
			((System.ComponentModel.ISupportInitialize)(this.m_gridThresholds)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		public ConfigFormLivescan(LivescanSettings settings)
		{
			m_settings = settings;
			// The settings are stored here but not read until the Load event, which runs when the
			// dialog is shown.
			InitializeComponent();
		}

		#region Input Handlers

		private void ConfigFormLivescan_Load(object sender, EventArgs e)
		{
			// The combo's index is the image type's value.
			for (int i = 0; i <= (int)EPIFingerImageType.EPI_PLAIN_THUMBS; i++)
			{
				// Items are added in enum order from 0, so each combo index equals its image type
				// value; the default selection and the value written on OK both rely on this.
				m_comboImageType.Items.Add(ImageTypes.Info((EPIFingerImageType)i).Name);
			}
			m_comboImageType.SelectedIndex = (int)m_settings.ImageTypeDefault;
			m_checkAutoAdvance.Checked = m_settings.AutoAdvance;
			m_textMinAttempts.Text = m_settings.MinAttempts.ToString();
			m_textMaxAttempts.Text = m_settings.MaxAttempts.ToString();
			// The cast truncates, so a timeout of 90.7 seconds is shown as 90.
			m_textTimeout.Text = ((int)m_settings.Timeout.TotalSeconds).ToString();
			m_checkQuality.Checked = m_settings.DoQualityChecking;
			// The combo's index is the quality method's value.
			m_comboQualityMethod.Items.Add(LivescanRes.PromptQualityNIST);
			m_comboQualityMethod.Items.Add(LivescanRes.PromptQualityOther);
			// Setting SelectedIndex to a value outside the two added items throws
			// ArgumentOutOfRangeException.
			m_comboQualityMethod.SelectedIndex = (int)m_settings.QualityMethod;
			// One row per attempt.
			foreach (QualityThreshold qt in m_settings.QualityThresholds)
			{
				// Cells hold strings here; on OK, ReadInt converts any cell value back with
				// Convert.ToString, so both loaded and edited cells parse the same way.
				m_gridThresholds.Rows.Add(qt.MinQuality.ToString(), qt.MinSeqMatch.ToString(), qt.MaxDupMatch.ToString());
			}
			m_checkPromptMissing.Checked = m_settings.PromptMissingFingers;
		}

		/// <summary>
		/// Reads a whole number between min and max; otherwise says why and returns false.
		/// </summary>
		private static bool ReadInt(object text, int min, int max, out int value)
		{
			// Convert.ToString of a null cell value gives an empty string, which fails TryParse
			// and gets the "enter a number" message rather than an exception.
			if (!int.TryParse(Convert.ToString(text), out value))
			{
				MessageBox.Show(LivescanRes.ErrEnterInt, LivescanRes.CaptionAlert, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			// Both bounds are inclusive: with min 0 and max 99, "99" passes and "100" gets the
			// range message.
			if (value < min || value > max)
			{
				MessageBox.Show(string.Format(LivescanRes.ErrEnterIntMinMax, min, max), LivescanRes.CaptionAlert, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Writes the settings and closes with OK when every value is valid; otherwise the dialog
		/// stays open and nothing is written.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			int minAttempts, maxAttempts, timeout;
			// The || chain stops at the first failing field, so only one message is shown per
			// click.
			if (!ReadInt(m_textMinAttempts.Text, 0, MaxAttemptsLimit, out minAttempts) ||
				!ReadInt(m_textMaxAttempts.Text, 0, MaxAttemptsLimit, out maxAttempts) ||
				!ReadInt(m_textTimeout.Text, 0, MaxTimeoutSeconds, out timeout))
			{
				return;
			}
			// A maximum of 0 sets no limit, so the minimum is checked only against a set maximum.
			if (maxAttempts != 0 && minAttempts > maxAttempts)
			{
				// With maximum 3, a minimum of 5 is refused; with maximum 0, a minimum of 5 is
				// accepted.
				MessageBox.Show(string.Format(LivescanRes.ErrMinMaxAttempts, m_comboImageType.Text, 0, maxAttempts),
					LivescanRes.CaptionAlert, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			List<QualityThreshold> thresholds = new List<QualityThreshold>();
			foreach (DataGridViewRow row in m_gridThresholds.Rows)
			{
				// Skips the grid's blank row for new entries, which has no values to parse.
				if (row.IsNewRow)
					continue;
				QualityThreshold qt;
				// The out arguments assign each field of the local directly; the Add below
				// compiles only because all three fields are then assigned.
				if (!ReadInt(row.Cells[0].Value, 0, MaxThreshold, out qt.MinQuality) ||
					!ReadInt(row.Cells[1].Value, 0, MaxThreshold, out qt.MinSeqMatch) ||
					!ReadInt(row.Cells[2].Value, 0, MaxThreshold, out qt.MaxDupMatch))
				{
					// One bad cell rejects the whole grid, and nothing from earlier rows is kept.
					return;
				}
				thresholds.Add(qt);
			}
			// LoadSettings keeps at least one threshold; so does this dialog.
			if (thresholds.Count == 0)
			{
				// Reads threshold 0 from the current settings; this must happen before
				// QualityThresholds is replaced below.
				thresholds.Add(m_settings.GetQualityThreshold(0));
			}

			m_settings.ImageTypeDefault = (EPIFingerImageType)m_comboImageType.SelectedIndex;
			m_settings.AutoAdvance = m_checkAutoAdvance.Checked;
			m_settings.MinAttempts = minAttempts;
			m_settings.MaxAttempts = maxAttempts;
			// Whole seconds only: 3600 becomes one hour.
			m_settings.Timeout = new TimeSpan(0, 0, timeout);
			m_settings.DoQualityChecking = m_checkQuality.Checked;
			m_settings.QualityMethod = (EPIQualityMethod)m_comboQualityMethod.SelectedIndex;
			m_settings.QualityThresholds = thresholds;
			m_settings.PromptMissingFingers = m_checkPromptMissing.Checked;

			// The OK button sets no DialogResult of its own, so the dialog closes only through
			// this line.
			this.DialogResult = DialogResult.OK;
		}

		#endregion Input Handlers
	}
}
