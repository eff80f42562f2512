/*
 * Implements a COM fingerprint-capture driver that a host program loads, registers and drives
 * through IEPICaptureDriver. The constructor wires four Device events into handlers, and those
 * handlers clear the InitializationRunning and CaptureRunning flags that WaitForInitialization and
 * WaitForCapture poll. The host calls InitDevice with a window handle to enter live mode and then
 * calls Capture repeatedly. Capture stores each image in Images, and the host reads the results
 * back through GetImage. CaptureUI instead runs a modal CaptureForm in dialog mode, during which
 * the handlers here ignore device events.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using EPIBUILDER;
using EPIUtils;
using EPIWinAPI;
using CalveRio.EPIBuilder.EPICapi3digIDIWS.Properties;
using CalveRio.EPIBuilder.Livescan;
using Microsoft.Win32;

namespace CalveRio.EPIBuilder.EPICapi3digIDIWS
{
	[ProgId("EPIBUILDER.EPICAPUI_I3LiveScan")]
	[Guid("B5B4AE2D-7296-4c1d-ADE1-2F22151EF851")]
	[ClassInterface(ClassInterfaceType.None)]
	public class Plugin : IEPICaptureDriver, IEPICaptureDriverLoaded
	{
		public const string ShortName = "EPICAPUI_I3LiveScan";

		/// <summary>
		/// Standard COM HRESULT for "not implemented", returned to COM callers through the
		/// exceptions built by NotImplementedError.
		/// </summary>
		private const int E_NOTIMPL = unchecked((int)0x80004001);

		// i3 object instances.
		private EPIDebugLog Log;
		private IEPILicense License;
		private LivescanSettings Settings;

		private string DeviceName;
		private Device Device;
		private IEPICaptureCallback CaptureCallback;
		private FingerprintImages Images;

		private enum CaptureMode
		{
			none,
			live,
			dialog
		};
		/// <summary>
		/// Selects how the device event handlers behave. Only live mode forwards images into the
		/// fields below, and dialog mode also suppresses Device_Error. It is set by InitDevice or
		/// CaptureUI and reset to none on close or when the dialog ends.
		/// </summary>
		private CaptureMode CurrentMode;

		// GetImage/SaveImage
		private EPIFingerImageType CurrentImageType;
		/// <summary>
		/// Counts successful Capture calls since InitDevice. GetImage uses it to remap indexes in
		/// live mode.
		/// </summary>
		private int CaptureCount;				// Used only in live video mode

		// Status variables
		private bool InitializationRunning;
		/// <summary>
		/// Polled by WaitForCapture. It is set by StartNextCapture and cleared by
		/// Device_ImageCaptured or Device_Error.
		/// </summary>
		private bool CaptureRunning;
		/// <summary>
		/// Window that live images are painted into. It stays zero outside live mode, so
		/// DisplayLiveImage draws nothing.
		/// </summary>
		private IntPtr CaptureHwnd = IntPtr.Zero;
		private Image CapturedImage;
		private bool CapturedImageOK;
		private string CapturedImageMessage;
		/// <summary>
		/// Error reported by Device_Error. InitDevice and Capture check it after their wait loops
		/// and rethrow it.
		/// </summary>
		private Exception CaptureError;

		/*
		 * Construction
		 */

		public Plugin()
		{
			Log = new EPIDebugLog("EPICaptureTraceLog");
			Log.Write("i3 digID: Creating...");

			try
			{
				// The user's language setting is preferred, and the machine-wide value is used
				// when the user value is missing or empty. Only "FR" in any letter case selects
				// fr-CA; every other value selects en-US.
				string stLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\CalveRio Systems\EPIBUILDER\6", "Language", null);
				if (stLang == null ||
					stLang == "")
				{
					stLang = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CalveRio Systems\EPIBUILDER\6", "Language", null);
				}
				if (stLang != null &&
					stLang.ToUpper() == "FR")
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-CA");
				}
				else
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
				}

				Device = new Device();
				Device.Log = Log;

				Settings = new LivescanSettings();
				Images = new FingerprintImages(Settings);

				// Handlers are attached once, for the object's lifetime, and then dispatch on
				// CurrentMode.
				Device.Initialized += Device_Initialized;
				Device.LiveImage += Device_LiveImage;
				Device.ImageCaptured += Device_ImageCaptured;
				Device.Error += Device_Error;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw;
			}
		}

		/// <summary>
		/// Creates the license object on first use only, then points it at a license file in the
		/// installed Location directory. Path.Combine throws ArgumentNullException if that registry
		/// value is absent.
		/// </summary>
		private void CheckLicense()
		{
			if (License == null)
			{
				License = new EPILicenseClass();
			}
			string stLicFile = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CalveRio Systems\EPIBUILDER\6\Installed", "Location", null);
			stLicFile = Path.Combine(stLicFile, "EPICapI3LiveScanFENVOZO.lic");
			License.SetLicenseFileSecondary(47, stLicFile, "LICENSE_KEY_PLACEHOLDER", "LICENSE_SECRET_PLACEHOLDER");
		}

		private string GetConfigKey(string stDeviceName)
		{
			// For example, device "Scanner1" gives "EPICAPUI_I3LiveScan;Scanner1". ConfigureUI and
			// InitDevice both use this key, so settings saved by one are loaded by the other.
			return ShortName + ";" + stDeviceName;
		}

		private static COMException NotImplementedError()
		{
			return new COMException("The method or operation is not implemented.", E_NOTIMPL);
		}

		private void WaitForInitialization()
		{
			Log.Write("i3 digID: WaitForInitialization");
			// Sleeps 20 ms per pass and pumps window messages. The loop only ends when
			// Device_Initialized or Device_Error clears the flag.
			while (InitializationRunning)
			{
				Thread.Sleep(20);
				Application.DoEvents();
			}
			Log.Write("i3 digID: WaitForInitialization: Done");
		}

		private void StartNextCapture()
		{
			Log.Write("i3 digID: StartNextCapture");
			CapturedImage = null;
			// An error left from before this capture (such as the cancel that ends a timed-out
			// capture) is not this capture's.
			CaptureError = null;
			// When Images has no further type to request, the capture still runs, using the
			// MISSING type.
			if (!Images.GetNextImageType(out CurrentImageType))
			{
				CurrentImageType = EPIFingerImageType.epifiMISSING;
			}

			LogEPIEvent(EPIEventType.epievStartFingerCapture, CurrentImageType);
			LogEPIEvent(EPIEventType.epievStartImageCapture, CurrentImageType);

			Device.StartCapture(CurrentImageType, Images.NumFingersForImage(CurrentImageType));
			CaptureRunning = true;
		}

		private void WaitForCapture()
		{
			Log.Write("i3 digID: WaitForCapture");
			while (CaptureRunning)
			{
				Thread.Sleep(20);
				Application.DoEvents();
				// Enforces the settings timeout here only when the device cannot time out on its
				// own. The device is stopped before the timeout exception propagates out through
				// Capture.
				if (Settings.HasTimeout && !Device.CanTimeout)
				{
					if (DateTime.Now - Device.CaptureStartTime >= Settings.Timeout)
					{
						Device.StopCapture();
						throw new Exception(LivescanRes.ErrTimeout);
					}
				}
			}
			Log.Write("i3 digID: WaitForCapture: Done");
		}

		private void DisplayLiveImage(Image image)
		{
			if (image != null && CaptureHwnd != IntPtr.Zero)
			{
				Graphics graphics = Graphics.FromHwnd(CaptureHwnd);
				DLLUser32.RECT rcClient = new DLLUser32.RECT();
				DLLUser32.GetClientRect(CaptureHwnd, ref rcClient);
				Size clientSize = rcClient.Size;
				// Fits the image inside the client area and centers it. For example, a 400x300
				// client with a 300x300 draw size is drawn at offset (50, 0).
				Size drawSize = ImageUtils.ShrinkAspectRatio(rcClient.Size, image.Size);
				graphics.DrawImage(image, (clientSize.Width - drawSize.Width) / 2, (clientSize.Height - drawSize.Height) / 2, drawSize.Width, drawSize.Height);
				graphics.Dispose();
			}
		}

		private void SaveCapturedImage()
		{
			Log.Write("i3 digID: SaveCapturedImage");
			if (CapturedImage == null)
			{
				// No image arrived, so an empty entry is recorded for this type to keep the
				// sequence position.
				Images.AddEmptyImage(CurrentImageType, 1);
			}
			else
			{
				IGAImage gaImage = ImageUtils.ConvertImageToGAImage(CapturedImage);
				EPIFingerImageInfo info = new EPIFingerImageInfoClass();
				FingerprintImage fpImage = new FingerprintImage(CurrentImageType, gaImage, info);
				info.ImageType = CurrentImageType;
				info.CaptureAttempts = 1;
				info.CaptureStart = Device.CaptureStartTime;
				info.CaptureEnd = 0;
				info.Resolution = Device.Resolution;
				// Status is None when conversion yields no image, PoorQuality when the device
				// marked the capture as not OK, and OK otherwise.
				if (gaImage == null)
				{
					info.ImageStatus = EPIImageStatus.epiisNone;
				}
				else if (!CapturedImageOK)
				{
					info.ImageStatus = EPIImageStatus.epiisPoorQuality;
					info.ExtraInfo = EPIImageInfo.epiiiPoorQuality;
				}
				else
				{
					info.ImageStatus = EPIImageStatus.epiisOK;
					info.ExtraInfo = EPIImageInfo.epiiiNone;
				}

				// The quality check runs only when it is enabled in the settings and this image
				// type supports sequence checking.
				if (Settings.DoQualityChecking)
				{
					if (ImageTypes.Info(CurrentImageType).CanSequenceCheck)
					{
						Images.CheckImageQuality(fpImage, 1);
					}
				}
				Images.AcceptImageNoPrompt(fpImage);
			}

			LogEPIEvent(EPIEventType.epievEndImageCapture, CurrentImageType);
			LogEPIEvent(EPIEventType.epievEndFingerCapture, CurrentImageType);
		}

		private void LogEPIEvent(EPIEventType eventType, object oInfo)
		{
			// Passes this object as the event source, so the host receives this class's GUID with
			// each event.
			CaptureEventUtils.LogEPIEvent(eventType, this, oInfo, CaptureCallback, Log);
		}

		/*
		 * Device Event Handlers
		 */

		void Device_Initialized()
		{
			InitializationRunning = false;
		}

		private void Device_Error(string stError)
		{
			// In dialog mode errors are left to CaptureForm. In the other modes both wait loops
			// are released, and the error is stored for the waiting caller to rethrow.
			if (CurrentMode != CaptureMode.dialog)
			{
				InitializationRunning = false;
				CaptureRunning = false;
				CaptureEventUtils.LogEPIEvent(EPIEventType.epievError, this, stError, CaptureCallback, Log);
				CaptureError = new Exception(stError);
			}
		}

		void Device_LiveImage(Image image)
		{
			// Live frames are painted only in live mode, into the window handed to InitDevice.
			if (CurrentMode == CaptureMode.live)
			{
				DisplayLiveImage(image);
			}
		}

		void Device_ImageCaptured(Image image, bool fImageOK, string stMessage)
		{
			// The captured result is stored only in live mode. Clearing CaptureRunning last ends
			// the WaitForCapture loop.
			if (CurrentMode == CaptureMode.live)
			{
				CapturedImage = image;
				CapturedImageOK = fImageOK;
				CapturedImageMessage = stMessage;
				CaptureRunning = false;
			}
		}

		/*
		 * IEPICaptureDriver implementation
		 */
		#region IEPICaptureDriver implementation

		public void CameraAdjustBrightness(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraAdjustContrast(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraAdjustHue(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraAdjustSaturation(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraFloodlights(int lDeviceInfo, bool fOn)
		{
			throw NotImplementedError();
		}

		public void CameraFocusIn(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraFocusOut(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraPanLeft(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraPanRight(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraTiltDown(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraTiltUp(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraUseFlash(int lDeviceInfo, bool fUseFlash)
		{
			throw NotImplementedError();
		}

		public void CameraZoomIn(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void CameraZoomOut(int lDeviceInfo, int nAmount)
		{
			throw NotImplementedError();
		}

		public void Capture(int lDeviceInfo)
		{
			try
			{
				Log.Write("i3 digID: Capture");

				// Live mode requires a prior InitDevice with a nonzero window handle.
				if (CurrentMode != CaptureMode.live)
					throw new InvalidOperationException();

				// Start capture, then wait until it has finished
				StartNextCapture();
				WaitForCapture();

				// If there was an error during capture, then throw it now
				if (CaptureError != null)
				{
					Exception ex = CaptureError;
					CaptureError = null;
					throw ex;
				}

				// Save the captured image
				SaveCapturedImage();
				// Incremented only after the image is saved, so failed captures don't shift
				// GetImage's index mapping.
				CaptureCount++;					// Used only in live video mode
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				// Every failure, including a timeout or a device error, reaches the host wrapped
				// in the general capture error message.
				ErrorUtils.ThrowWrapMessage(Resources.ErrCaptureGeneral, ex);
			}
		}

		public void CaptureUI(int lDeviceInfo, int hwndParent, string stCaption, bool fCropImage)
		{
			Log.Write("i3 digID: CaptureUI");
			// Each dialog session starts with an empty image set.
			Images.DeleteImages();

			CaptureForm capDlg = null;
			try
			{
				DialogResult result = DialogResult.Abort;

				// Switching to dialog mode before the form exists stops the live-mode handlers
				// from touching state the form uses.
				CurrentMode = CaptureMode.dialog;

				capDlg = new CaptureForm(DeviceName, Settings, Images, Device, CaptureCallback, Log);

				if (!string.IsNullOrEmpty(stCaption))
				{
					capDlg.Text = stCaption;
				}

				result = capDlg.ShowDialog();
				if (result != DialogResult.OK)
				{
					if (result == DialogResult.Cancel)
					{
						Log.Write("i3 digID: CaptureUI: Cancelled");
						// The host receives the plug-in's dialog-cancelled code rather than a
						// general failure, so it can treat cancel separately.
						throw new COMException("", (int)EpiCapError.epiCapErrorPluginDlgCancelled);
					}
					ErrorUtils.ThrowWrapMessage(Resources.ErrCaptureGeneral, capDlg.Error);
				}
			}
			catch (Exception ex)
			{
				Log.Write("i3 digID: CaptureUI: ERROR: {0}", ex.Message);
				throw;
			}
			finally
			{
				// Always restores none, so later device events are ignored until InitDevice enters
				// live mode again.
				CurrentMode = CaptureMode.none;

				if (capDlg != null)
					capDlg.Dispose();
			}
		}

		public void LiveVideo(int lDeviceInfo, bool fLiveVideo)
		{
			throw NotImplementedError();
		}

		public void Clear(int lDeviceInfo)
		{
			throw NotImplementedError();
		}

		public void Freeze(int lDeviceInfo)
		{
			throw NotImplementedError();
		}

		public void SetCameraAutoFocus(int lDeviceInfo, bool fAutoFocus)
		{
			throw NotImplementedError();
		}

		public void Unfreeze(int lDeviceInfo)
		{
			throw NotImplementedError();
		}

		public void CloseDevice(int lDeviceInfo)
		{
			try
			{
				Device.CloseDevice();							// Blocking until fully closed
			}
			finally
			{												// Clean up, even on exception
				// Mode and window are cleared even when CloseDevice throws, so no later live image
				// is painted into a stale handle.
				CurrentMode = CaptureMode.none;
				CaptureHwnd = IntPtr.Zero;
			}
		}

		public void ConfigureUI(string stDeviceName, int hwndParent, string stCaption, int lConfigOptions, EPICapUserLevel UserLevel)
		{
			Log.Write("i3 digID: ConfigureUI");
			CheckLicense();
			Settings.ShowDialog(GetConfigKey(stDeviceName), stCaption, null);
		}

		public int DeviceCount
		{
			get { return Device.DeviceCount; }
		}

		public string get_DeviceName(int index)
		{
			return Device.GetDeviceName(index);
		}

		public EPIDeviceInfo DeviceInfo
		{
			get
			{
				if (Device.DeviceInfo != null)
					return Device.DeviceInfo.DeviceInfo;
				return null;
			}
		}

		public object DriverExtraData
		{
			set
			{
				Log.Write("i3 digID: DriverExtraData");
				Settings.SetDriverExtraData(value);
				// New extra data starts a fresh image set at the device resolution, but only while
				// in live mode.
				if (CurrentMode == CaptureMode.live)
				{
					Images.StartImageSet(Device.Resolution);
				}
			}
		}


		public string DriverName
		{
			get { return Resources.PluginLongName; }
		}

		public string DriverNameShort
		{
			get { return ShortName; }
		}

		public void GetCropRect(int lDeviceInfo, out int plLeft, out int plTop, out int plRight, out int plBottom)
		{
			throw NotImplementedError();
		}

		public int GetDIB(int lDeviceInfo, int index)
		{
			throw NotImplementedError();
		}

		public object GetImage(int lDeviceInfo, int index)
		{
			Log.Write("i3 digID: GetImage {0}", index);

			if (CurrentMode == CaptureMode.live)
			{
				// Make the index refer to only the still images, regardless of live video buffers
				index = (index + 1) * CaptureCount - 1;
			}

			if (index < 0)
			{
				Log.Write("i3 digID: GetImage: Bad index");
				throw new IndexOutOfRangeException();
			}

			// Return any requested image
			if (index < 2 * Images.Count)
			{
				Log.Write("i3 digID: GetImage: Returning image/data");
				object ret = Images.GetImageOrData(index);
				if (ret == null)
					ret = new GAFieldClass();
				Log.Write("i3 digID: GetImage: OK");
				return ret;
			}

			// Return that there is no image
			Log.Write("i3 digID: GetImage: No more images");
			throw new COMException("", (int)EpiCapError.epiCapErrorEOF);
		}

		public int GetJPEG(int lDeviceInfo, int index)
		{
			throw NotImplementedError();
		}

		public void Hide(int lDeviceInfo)
		{
		}

		public int InitDevice(string stDeviceName, int hWnd, IEPICaptureCallback pCallback)
		{
			Log.Write("i3 digID: InitDevice");
			Log.WriteAssemblyVersion();

			CheckLicense();

			DeviceName = stDeviceName;
			Settings.LoadSettings(GetConfigKey(DeviceName));
			CaptureCallback = pCallback;
			Images.DeleteImages();

			CurrentMode = CaptureMode.none;
			CaptureHwnd = IntPtr.Zero;

			// A zero handle only loads settings and the callback, leaving the mode at none.
			if (hWnd != 0)
			{										// Zero means to query for device info only
				InitializationRunning = true;
				CaptureError = null;
				Device.InitDevice(DeviceName, Settings);
				// Blocks until the device reports initialization or an error. CaptureError was
				// cleared just before, so only an error from this initialization is seen.
				WaitForInitialization();

				// An error raised while initializing fails the call, and live mode is not entered.
				if (CaptureError != null)
				{
					throw CaptureError;
				}

				CaptureHwnd = new IntPtr(hWnd);
				CurrentMode = CaptureMode.live;
				CaptureCount = 0;
				CaptureRunning = false;
			}

			return (int)EpiCapError.epiCapErrorSuccess;
		}

		public void SetAspectRatio(int lDeviceInfo, int lWidth, int lHeight, EPICapAspectRatio AspectCropWin)
		{
			throw NotImplementedError();
		}

		public void SetCropRect(int lDeviceInfo, int lLeft, int lTop, int lRight, int lBottom, EPICapCropBox CropBoxOption)
		{
			throw NotImplementedError();
		}

		public void Show(int lDeviceInfo)
		{
		}

		#endregion

		/*
		 * IEPICaptureDriverLoaded implementation
		 */
		#region IEPICaptureDriverLoaded implementation

		public string get_About(EPICapAbout aboutWhat)
		{
			string result = null;
			// Any other request returns null.
			switch (aboutWhat)
			{
			case EPICapAbout.epiCapAboutDriverName:
				result = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
				break;
			case EPICapAbout.epiCapAboutDriverVersion:
				result = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				break;
			case EPICapAbout.epiCapAboutCompany:
				result = Resources.CompanyName;
				break;
			}
			return result;
		}

		public int get_CanReturnImageFormats(int lDeviceInfo)
		{
			throw NotImplementedError();
		}

		public bool get_IsDriverCapable(int lDeviceInfo, EPIDriverCapabilities devCap)
		{
			switch (devCap)
			{
			//
			// Capabilities not supported:
			//
				
			case EPIDriverCapabilities.epiDevCapMultipleFingers:
			case EPIDriverCapabilities.epiDevCapSegmentsFingerImage3_1_1:
			case EPIDriverCapabilities.epiDevCapSegmentsFingerImage3_1_2:
			case EPIDriverCapabilities.epiDevCapSegmentsFingerImage3_1_3:
			case EPIDriverCapabilities.epiDevCapSegmentsFingerImage4_4_2_or_4_4_3:
			case EPIDriverCapabilities.epiDevCapSegmentsFingerImage4_4_2_and_4_4_3:
				return false;
			//
			// Capabilities not supported:
			//
			default:
			case EPIDriverCapabilities.epiDevCapCropSignature:
			case EPIDriverCapabilities.epiDevCapCropFingerImageManual:
			case EPIDriverCapabilities.epiDevCapCropFingerImageAutomatic:
			case EPIDriverCapabilities.epiDevCapCropPhoto:
			case EPIDriverCapabilities.epiDevCapMugshot:
			case EPIDriverCapabilities.epiDevCapFrontAndSideMugshot:
			case EPIDriverCapabilities.epiDevCapLiveVideo:
			case EPIDriverCapabilities.epiDevCapFocusable:
			case EPIDriverCapabilities.epiDevCapAspectRatio:
			case EPIDriverCapabilities.epiDevCapFreezable:
			case EPIDriverCapabilities.epiDevCapUseFlash:
			case EPIDriverCapabilities.epiDevCapSegmentsFingerImage4_4_1:
			case EPIDriverCapabilities.epiDevCapFingerHandlerHand1:
			case EPIDriverCapabilities.epiDevCapFingerHandlerHand2:
				return false;
			//
			// Capabilities supported:
			//
			case EPIDriverCapabilities.epiDevCapUnknown:
			case EPIDriverCapabilities.epiDevCapFingerAndPalm:
			case EPIDriverCapabilities.epiDevCapIris:
			case EPIDriverCapabilities.epiDevCap10Printer_User_Interface:
			case EPIDriverCapabilities.epiDevCapFingerWithAutoCapture:
			case EPIDriverCapabilities.epiDevCapIrisAndWithoutFace1_0_2:
			case EPIDriverCapabilities.epiDevCapScrollingPreview:
				return true;
			}
		}

		#endregion

		private static string GetRegistryKey(Type t)
		{
			const string CaptureDevicesKey = @"SOFTWARE\CalveRio Systems\EPIBUILDER\6\CaptureDevices";
			// The doubled braces emit literal braces around the class GUID, giving for example
			// ...\CaptureDevices\{b5b4ae2d-7296-4c1d-ade1-2f22151ef851}.
			return string.Format(@"{0}\{{{1}}}", CaptureDevicesKey, t.GUID.ToString());
		}

		[ComRegisterFunction]
		public static void RegisterFunction(Type t)
		{
			string keyName = @"HKEY_LOCAL_MACHINE\" + GetRegistryKey(t);
			// Runs during COM registration and records the short name under the machine-wide
			// capture device key.
			Registry.SetValue(keyName, "Name", ShortName);
		}

		[ComUnregisterFunction]
		public static void UnregisterFunction(Type t)
		{
			try
			{
				// Errors are ignored, so unregistering also completes when the key is already
				// gone.
				Registry.LocalMachine.DeleteSubKeyTree(GetRegistryKey(t));
			}
			catch (Exception)
			{
			}
		}
	}
}
