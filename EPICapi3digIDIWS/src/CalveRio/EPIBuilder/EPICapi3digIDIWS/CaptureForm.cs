/*
 * Runs a modal, step-by-step fingerprint capture against a device that raises events on other
 * threads. Each handler posts its work to the form's thread through OnFormThread. The work then
 * checks m_state (Init, Capturing, Review, Done) so that late events are ignored. Shown hooks the
 * events and starts the device. Initialized starts the image set, and NextImageType and
 * StartAttempt start a capture for each image type. ImageCaptured builds a FingerprintImage,
 * checks its quality and moves to Review. Accept, Deny and Skip then end the image type or start
 * another attempt. Setting DialogResult closes the form, and FormClosing stops the device and
 * unhooks every handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EPIBUILDER;
using EPIUtils;
using CalveRio.EPIBuilder.EPICapi3digIDIWS.Properties;
using CalveRio.EPIBuilder.Livescan;

namespace CalveRio.EPIBuilder.EPICapi3digIDIWS
{
	/// <summary>
	/// Dialog capture: opens the device, then captures each image type of the set in turn, with
	/// live frames, quality feedback, and accept, retake (Deny) and skip. Closes with OK after the
	/// last image type, Cancel when the operator cancels, and Abort with Error set on a device
	/// error.
	/// </summary>
	internal class CaptureForm : System.Windows.Forms.Form
	{
		private enum State { Init, Capturing, Review, Done }

		private System.ComponentModel.Container m_components = null;
		private System.Windows.Forms.Label m_labelImageType;
		private System.Windows.Forms.PictureBox m_picHand;
		private System.Windows.Forms.Label m_labelPrompt;
		private System.Windows.Forms.PictureBox m_picImage;
		private System.Windows.Forms.Label m_labelState;
		private System.Windows.Forms.Label m_labelQuality;
		private System.Windows.Forms.Button m_btnCapture;
		private System.Windows.Forms.Button m_btnAccept;
		private System.Windows.Forms.Button m_btnDeny;
		private System.Windows.Forms.Button m_btnSkip;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Timer m_timerTimeout;

		private string m_deviceName;
		private LivescanSettings m_settings;
		private FingerprintImages m_images;
		private Device m_device;
		private IEPICaptureCallback m_callback;
		private EPIDebugLog m_log;

		private State m_state = State.Init;
		private EPIFingerImageType m_imageType;
		/// <summary>
		/// Attempts for the current image type, 1-based: NextImageType sets it to 0 and each
		/// StartAttempt adds one.
		/// </summary>
		private int m_cAttempts;
		/// <summary>
		/// Null until a capture for the current attempt has been converted; SetState keeps Accept
		/// disabled while it is null.
		/// </summary>
		private FingerprintImage m_image;
		private bool m_fImageGood;

		/// <summary>
		/// The error that closed the dialog with Abort.
		/// </summary>
		internal Exception Error { get; private set; }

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
			this.m_components = new System.ComponentModel.Container();
			this.m_labelImageType = new System.Windows.Forms.Label();
			this.m_picHand = new System.Windows.Forms.PictureBox();
			this.m_labelPrompt = new System.Windows.Forms.Label();
			this.m_picImage = new System.Windows.Forms.PictureBox();
			this.m_labelState = new System.Windows.Forms.Label();
			this.m_labelQuality = new System.Windows.Forms.Label();
			this.m_btnCapture = new System.Windows.Forms.Button();
			this.m_btnAccept = new System.Windows.Forms.Button();
			this.m_btnDeny = new System.Windows.Forms.Button();
			this.m_btnSkip = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_timerTimeout = new System.Windows.Forms.Timer(this.m_components);
			((System.ComponentModel.ISupportInitialize)(this.m_picHand)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_picImage)).BeginInit();
			this.SuspendLayout();
			// 
			// m_labelImageType
			// 
			this.m_labelImageType.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
			this.m_labelImageType.Location = new System.Drawing.Point(12, 12);
			this.m_labelImageType.Name = "labelImageType";
			this.m_labelImageType.Size = new System.Drawing.Size(300, 20);
			// 
			// m_picHand
			// 
			this.m_picHand.Location = new System.Drawing.Point(12, 40);
			this.m_picHand.Name = "picHand";
			this.m_picHand.Size = new System.Drawing.Size(100, 100);
			this.m_picHand.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.m_picHand.TabStop = false;
			// 
			// m_labelPrompt
			// 
			this.m_labelPrompt.Location = new System.Drawing.Point(12, 150);
			this.m_labelPrompt.Name = "labelPrompt";
			this.m_labelPrompt.Size = new System.Drawing.Size(100, 150);
			// 
			// m_picImage
			// 
			this.m_picImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_picImage.Location = new System.Drawing.Point(124, 40);
			this.m_picImage.Name = "picImage";
			this.m_picImage.Size = new System.Drawing.Size(300, 300);
			this.m_picImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.m_picImage.TabStop = false;
			// 
			// m_labelState
			// 
			this.m_labelState.Location = new System.Drawing.Point(12, 348);
			this.m_labelState.Name = "labelState";
			this.m_labelState.Size = new System.Drawing.Size(412, 20);
			// 
			// m_labelQuality
			// 
			this.m_labelQuality.Location = new System.Drawing.Point(12, 370);
			this.m_labelQuality.Name = "labelQuality";
			this.m_labelQuality.Size = new System.Drawing.Size(412, 46);
			// 
			// m_btnCapture
			// 
			this.m_btnCapture.Location = new System.Drawing.Point(12, 424);
			this.m_btnCapture.Name = "btnCapture";
			this.m_btnCapture.Size = new System.Drawing.Size(75, 23);
			this.m_btnCapture.TabIndex = 0;
			this.m_btnCapture.Click += new System.EventHandler(this.btnCapture_Click);
			// 
			// m_btnAccept
			// 
			this.m_btnAccept.Location = new System.Drawing.Point(93, 424);
			this.m_btnAccept.Name = "btnAccept";
			this.m_btnAccept.Size = new System.Drawing.Size(75, 23);
			this.m_btnAccept.TabIndex = 1;
			this.m_btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
			// 
			// m_btnDeny
			// 
			this.m_btnDeny.Location = new System.Drawing.Point(174, 424);
			this.m_btnDeny.Name = "btnDeny";
			this.m_btnDeny.Size = new System.Drawing.Size(75, 23);
			this.m_btnDeny.TabIndex = 2;
			this.m_btnDeny.Text = "Deny";
			this.m_btnDeny.Click += new System.EventHandler(this.btnDeny_Click);
			// 
			// m_btnSkip
			// 
			this.m_btnSkip.Location = new System.Drawing.Point(255, 424);
			this.m_btnSkip.Name = "btnSkip";
			this.m_btnSkip.Size = new System.Drawing.Size(75, 23);
			this.m_btnSkip.TabIndex = 3;
			this.m_btnSkip.Text = "Skip";
			this.m_btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(349, 424);
			this.m_btnCancel.Name = "btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 4;
			this.m_btnCancel.Text = "Cancel";
			// 
			// m_timerTimeout
			// 
			this.m_timerTimeout.Interval = 100;
			this.m_timerTimeout.Tick += new System.EventHandler(this.timerTimeout_Tick);
			// 
			// CaptureForm
			// 
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(436, 459);
			this.Controls.Add(this.m_labelImageType);
			this.Controls.Add(this.m_picHand);
			this.Controls.Add(this.m_labelPrompt);
			this.Controls.Add(this.m_picImage);
			this.Controls.Add(this.m_labelState);
			this.Controls.Add(this.m_labelQuality);
			this.Controls.Add(this.m_btnCapture);
			this.Controls.Add(this.m_btnAccept);
			this.Controls.Add(this.m_btnDeny);
			this.Controls.Add(this.m_btnSkip);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CaptureForm";
			this.Text = "Capture";
			this.Shown += new System.EventHandler(this.CaptureForm_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CaptureForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.m_picHand)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_picImage)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		internal CaptureForm(string deviceName, LivescanSettings settings, FingerprintImages images, Device device,
							 IEPICaptureCallback callback, EPIDebugLog log)
		{
			m_deviceName = deviceName;
			m_settings = settings;
			m_images = images;
			m_device = device;
			m_callback = callback;
			m_log = log;
			InitializeComponent();
			m_btnCapture.Text = LivescanRes.PromptButtonScan;
			m_btnAccept.Text = LivescanRes.PromptButtonAccept;
		}

		#region State

		private void SetState(State state, string stStatus)
		{
			m_state = state;
			m_labelState.Text = stStatus;
			// Button rules: Capture needs a running capture on a device that supports on-demand
			// capture. Accept needs an image under review. Deny is enabled only while
			// CheckMaxAttempts allows another attempt. Skip works while capturing or reviewing.
			m_btnCapture.Enabled = (state == State.Capturing) && m_device.CanCaptureOnDemand;
			m_btnAccept.Enabled = (state == State.Review) && (m_image != null);
			m_btnDeny.Enabled = (state == State.Review) && m_settings.CheckMaxAttempts(m_cAttempts);
			m_btnSkip.Enabled = (state == State.Capturing) || (state == State.Review);
		}

		private void LogEPIEvent(EPIEventType eventType, object oInfo)
		{
			CaptureEventUtils.LogEPIEvent(eventType, this, oInfo, m_callback, m_log);
		}

		/// <summary>
		/// Device events arrive on the library's threads; they run on the form's thread.
		/// </summary>
		private void OnFormThread(MethodInvoker method)
		{
			// BeginInvoke needs a window handle, so events that arrive before the handle exists or
			// after disposal are dropped.
			if (IsHandleCreated && !IsDisposed)
			{
				BeginInvoke(method);
			}
		}

		private void Abort(Exception ex)
		{
			m_log.Write(ex);
			LogEPIEvent(EPIEventType.epievError, ex.Message);
			// Error is set before DialogResult closes the form, so the caller can read it once
			// ShowDialog returns Abort.
			Error = ex;
			DialogResult = DialogResult.Abort;
		}

		#endregion

		#region Capture sequence

		private void CaptureForm_Shown(object sender, EventArgs e)
		{
			SetState(State.Init, LivescanRes.PromptStateInit);
			// Handlers are attached before InitDevice so that an event raised during that call is
			// not missed.
			m_device.Initialized += Device_Initialized;
			m_device.LiveImage += Device_LiveImage;
			m_device.ImageCaptured += Device_ImageCaptured;
			m_device.Error += Device_Error;
			try
			{
				m_device.InitDevice(m_deviceName, m_settings);
			}
			catch (Exception ex)
			{
				Abort(ex);
			}
		}

		private void Device_Initialized()
		{
			OnFormThread(delegate
			{
				// Only the first Initialized event while still in Init starts the image set.
				if (m_state != State.Init)
					return;
				if (!m_images.StartImageSet(m_device.Resolution))
				{
					DialogResult = DialogResult.Cancel;
					return;
				}
				NextImageType();
			});
		}

		private void NextImageType()
		{
			if (!m_images.GetNextImageType(out m_imageType))
			{
				SetState(State.Done, LivescanRes.PromptStateDoneCapture);
				// Reached when no image types remain; OK closes the dialog.
				DialogResult = DialogResult.OK;
				return;
			}

			ImageTypeInfo info = ImageTypes.Info(m_imageType);
			m_labelImageType.Text = info.Name;
			m_picHand.Image = info.Icon;
			// StartAttempt increments this, so the first attempt counts as 1.
			m_cAttempts = 0;
			LogEPIEvent(EPIEventType.epievStartFingerCapture, m_imageType);
			LogEPIEvent(EPIEventType.epievStartImageCapture, m_imageType);
			StartAttempt();
		}

		private void StartAttempt()
		{
			m_cAttempts++;
			m_image = null;
			m_labelQuality.Text = null;
			m_labelPrompt.Text = CaptureTypes.Info(ImageTypes.Info(m_imageType).CaptureType).PromptPlaceFingers;
			try
			{
				m_device.StartCapture(m_imageType, m_images.NumFingersForImage(m_imageType));
			}
			catch (Exception ex)
			{
				Abort(ex);
				return;
			}
			SetState(State.Capturing, LivescanRes.PromptStateCapturing);
			// The timer polls every 100 ms. It runs only when the settings set a timeout and the
			// device cannot time out on its own.
			m_timerTimeout.Enabled = m_settings.HasTimeout && !m_device.CanTimeout;
		}

		private void EndImageType()
		{
			LogEPIEvent(EPIEventType.epievEndImageCapture, m_imageType);
			LogEPIEvent(EPIEventType.epievEndFingerCapture, m_imageType);
			NextImageType();
		}

		/// <summary>
		/// Stops a running capture; the cancel it causes is not an error.
		/// </summary>
		private void StopCapture()
		{
			m_timerTimeout.Enabled = false;
			if (m_state == State.Capturing)
			{
				// Leaving Capturing before the device stops makes ImageCaptured and Device_Error
				// ignore whatever the stop causes.
				m_state = State.Review;
			}
			m_device.StopCapture();
		}

		private void timerTimeout_Tick(object sender, EventArgs e)
		{
			// With a 30-second timeout, the first tick at or after 30 seconds past the device's
			// start time stops the capture.
			if (DateTime.Now - m_device.CaptureStartTime >= m_settings.Timeout)
			{
				StopCapture();
				SetState(State.Review, LivescanRes.ErrTimeout);
			}
		}

		#endregion

		#region Device events

		private void Device_LiveImage(Image image)
		{
			OnFormThread(delegate
			{
				if (m_state == State.Capturing)
					ShowImage(image);
				else
					image.Dispose();
			});
		}

		private void ShowImage(Image image)
		{
			Image old = m_picImage.Image;
			m_picImage.Image = image;
			// The previous image is disposed only after it has been replaced, so the PictureBox
			// never shows a disposed image.
			if (old != null)
				old.Dispose();
		}

		private void Device_ImageCaptured(Image image, bool fImageOK, string stMessage)
		{
			// The device disposes its image when the next capture starts, so a copy is kept.
			Image copy = (image == null) ? null : new Bitmap(image);
			OnFormThread(delegate { ImageCaptured(copy, fImageOK); });
		}

		private void ImageCaptured(Image image, bool fImageOK)
		{
			// A capture that arrives after a timeout, skip or stop is dropped.
			if (m_state != State.Capturing)
				return;
			m_timerTimeout.Enabled = false;
			m_labelPrompt.Text = CaptureTypes.Info(ImageTypes.Info(m_imageType).CaptureType).PromptLiftFingers;
			if (image == null)
			{
				// Review with no image: Accept stays disabled, and Deny or Skip remain possible.
				SetState(State.Review, Resources.ErrCaptureGeneral);
				return;
			}
			ShowImage(image);

			// Built as the plug-in's live mode builds it.
			IGAImage gaImage = ImageUtils.ConvertImageToGAImage(image);
			EPIFingerImageInfo info = new EPIFingerImageInfoClass();
			m_image = new FingerprintImage(m_imageType, gaImage, info);
			info.ImageType = m_imageType;
			info.CaptureAttempts = m_cAttempts;
			info.CaptureStart = m_device.CaptureStartTime;
			info.CaptureEnd = 0;
			info.Resolution = m_device.Resolution;
			info.ImageStatus = fImageOK ? EPIImageStatus.epiisOK : EPIImageStatus.epiisPoorQuality;
			info.ExtraInfo = fImageOK ? EPIImageInfo.epiiiNone : EPIImageInfo.epiiiPoorQuality;

			m_fImageGood = true;
			if (m_settings.DoQualityChecking)
			{
				// Thresholds are indexed from 0 by attempt, so the second attempt uses threshold
				// 1.
				m_fImageGood = m_images.CheckImageQuality(m_image, m_cAttempts - 1);
				ShowQuality(image);
			}

			SetState(State.Review, LivescanRes.PromptStateCaptureReview);
			// Auto-accepts only a good image, with AutoAdvance on, once CheckMinAttempts allows
			// it; otherwise the operator decides in Review.
			if (m_fImageGood && m_settings.AutoAdvance && m_settings.CheckMinAttempts(m_cAttempts))
			{
				Accept();
			}
		}

		/// <summary>
		/// Shows the quality overlay on the image, the error texts and the finger qualities.
		/// </summary>
		private void ShowQuality(Image image)
		{
			using (Image overlay = m_images.CreateQualityImage(m_image))
			{
				if (overlay != null)
				{
					// The copy is made before ShowImage disposes the image currently shown, which
					// is this same image.
					Bitmap shown = new Bitmap(image);
					using (Graphics g = Graphics.FromImage(shown))
					{
						// The overlay is stretched to the image's full size.
						g.DrawImage(overlay, 0, 0, shown.Width, shown.Height);
					}
					ShowImage(shown);
				}
			}
			string stQuality = string.Join("\n", new string[] { m_images.ErrorText1, m_images.ErrorText2 });
			if (m_images.FingerQualities != null)
			{
				stQuality += string.Format("\n{0}: {1}", LivescanRes.CaptionFingerQualities, string.Join(", ", m_images.FingerQualities));
			}
			// Trim drops blank lines left by empty texts: an empty first text and "X" gives "\nX",
			// shown as "X".
			m_labelQuality.Text = stQuality.Trim();
		}

		private void Device_Error(string stError)
		{
			OnFormThread(delegate
			{
				// Errors matter only while the form waits on the device.
				if (m_state == State.Init || m_state == State.Capturing)
				{
					Abort(new Exception(stError));
				}
			});
		}

		#endregion

		#region Input Handlers

		private void btnCapture_Click(object sender, EventArgs e)
		{
			try
			{
				// The image comes back through Device_ImageCaptured, not from this call.
				m_device.CaptureImage();
			}
			catch (Exception ex)
			{
				Abort(ex);
			}
		}

		private void Accept()
		{
			// A rejected image is stored only if the operator agrees.
			if (m_settings.DoQualityChecking && !m_fImageGood)
			{
				// When the operator declines, the form stays in Review on the same image.
				if (!m_images.PromptAcceptImage(m_image))
					return;
			}
			else
			{
				m_images.AcceptImageNoPrompt(m_image);
			}
			EndImageType();
		}

		private void btnAccept_Click(object sender, EventArgs e)
		{
			Accept();
		}

		private void btnDeny_Click(object sender, EventArgs e)
		{
			// Repeats the button-enable check, because Deny is also reached after a reject prompt.
			if (m_settings.CheckMaxAttempts(m_cAttempts))
			{
				StartAttempt();
			}
		}

		private void btnSkip_Click(object sender, EventArgs e)
		{
			bool fWasCapturing = (m_state == State.Capturing);
			if (fWasCapturing)
			{
				// The capture stops before the prompt so that no capture arrives while the
				// operator chooses.
				StopCapture();
			}
			if (m_images.PromptSkipImage(m_imageType, m_cAttempts))
			{
				EndImageType();
			}
			else if (fWasCapturing)
			{
				// The attempt goes on.
				m_cAttempts--;
				StartAttempt();
			}
		}

		private void CaptureForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Runs however the form closes; after the handlers are removed, the device can post no
			// more work to this form.
			StopCapture();
			m_device.Initialized -= Device_Initialized;
			m_device.LiveImage -= Device_LiveImage;
			m_device.ImageCaptured -= Device_ImageCaptured;
			m_device.Error -= Device_Error;
		}

		#endregion
	}
}
