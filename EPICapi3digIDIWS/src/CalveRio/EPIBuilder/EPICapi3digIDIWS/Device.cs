/*
 * Wraps one live scan fingerprint device from the SDK. InitDevice finds the device whose display
 * name matches and opens it asynchronously; when the open completes, the handler marks the device
 * connected, reads its details and raises Initialized. StartCapture starts an asynchronous
 * acquisition. Preview frames go out through LiveImage, CaptureEnd stores the final image in
 * Image, and AsyncAcquireComplete reports the outcome through ImageCaptured or Error and clears
 * the capturing flag. StopCapture cancels and then waits for that flag to clear. The manager, the
 * open device and its index are static and shared by every instance; the connection and capture
 * flags belong to each instance.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using EPIUtils;
using Norrorel.LiveScan;
using CalveRio.EPIBuilder.EPICapi3digIDIWS.Properties;
using CalveRio.EPIBuilder.Livescan;

namespace CalveRio.EPIBuilder.EPICapi3digIDIWS
{
    //Utility functions to handle device operations
    internal class Device
    {
		// used as default values if GetPluginCaps unavailable
		internal int Resolution = 500;
		internal bool CanAutoCapture = true;
		internal bool CanCaptureOnDemand = true;

		/// <summary>
		/// Replaced on each InitDevice call.
		/// </summary>
		internal LivescanSettings Settings;
        /// <summary>
        /// Null until an open completes and FinishInitialization reads the device details. It is
        /// cleared on each reconnect and left null if reading the details throws.
        /// </summary>
        internal DeviceInfoWrapper DeviceInfo;
        /// <summary>
        /// Set to the local time each time StartCapture begins an acquisition.
        /// </summary>
        internal DateTime CaptureStartTime;
		/// <summary>
		/// Backing field for Image. The setter disposes the previous image, so only the latest
		/// capture is held.
		/// </summary>
		private Image m_image;
		/// <summary>
		/// Set only when an open completes without an error and without being canceled;
		/// DisconnectDevice clears it. It decides whether DisconnectDevice calls Close and whether
		/// CloseDevice stops a capture.
		/// </summary>
		private bool m_fDeviceConnected;
		/// <summary>
		/// True from a successful AcquireAsync until HandleAsyncAcquireComplete clears it;
		/// StopCapture waits on this flag.
		/// </summary>
		private bool m_fCapturing;
        /// <summary>
        /// Stops StopCapture from running again while it is waiting, since Application.DoEvents can
        /// run code that calls StopCapture a second time.
        /// </summary>
        private bool m_fStoppingCapture;
        private bool m_fRollCapture;
		internal bool CanTimeout;

        #region EVENTS

        public delegate void InitializedEventHandler();
        public delegate void LiveImageEventHandler(System.Drawing.Image image);
        public delegate void ImageCapturedEventHandler(System.Drawing.Image image, bool fImageOK, string stMessage);
        public delegate void ErrorHandler(string stError);

        /// <summary>
        /// Raised once an open finishes, or straight away when ConnectDevice finds the requested
        /// device already connected.
        /// </summary>
        public event InitializedEventHandler Initialized;
        /// <summary>
        /// Raised for each preview frame. HandleFrameAvailable sets DisposeImage false before
        /// passing the frame to the handler.
        /// </summary>
        public event LiveImageEventHandler LiveImage;
        /// <summary>
        /// Raised when an acquisition completes without error or cancellation. fImageOK is true
        /// only if CaptureEnd stored an image, and the message argument is always null.
        /// </summary>
        public event ImageCapturedEventHandler ImageCaptured;
        /// <summary>
        /// Receives messages for failed or canceled opens and acquisitions, and for any exception
        /// thrown inside an SDK event handler.
        /// </summary>
        public event ErrorHandler Error;

        #endregion

        #region SDK Objects and Methods

        /// <summary>
        /// These are static, so the manager, the open device and its index are shared across Device
        /// instances; an index of -1 means no device.
        /// </summary>
        private static LiveScanManager s_liveScanManager = null;
        private static LiveScanDevice s_device = null;
        private static int s_iDeviceConnected = -1;

        /// <summary>
        /// Created and initialized lazily on first use; if Initialize throws, the failure is logged
        /// and rethrown, and the field is cleared so the next use tries again.
        /// </summary>
        private LiveScanManager LiveScanManager
        {
            get
            {
                if (s_liveScanManager == null)
                {
                    try
                    {
                        s_liveScanManager = new LiveScanManager();
                        s_liveScanManager.Initialize();
                    }
                    catch (Exception ex)
                    {
                        LogWrite("i3 digID: Failed to initialize LiveScanManager");
                        LogWrite(ex);
                        s_liveScanManager = null;
                        throw;
                    }
                }

                return s_liveScanManager;
            }
        }

        /// <summary>
        /// Always throws, wrapping the SDK exception under a generic device-error message. Code
        /// after a call to it never runs, so a caller's later return of a default value is not
        /// reached.
        /// </summary>
        private void FixError(LiveScanException ex)
        {
            throw new Exception(Resources.ErrDeviceError, ex);
        }

        #endregion

        #region DEBUGLOG

        internal EPIDebugLog Log { get; set; }

        // Log the specified message text
        private void LogWrite(string stFormat, params object[] args)
        {
            if (Log == null)
                return;

            Log.Write(stFormat, args);
        }

        // Log the specified exception
        private void LogWrite(Exception ex)
        {
            if(Log == null) return;
            
            Log.Write(ex);
        }

        #endregion

        #region DEVICE COUNT/NAME/INDEX

        // Returns the number of live scan devices attached
        internal int DeviceCount
        {
            // The first access constructs and initializes the manager, and this rethrows any
            // failure from that.
            get { return LiveScanManager.Devices.Count; }
        }

        // Returns the specified live scan device's name
        internal string GetDeviceName(int i)
        {
            string stName = null;
            try
            {
                LiveScanDevice device = this.GetDevice(i);
                string stMake = device.Identification.Make;
                string stModel = device.Identification.Model;

                // Device 0 is formatted without a number; later devices also pass i + 1, so index
                // 1 passes 2.
                if (i == 0)
                {
                    stName = string.Format(Resources.DeviceName1, stMake, stModel);
                }
                else
                {
                    stName = string.Format(Resources.DeviceName2, stMake, stModel, i + 1);
                }
            }
            catch (LiveScanException ex)
            {
                FixError(ex);
            }

            return stName;
        }

        // Returns the device index for the specified live scan device
        private int GetDeviceIndex(string stDeviceName)
        {
            // Compares against the names GetDeviceName produces, ignoring case, so the name given
            // to InitDevice must be one of them. The count is read once before the loop. With no
            // match the result is -1, which is passed on to ConnectDevice.
            for (int i = 0, c = this.DeviceCount; i < c; ++i)
            {
                string stCurrentDeviceName = this.GetDeviceName(i);
                if (stCurrentDeviceName.Equals(stDeviceName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        private LiveScanDevice GetDevice(int i)
        {
            try
            {
                // An out-of-range index is rethrown as an exception carrying the device-not-found
                // message.
                return LiveScanManager.Devices[i];
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new Exception(Resources.ErrDeviceNotFound, ex);
            }
        }

        #endregion

        #region DEVICE INITIALIZATION

        // Initializes the specified live scan device
        internal void InitDevice(string stDeviceName, LivescanSettings settings)
        {
            LogWrite("i3 digID: InitDevice");
            try
            {
                Settings = settings;
                // Disposes any image left over from an earlier session.
                Image = null;

                int iDevice = GetDeviceIndex(stDeviceName);
                ConnectDevice(iDevice);
            }
            catch (LiveScanException ex)
            {
                FixError(ex);
            }
        }

        private void FinishInitialization()
        {
            // This is set outside the try, so if it fails the exception reaches HandleSDKEvent and
            // is reported through Error; Initialized is then not raised even though the device is
            // marked connected.
            DeviceOptions DevOptions = s_device.Options;
            DevOptions.RollOneWay = true;

            try
            {
                // stBuild stays null. The serial number fills the version slot, the API version
                // fills the firmware slot, and the camera and data store versions, joined by a
                // comma, fill the software slot.
                string stBuild = null;
                string stInfo = null;
                string stVersion = null;
                string stFirmwareVersion = null;
                string stSoftwareVersion = null;

                DeviceIdentification DevId = s_device.Identification;
                stInfo = string.Format("{0} {1}", DevId.Make, DevId.Model);
                stVersion = DevId.SerialNumber;

                DeviceFileInformation FileInfo = s_device.FileInformation();
                stFirmwareVersion = FileInfo.LiveScanApiVersion;

                var FwInfo = s_device.FirmwareInformation();
                stSoftwareVersion = string.Format("{0},{1}", FwInfo.CameraVersion,
                                                                FwInfo.DataStoreVersion);
                DeviceInfo = new DeviceInfoWrapper();
                DeviceInfo.SetDeviceInfo(stBuild, stInfo, stVersion, stFirmwareVersion, stSoftwareVersion,null);
            }
            catch
            {
                DeviceInfo = null;
                LogWrite("i3 digID: InitDeviceHelper: Unable to set DeviceInfoWrapper");
            }
        }

        #endregion

        #region DEVICE CLOSE/CONNECTION

        // Closes the current live scan device
        internal void CloseDevice()
        {
            LogWrite("i3 digID: CloseDevice");
            // This only stops a running capture. The device stays open with its handlers attached,
            // so a later InitDevice for the same device takes the already-connected path.
            if (m_fDeviceConnected)
            {
                try
                {
                    StopCapture();
                }
                catch (Exception ex)
                {
                    LogWrite("i3 digID: CloseDevice: ERROR");
                    LogWrite(ex);
                }
            }
        }

        //Connects to the specified live scan device
        private void ConnectDevice(int iDevice)
        {
            // Asking for the device that is already connected skips the open and raises
            // Initialized right away. If the open is still pending for the same index, the flag is
            // false and the device is reopened.
            if (m_fDeviceConnected && iDevice == s_iDeviceConnected)
            {
                LogWrite("i3 digID: ConnectDevice: Already connected");
                if (Initialized != null)
                {
                    Initialized();
                }
                return;
            }

            LogWrite("i3 digID: ConnectDevice: Please wait...");

            // Stops and closes any previous device and detaches its handlers, so its events no
            // longer reach this object.
            DisconnectDevice();
            
            DeviceInfo = null;
            s_device = GetDevice(iDevice);

            // The handlers are attached before OpenAsync so the completion event cannot arrive
            // unhandled.
            s_device.AsyncOpenComplete += new EventHandler<AsyncOpenCompleteEventArgs>(s_device_AsyncOpenComplete);
            s_device.FrameAvailable += new EventHandler<FrameAvailableEventArgs>(s_device_FrameAvailable);
            s_device.CaptureEnd += new EventHandler<CaptureEndEventArgs>(s_device_CaptureEnd);
            s_device.AsyncAcquireComplete += new EventHandler<AsyncAcquireCompleteEventArgs>(s_device_AsyncAcquireComplete);

            // Returns at once, and m_fDeviceConnected stays false until AsyncOpenComplete arrives.
            // The index is recorded now so the already-connected check can match it later.
            s_device.OpenAsync(true, false);
            s_iDeviceConnected = iDevice;
        }

        // Disconnects from the current live scan device
        private void DisconnectDevice()
        {
            //always stop the device before disconnecting; a device whose open is pending or
            //failed is not open, but its handlers are detached all the same
            if (s_device != null)
            {
                LogWrite("i3 digID: DisconnectDevice");
                try
                {
                    StopCapture();

                    if (m_fDeviceConnected)
                    {
                        s_device.Close();
                    }

                    // Removing a newly created delegate still detaches the handler added in
                    // ConnectDevice, because delegate equality compares the target and the method.
                    s_device.AsyncOpenComplete -= new EventHandler<AsyncOpenCompleteEventArgs>(s_device_AsyncOpenComplete);
                    s_device.FrameAvailable -= new EventHandler<FrameAvailableEventArgs>(s_device_FrameAvailable);
                    s_device.CaptureEnd -= new EventHandler<CaptureEndEventArgs>(s_device_CaptureEnd);
                    s_device.AsyncAcquireComplete -= new EventHandler<AsyncAcquireCompleteEventArgs>(s_device_AsyncAcquireComplete);
                }
                catch (Exception ex)
                {
                    LogWrite("i3 digID: DisconnectDevice: ERROR");
                    LogWrite(ex);
                }
                finally
                {
                    // Cleared in finally, so the state resets even when stopping or closing
                    // throws.
                    s_device = null;
                    s_iDeviceConnected = -1;
                    m_fDeviceConnected = false;
                }
            }
        }

        #endregion

        #region START/STOP DEVICE CAPTURE

        // Starts capturing images from the current live scan device
        internal void StartCapture(EPIBUILDER.EPIFingerImageType imageType, int cFingers)
        {
            LogWrite("i3 digID: StartCapture: imageType={0} cFingers={1}", imageType, cFingers);
            try
            {
                // A running acquisition is stopped first; this blocks until its completion event
                // clears the flag.
                if (m_fCapturing)
                {
                    StopCapture();
                }
                // Disposes the previous capture so ImageCaptured cannot report an old image.
                Image = null;
                m_fRollCapture = false;
                CaptureStartTime = DateTime.Now;

                // Throws CaptureTypeException for image types that are not FingerRoll, FingerFlat or FourSlap.
                PrintType ptCaptureType = GetSDKCaptureType(imageType);

                // Returns before the capture is done; results come back through CaptureEnd and
                // AsyncAcquireComplete. The flag is set only after this returns, so if
                // AcquireAsync throws, the flag stays false and StopCapture does nothing.
                s_device.AcquireAsync(ptCaptureType, false);
                m_fCapturing = true;
                LogWrite("i3 digID: StartCapture: OK");
            }
            catch (LiveScanException ex)
            {
                LogWrite("i3 digID: StartCapture: ERROR");
                LogWrite(ex);
                FixError(ex);
            }
        }

        // Stops capturing images from the current live scan device
        internal void StopCapture()
        {
            // Does nothing when no acquisition is running or a stop is already under way.
            if (m_fCapturing && !m_fStoppingCapture)
            {
                m_fStoppingCapture = true;
                LogWrite("i3 digID: StopCapture: Stopping");

                try
                {
                    // CancelOperation only asks for the stop. The loop checks every 20 ms and
                    // pumps Windows messages, and it keeps going until the acquisition-complete
                    // handler clears m_fCapturing.
                    s_device.CancelOperation();

                    while (m_fCapturing)
                    {
                        Thread.Sleep(20);
                        Application.DoEvents();
                    }
                    LogWrite("i3 digID: StopCapture: OK");
                }
                catch (LiveScanException ex)
                {
                    FixError(ex);
                }
                finally
                {
                    // Reset even after an error, so later calls can stop again.
                    m_fStoppingCapture = false;
                }
            }
        }

        internal void CaptureImage()
        {
            try
            {
                // No image is returned here; the acquisition's results still arrive through the
                // SDK events.
                s_device.PerformTrigger();
            }
            catch (LiveScanException ex)
            {
                FixError(ex);
            }
        }
        #endregion

        #region IMAGE TYPE
        
        private static PrintType GetSDKCaptureType(EPIBUILDER.EPIFingerImageType efit)
        {
            PrintType ptResult;
            // Maps the plugin image type through ImageTypes: a roll becomes FbiRoll, a single flat
            // finger becomes Fbi1Slap and a four-finger slap becomes Fbi4Slap. Any other capture
            // type throws CaptureTypeException, which StartCapture does not catch.
            CaptureType ct = ImageTypes.Info(efit).CaptureType;
            switch (ct)
            {
                case CaptureType.FingerRoll:
                    ptResult = PrintType.FbiRoll;
                    break;

                case CaptureType.FingerFlat:
                    ptResult = PrintType.Fbi1Slap;
                    break;

                case CaptureType.FourSlap:
                    ptResult = PrintType.Fbi4Slap;
                    break;

                default:
                    throw new CaptureTypeException();
            }
            return ptResult;
        }

        #endregion
        
        internal System.Drawing.Image Image 
        { 
            get { return m_image; } 

            private set
            {
                // Assigning a new image or null disposes the old one, so a holder of the old
                // reference has to copy it before the next capture or InitDevice.
                if (m_image != null)
                {
                    m_image.Dispose();
                }

                m_image = value;
            }
        }

        #region Dealing with LiveScan events
        
        private delegate void SDKEventProc<ARGS>(ARGS args);

        private void HandleSDKEvent<ARGS>(object sender,
                                          string stEventName, 
                                          SDKEventProc<ARGS> eventProc, 
                                          ARGS args) {
            try
            {
                // Every SDK event passes through here, so no exception goes back to the SDK. An
                // event from any object other than the current device, such as a previous one, is
                // reported as an error and not processed. Failures are logged and passed to Error,
                // and exceptions thrown by Error's own handlers are ignored.
                if (sender != s_device)
                {
                    throw new Exception("Unexpected LiveScanDevice object");
                }

                eventProc(args);
            }
            catch(Exception ex)
            {
                LogWrite("i3 digID: Event {0}: ERROR", stEventName);
                LogWrite(ex);

                if (Error != null)
                {
                    try
                    {
                        Error(ex.Message);
                    }
                    catch
                    {
                        // ignore exceptions processing EPI exceptions
                    }
                }
            }
        }

        private void s_device_AsyncOpenComplete(object sender, AsyncOpenCompleteEventArgs e)
        {
            HandleSDKEvent(sender,
                           "AsyncOpenComplete",
                           HandleAsyncOpenComplete,
                           e);
        }

        private void HandleAsyncOpenComplete(AsyncOpenCompleteEventArgs e)
        {
            LogWrite("i3 digID: Event AsyncOpenComplete");

            // A failed or canceled open leaves m_fDeviceConnected false, so Initialized is not
            // raised and the next ConnectDevice reopens the device.
            if (e.Exception != null)
            {
                if (Error != null)
                {
                    Error(e.Exception.Message);
                }
            }
            else if (e.Canceled)
            {
                if (Error != null)
                {
                    Error(Resources.ErrCanceled);
                }
            }
            else
            {
                m_fDeviceConnected = true;
                FinishInitialization();

                if (Initialized != null)
                {
                    Initialized();
                }
            }
        }

        private void s_device_FrameAvailable(object sender, FrameAvailableEventArgs e)
        {
            HandleSDKEvent(sender,
                           "FrameAvailable",
                           HandleFrameAvailable,
                           e);
        }

        private void HandleFrameAvailable(FrameAvailableEventArgs e)
        {
            if (LiveImage != null)
            {
                // DisposeImage is set false only when a listener exists; with no listener the
                // setting is left as the SDK gave it.
                e.DisposeImage = false;
                LiveImage(e.Image);
            }
        }

        private void s_device_CaptureEnd(object sender, CaptureEndEventArgs e)
        {
            HandleSDKEvent(sender,
                           "CaptureEnd",
                           HandleCaptureEnd,
                           e);
        }

        private void HandleCaptureEnd(CaptureEndEventArgs e)
        {
            LogWrite("i3 digID: Event CaptureEnd");

            // The image is kept after the event and becomes the new Image, which disposes any
            // earlier one.
            e.DisposeImage = false;
            Image = e.Image;
        }

        private void s_device_AsyncAcquireComplete(object sender, AsyncAcquireCompleteEventArgs e)
        {
            HandleSDKEvent(sender,
                           "AsyncAcquireComplete",
                           HandleAsyncAcquireComplete,
                           e);
        }

        private void HandleAsyncAcquireComplete(AsyncAcquireCompleteEventArgs e)
        {
            LogWrite("i3 digID: Event AsyncAcquireComplete");
            try
            {
                // In every outcome the finally clears m_fCapturing, including when a handler
                // throws, and that ends StopCapture's wait loop.
                if (e.Exception != null)
                {
                    if (Error != null)
                    {
                        Error(e.Exception.Message);
                    }
                }
                else if (e.Canceled)
                {
                    if (Error != null)
                    {
                        Error(Resources.ErrCanceled);
                    }
                }
                else if (ImageCaptured != null)
                {
                    // Passes the Image this object holds, which is disposed on the next capture,
                    // so a handler that needs it later must copy it.
                    ImageCaptured(Image, Image != null, null);
                }
            }
            finally
            {
                m_fCapturing = false;
            }
        }

        #endregion
    }
}
