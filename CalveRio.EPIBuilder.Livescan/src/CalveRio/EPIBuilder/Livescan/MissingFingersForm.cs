using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CalveRio.EPIBuilder.Livescan
{
	/// <summary>
	/// Lets the operator pick a status for each of the ten fingers. Only fingers covered by the
	/// configured image types can be edited.
	/// </summary>
	public class MissingFingersForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container m_components = null;
		private System.Windows.Forms.PictureBox m_picFingers;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.ComboBox m_comboMissing9;
		private System.Windows.Forms.Label m_labelMissing9;
		private System.Windows.Forms.ComboBox m_comboMissing8;
		private System.Windows.Forms.Label m_labelMissing8;
		private System.Windows.Forms.ComboBox m_comboMissing7;
		private System.Windows.Forms.Label m_labelMissing7;
		private System.Windows.Forms.ComboBox m_comboMissing6;
		private System.Windows.Forms.Label m_labelMissing6;
		private System.Windows.Forms.ComboBox m_comboMissing5;
		private System.Windows.Forms.Label m_labelMissing5;
		private System.Windows.Forms.ComboBox m_comboMissing0;
		private System.Windows.Forms.ComboBox m_comboMissing1;
		private System.Windows.Forms.ComboBox m_comboMissing2;
		private System.Windows.Forms.ComboBox m_comboMissing3;
		private System.Windows.Forms.ComboBox m_comboMissing4;
		private System.Windows.Forms.Label m_labelMissing0;
		private System.Windows.Forms.Label m_labelMissing1;
		private System.Windows.Forms.Label m_labelMissing2;
		private System.Windows.Forms.Label m_labelMissing3;
		private System.Windows.Forms.Label m_labelMissing4;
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
			this.m_picFingers = new System.Windows.Forms.PictureBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_comboMissing9 = new System.Windows.Forms.ComboBox();
			this.m_labelMissing9 = new System.Windows.Forms.Label();
			this.m_comboMissing8 = new System.Windows.Forms.ComboBox();
			this.m_labelMissing8 = new System.Windows.Forms.Label();
			this.m_comboMissing7 = new System.Windows.Forms.ComboBox();
			this.m_labelMissing7 = new System.Windows.Forms.Label();
			this.m_comboMissing6 = new System.Windows.Forms.ComboBox();
			this.m_labelMissing6 = new System.Windows.Forms.Label();
			this.m_comboMissing5 = new System.Windows.Forms.ComboBox();
			this.m_labelMissing5 = new System.Windows.Forms.Label();
			this.m_comboMissing0 = new System.Windows.Forms.ComboBox();
			this.m_comboMissing1 = new System.Windows.Forms.ComboBox();
			this.m_comboMissing2 = new System.Windows.Forms.ComboBox();
			this.m_comboMissing3 = new System.Windows.Forms.ComboBox();
			this.m_comboMissing4 = new System.Windows.Forms.ComboBox();
			this.m_labelMissing0 = new System.Windows.Forms.Label();
			this.m_labelMissing1 = new System.Windows.Forms.Label();
			this.m_labelMissing2 = new System.Windows.Forms.Label();
			this.m_labelMissing3 = new System.Windows.Forms.Label();
			this.m_labelMissing4 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.m_picFingers)).BeginInit();
			this.SuspendLayout();
			// 
			// m_picFingers
			// 
			this.m_picFingers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.m_picFingers.Location = new System.Drawing.Point(12, 12);
			this.m_picFingers.Name = "picFingers";
			this.m_picFingers.Size = new System.Drawing.Size(547, 283);
			this.m_picFingers.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.m_picFingers.TabIndex = 0;
			this.m_picFingers.TabStop = false;
			// 
			// m_btnOK
			// 
			this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(404, 534);
			this.m_btnOK.Name = "btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 1;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.UseVisualStyleBackColor = true;
			this.m_btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(485, 534);
			this.m_btnCancel.Name = "btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 2;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			// 
			// m_comboMissing9
			// 
			this.m_comboMissing9.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing9.Enabled = false;
			this.m_comboMissing9.FormattingEnabled = true;
			this.m_comboMissing9.Location = new System.Drawing.Point(15, 331);
			this.m_comboMissing9.Name = "comboMissing9";
			this.m_comboMissing9.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing9.TabIndex = 4;
			// 
			// m_labelMissing9
			// 
			this.m_labelMissing9.AutoSize = true;
			this.m_labelMissing9.Enabled = false;
			this.m_labelMissing9.Location = new System.Drawing.Point(12, 315);
			this.m_labelMissing9.Name = "labelMissing9";
			this.m_labelMissing9.Size = new System.Drawing.Size(100, 13);
			this.m_labelMissing9.TabIndex = 3;
			this.m_labelMissing9.Text = "10. Left Little Finger";
			// 
			// m_comboMissing8
			// 
			this.m_comboMissing8.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing8.Enabled = false;
			this.m_comboMissing8.FormattingEnabled = true;
			this.m_comboMissing8.Location = new System.Drawing.Point(25, 371);
			this.m_comboMissing8.Name = "comboMissing8";
			this.m_comboMissing8.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing8.TabIndex = 4;
			// 
			// m_labelMissing8
			// 
			this.m_labelMissing8.AutoSize = true;
			this.m_labelMissing8.Enabled = false;
			this.m_labelMissing8.Location = new System.Drawing.Point(22, 355);
			this.m_labelMissing8.Name = "labelMissing8";
			this.m_labelMissing8.Size = new System.Drawing.Size(94, 13);
			this.m_labelMissing8.TabIndex = 3;
			this.m_labelMissing8.Text = "9. Left Ring Finger";
			// 
			// m_comboMissing7
			// 
			this.m_comboMissing7.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing7.Enabled = false;
			this.m_comboMissing7.FormattingEnabled = true;
			this.m_comboMissing7.Location = new System.Drawing.Point(35, 411);
			this.m_comboMissing7.Name = "comboMissing7";
			this.m_comboMissing7.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing7.TabIndex = 4;
			// 
			// m_labelMissing7
			// 
			this.m_labelMissing7.AutoSize = true;
			this.m_labelMissing7.Enabled = false;
			this.m_labelMissing7.Location = new System.Drawing.Point(32, 395);
			this.m_labelMissing7.Name = "labelMissing7";
			this.m_labelMissing7.Size = new System.Drawing.Size(103, 13);
			this.m_labelMissing7.TabIndex = 3;
			this.m_labelMissing7.Text = "8. Left Middle Finger";
			// 
			// m_comboMissing6
			// 
			this.m_comboMissing6.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing6.Enabled = false;
			this.m_comboMissing6.FormattingEnabled = true;
			this.m_comboMissing6.Location = new System.Drawing.Point(45, 451);
			this.m_comboMissing6.Name = "comboMissing6";
			this.m_comboMissing6.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing6.TabIndex = 4;
			// 
			// m_labelMissing6
			// 
			this.m_labelMissing6.AutoSize = true;
			this.m_labelMissing6.Enabled = false;
			this.m_labelMissing6.Location = new System.Drawing.Point(42, 435);
			this.m_labelMissing6.Name = "labelMissing6";
			this.m_labelMissing6.Size = new System.Drawing.Size(98, 13);
			this.m_labelMissing6.TabIndex = 3;
			this.m_labelMissing6.Text = "7. Left Index Finger";
			// 
			// m_comboMissing5
			// 
			this.m_comboMissing5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing5.Enabled = false;
			this.m_comboMissing5.FormattingEnabled = true;
			this.m_comboMissing5.Location = new System.Drawing.Point(55, 491);
			this.m_comboMissing5.Name = "comboMissing5";
			this.m_comboMissing5.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing5.TabIndex = 4;
			// 
			// m_labelMissing5
			// 
			this.m_labelMissing5.AutoSize = true;
			this.m_labelMissing5.Enabled = false;
			this.m_labelMissing5.Location = new System.Drawing.Point(52, 475);
			this.m_labelMissing5.Name = "labelMissing5";
			this.m_labelMissing5.Size = new System.Drawing.Size(73, 13);
			this.m_labelMissing5.TabIndex = 3;
			this.m_labelMissing5.Text = "6. Left Thumb";
			// 
			// m_comboMissing0
			// 
			this.m_comboMissing0.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing0.Enabled = false;
			this.m_comboMissing0.FormattingEnabled = true;
			this.m_comboMissing0.Location = new System.Drawing.Point(319, 331);
			this.m_comboMissing0.Name = "comboMissing0";
			this.m_comboMissing0.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing0.TabIndex = 4;
			// 
			// m_comboMissing1
			// 
			this.m_comboMissing1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing1.Enabled = false;
			this.m_comboMissing1.FormattingEnabled = true;
			this.m_comboMissing1.Location = new System.Drawing.Point(329, 371);
			this.m_comboMissing1.Name = "comboMissing1";
			this.m_comboMissing1.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing1.TabIndex = 4;
			// 
			// m_comboMissing2
			// 
			this.m_comboMissing2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing2.Enabled = false;
			this.m_comboMissing2.FormattingEnabled = true;
			this.m_comboMissing2.Location = new System.Drawing.Point(339, 411);
			this.m_comboMissing2.Name = "comboMissing2";
			this.m_comboMissing2.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing2.TabIndex = 4;
			// 
			// m_comboMissing3
			// 
			this.m_comboMissing3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing3.Enabled = false;
			this.m_comboMissing3.FormattingEnabled = true;
			this.m_comboMissing3.Location = new System.Drawing.Point(349, 451);
			this.m_comboMissing3.Name = "comboMissing3";
			this.m_comboMissing3.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing3.TabIndex = 4;
			// 
			// m_comboMissing4
			// 
			this.m_comboMissing4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboMissing4.Enabled = false;
			this.m_comboMissing4.FormattingEnabled = true;
			this.m_comboMissing4.Location = new System.Drawing.Point(359, 491);
			this.m_comboMissing4.Name = "comboMissing4";
			this.m_comboMissing4.Size = new System.Drawing.Size(200, 21);
			this.m_comboMissing4.TabIndex = 4;
			// 
			// m_labelMissing0
			// 
			this.m_labelMissing0.AutoSize = true;
			this.m_labelMissing0.Enabled = false;
			this.m_labelMissing0.Location = new System.Drawing.Point(316, 315);
			this.m_labelMissing0.Name = "labelMissing0";
			this.m_labelMissing0.Size = new System.Drawing.Size(80, 13);
			this.m_labelMissing0.TabIndex = 3;
			this.m_labelMissing0.Text = "1. Right Thumb";
			// 
			// m_labelMissing1
			// 
			this.m_labelMissing1.AutoSize = true;
			this.m_labelMissing1.Enabled = false;
			this.m_labelMissing1.Location = new System.Drawing.Point(326, 355);
			this.m_labelMissing1.Name = "labelMissing1";
			this.m_labelMissing1.Size = new System.Drawing.Size(105, 13);
			this.m_labelMissing1.TabIndex = 3;
			this.m_labelMissing1.Text = "2. Right Index Finger";
			// 
			// m_labelMissing2
			// 
			this.m_labelMissing2.AutoSize = true;
			this.m_labelMissing2.Enabled = false;
			this.m_labelMissing2.Location = new System.Drawing.Point(336, 395);
			this.m_labelMissing2.Name = "labelMissing2";
			this.m_labelMissing2.Size = new System.Drawing.Size(110, 13);
			this.m_labelMissing2.TabIndex = 3;
			this.m_labelMissing2.Text = "3. Right Middle Finger";
			// 
			// m_labelMissing3
			// 
			this.m_labelMissing3.AutoSize = true;
			this.m_labelMissing3.Enabled = false;
			this.m_labelMissing3.Location = new System.Drawing.Point(346, 435);
			this.m_labelMissing3.Name = "labelMissing3";
			this.m_labelMissing3.Size = new System.Drawing.Size(101, 13);
			this.m_labelMissing3.TabIndex = 3;
			this.m_labelMissing3.Text = "4. Right Ring Finger";
			// 
			// m_labelMissing4
			// 
			this.m_labelMissing4.AutoSize = true;
			this.m_labelMissing4.Enabled = false;
			this.m_labelMissing4.Location = new System.Drawing.Point(356, 475);
			this.m_labelMissing4.Name = "labelMissing4";
			this.m_labelMissing4.Size = new System.Drawing.Size(101, 13);
			this.m_labelMissing4.TabIndex = 3;
			this.m_labelMissing4.Text = "5. Right Little Finger";
			// 
			// MissingFingersForm
			// 
			this.AcceptButton = this.m_btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(572, 569);
			this.Controls.Add(this.m_labelMissing4);
			this.Controls.Add(this.m_labelMissing5);
			this.Controls.Add(this.m_labelMissing3);
			this.Controls.Add(this.m_labelMissing6);
			this.Controls.Add(this.m_labelMissing2);
			this.Controls.Add(this.m_labelMissing7);
			this.Controls.Add(this.m_labelMissing1);
			this.Controls.Add(this.m_labelMissing8);
			this.Controls.Add(this.m_labelMissing0);
			this.Controls.Add(this.m_labelMissing9);
			this.Controls.Add(this.m_comboMissing4);
			this.Controls.Add(this.m_comboMissing5);
			this.Controls.Add(this.m_comboMissing3);
			this.Controls.Add(this.m_comboMissing6);
			this.Controls.Add(this.m_comboMissing2);
			this.Controls.Add(this.m_comboMissing7);
			this.Controls.Add(this.m_comboMissing1);
			this.Controls.Add(this.m_comboMissing8);
			this.Controls.Add(this.m_comboMissing0);
			this.Controls.Add(this.m_comboMissing9);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_picFingers);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MissingFingersForm";
			this.Text = "Select Missing Fingers";
			this.Load += new System.EventHandler(this.MissingFingersForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.m_picFingers)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// The settings are read on Load and written only by OK.
		/// </summary>
		public MissingFingersForm(LivescanSettings settings)
		{
			m_settings = settings;
			InitializeComponent();
		}

		/// <summary>
		/// Combo numbers run 0 to 9 from right thumb to left little, one below the 1 to 10 shown in
		/// the label text. Any other finger value returns null.
		/// </summary>
		private ComboBox GetComboForFinger(EPIBUILDER.EPIFinger finger)
		{
			ComboBox combo = null;
			switch (finger)
			{
				case EPIBUILDER.EPIFinger.eRightThumb:
					combo = m_comboMissing0;
					break;
				case EPIBUILDER.EPIFinger.eRightIndex:
					combo = m_comboMissing1;
					break;
				case EPIBUILDER.EPIFinger.eRightMiddle:
					combo = m_comboMissing2;
					break;
				case EPIBUILDER.EPIFinger.eRightRing:
					combo = m_comboMissing3;
					break;
				case EPIBUILDER.EPIFinger.eRightLittle:
					combo = m_comboMissing4;
					break;
				case EPIBUILDER.EPIFinger.eLeftThumb:
					combo = m_comboMissing5;
					break;
				case EPIBUILDER.EPIFinger.eLeftIndex:
					combo = m_comboMissing6;
					break;
				case EPIBUILDER.EPIFinger.eLeftMiddle:
					combo = m_comboMissing7;
					break;
				case EPIBUILDER.EPIFinger.eLeftRing:
					combo = m_comboMissing8;
					break;
				case EPIBUILDER.EPIFinger.eLeftLittle:
					combo = m_comboMissing9;
					break;
				default:
					combo = null;
					break;
			}
			return combo;
		}

		private Label GetLabelForFinger(EPIBUILDER.EPIFinger finger)
		{
			Label label = null;

			switch (finger)
			{
				case EPIBUILDER.EPIFinger.eRightThumb:
					label = m_labelMissing0;
					break;
				case EPIBUILDER.EPIFinger.eRightIndex:
					label = m_labelMissing1;
					break;
				case EPIBUILDER.EPIFinger.eRightMiddle:
					label = m_labelMissing2;
					break;
				case EPIBUILDER.EPIFinger.eRightRing:
					label = m_labelMissing3;
					break;
				case EPIBUILDER.EPIFinger.eRightLittle:
					label = m_labelMissing4;
					break;
				case EPIBUILDER.EPIFinger.eLeftThumb:
					label = m_labelMissing5;
					break;
				case EPIBUILDER.EPIFinger.eLeftIndex:
					label = m_labelMissing6;
					break;
				case EPIBUILDER.EPIFinger.eLeftMiddle:
					label = m_labelMissing7;
					break;
				case EPIBUILDER.EPIFinger.eLeftRing:
					label = m_labelMissing8;
					break;
				case EPIBUILDER.EPIFinger.eLeftLittle:
					label = m_labelMissing9;
					break;
				default:
					label = null;
					break;
			}
			return label;
		}

		#region Input Handlers

		private void MissingFingersForm_Load(object sender, System.EventArgs e)
		{
			// Set the background image
			m_picFingers.Image = LivescanRes.MissingFingers;

            // Enable the controls that correspond to the enabled finger image types
            foreach (EPIBUILDER.EPIFingerImageType eft in m_settings.ImageTypeList)
            {
                // An image type with no finger list enables nothing. A finger that appears in
                // several image types is simply enabled again.
                EPIBUILDER.EPIFinger[] fingers = ImageTypes.Info(eft).Fingers;
                if (fingers != null)
                    foreach (EPIBUILDER.EPIFinger finger in fingers)
                    {
                        // Fingers outside the ten handled below return null and are skipped.
                        Control ctrl = GetComboForFinger(finger);
                        if (ctrl != null)
                            ctrl.Enabled = true;
                        ctrl = GetLabelForFinger(finger);
                        if (ctrl != null)
                            ctrl.Enabled = true;
                    }
            }

			// Copy settings
			if (m_settings.MissingFingers == null)
				m_settings.MissingFingers = new Dictionary<EPIBUILDER.EPIFinger, int>();

			// Items must be filled before SelectedIndex is set, or any index other than -1 is out
			// of range. MissingFingers is already non-null here, so neither the lookups below nor
			// the OK handler can hit a null dictionary.
			m_settings.FillStatusListbox(m_comboMissing0.Items, EPIBUILDER.EPIFingerImageType.eRightThumb);

			int value;
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eRightThumb, out value);
			// A finger with no stored entry leaves value at 0, so its first status is shown. A
			// negative value, such as the -1 a combo reports with nothing selected, also falls
			// back to 0. A stored index at or past the item count makes the SelectedIndex
			// assignment throw.
			m_comboMissing0.SelectedIndex = (value >= 0) ? value : 0;

			m_settings.FillStatusListbox(m_comboMissing1.Items, EPIBUILDER.EPIFingerImageType.eRightIndex);
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eRightIndex, out value);
			m_comboMissing1.SelectedIndex = (value >= 0) ? value : 0;

			m_settings.FillStatusListbox(m_comboMissing2.Items, EPIBUILDER.EPIFingerImageType.eRightMiddle);
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eRightMiddle, out value);
			m_comboMissing2.SelectedIndex = (value >= 0) ? value : 0;

			m_settings.FillStatusListbox(m_comboMissing3.Items, EPIBUILDER.EPIFingerImageType.eRightRing);
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eRightRing, out value);
			m_comboMissing3.SelectedIndex = (value >= 0) ? value : 0;

			m_settings.FillStatusListbox(m_comboMissing4.Items, EPIBUILDER.EPIFingerImageType.eRightLittle);
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eRightLittle, out value);
			m_comboMissing4.SelectedIndex = (value >= 0) ? value : 0;

			m_settings.FillStatusListbox(m_comboMissing5.Items, EPIBUILDER.EPIFingerImageType.eLeftThumb);
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eLeftThumb, out value);
			m_comboMissing5.SelectedIndex = (value >= 0) ? value : 0;

			m_settings.FillStatusListbox(m_comboMissing6.Items, EPIBUILDER.EPIFingerImageType.eLeftIndex);
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eLeftIndex, out value);
			m_comboMissing6.SelectedIndex = (value >= 0) ? value : 0;

			m_settings.FillStatusListbox(m_comboMissing7.Items, EPIBUILDER.EPIFingerImageType.eLeftMiddle);
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eLeftMiddle, out value);
			m_comboMissing7.SelectedIndex = (value >= 0) ? value : 0;

			m_settings.FillStatusListbox(m_comboMissing8.Items, EPIBUILDER.EPIFingerImageType.eLeftRing);
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eLeftRing, out value);
			m_comboMissing8.SelectedIndex = (value >= 0) ? value : 0;

			m_settings.FillStatusListbox(m_comboMissing9.Items, EPIBUILDER.EPIFingerImageType.eLeftLittle);
			m_settings.MissingFingers.TryGetValue(EPIBUILDER.EPIFinger.eLeftLittle, out value);
			m_comboMissing9.SelectedIndex = (value >= 0) ? value : 0;
		}

		/// <summary>
		/// Runs before the dialog closes with OK. Cancel writes nothing, so earlier choices stay as
		/// they were.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// All ten fingers are written, including those whose combos stayed disabled, so each
			// gets an entry even if it is not covered by any print type. The saved number is a
			// position in the status list, so it only keeps its meaning while FillStatusListbox
			// fills items in the same order.
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eRightThumb] = m_comboMissing0.SelectedIndex;
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eRightIndex] = m_comboMissing1.SelectedIndex;
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eRightMiddle] = m_comboMissing2.SelectedIndex;
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eRightRing] = m_comboMissing3.SelectedIndex;
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eRightLittle] = m_comboMissing4.SelectedIndex;
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eLeftThumb] = m_comboMissing5.SelectedIndex;
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eLeftIndex] = m_comboMissing6.SelectedIndex;
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eLeftMiddle] = m_comboMissing7.SelectedIndex;
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eLeftRing] = m_comboMissing8.SelectedIndex;
			m_settings.MissingFingers[EPIBUILDER.EPIFinger.eLeftLittle] = m_comboMissing9.SelectedIndex;
		}

    #endregion Input Handlers
  }
}
