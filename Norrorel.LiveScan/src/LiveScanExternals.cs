/*
 * Declares the native live-scan library's entry points privately and exposes one thin internal
 * wrapper for each, so every call passes its ResultCode through Check, which asks ToException for
 * the matching exception and throws it, or simply returns on Success. Getters read the native out
 * value only after Check has returned. Setters whose argument the library may reject pass a
 * Resources text that becomes the ArgumentException message. Error messages otherwise come from
 * GetLastErrorText, which ToException calls with clear set. The asynchronous calls and the event
 * registrations hand delegates and a data pointer to native code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Norrorel.LiveScan.Properties;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// The native live-scan library's calls. Each wrapper turns the native ResultCode into the
    /// exception that its callers catch.
    /// </summary>
    internal static class LiveScanExternals
    {
        /// <summary>
        /// Given without an extension, so the runtime resolves the platform's library file name;
        /// every import below uses this one name.
        /// </summary>
        private const string Library = "LScan";

        /// <summary>
        /// No CharSet is set on these imports, so the C# default of ANSI applies to the
        /// StringBuilder buffers, and bool parameters marshal as four-byte Win32 BOOL values.
        /// </summary>
        [DllImport(Library)] private static extern ResultCode LScan_Initialize();
        /// <summary>
        /// The marshaler keeps a delegate reachable only for the duration of the call, so if native
        /// code holds a callback past it, the caller must keep its own reference to the delegate.
        /// </summary>
        [DllImport(Library)] private static extern ResultCode LScan_InitializeAsync(InitializeEndCallback callback, IntPtr data);
        [DllImport(Library)] private static extern ResultCode LScan_Uninitialize();
        [DllImport(Library)] private static extern ResultCode LScan_EnumerateDevices(EnumerateDevicesCallback callback, IntPtr data);
        [DllImport(Library)] private static extern ResultCode LScan_AddDeviceAdded(DeviceAddedEventCallback callback, IntPtr data);
        [DllImport(Library)] private static extern ResultCode LScan_RemoveDeviceAdded(DeviceAddedEventCallback callback);
        [DllImport(Library)] private static extern ResultCode LScan_AddHidConnectedChange(HidTriggerConnectedChangeEventCallback callback, IntPtr data);
        [DllImport(Library)] private static extern ResultCode LScan_RemoveHidConnectedChange(HidTriggerConnectedChangeEventCallback callback);
        [DllImport(Library)] private static extern ResultCode LScan_AddHidTrigger(int productId, int vendorId, int pressedData, int releasedData, int dataSize, out IntPtr handle);
        [DllImport(Library)] private static extern ResultCode LScan_AddCustomHidTrigger(int productId, int vendorId, HidTriggerDataCallback callback, IntPtr data, out IntPtr handle);
        [DllImport(Library)] private static extern ResultCode LScan_RemoveHidTrigger(IntPtr handle);
        [DllImport(Library)] private static extern ResultCode LScan_HidTriggerConnected(out bool connected);
        [DllImport(Library)] private static extern ResultCode LScan_GetLastErrorText(StringBuilder buffer, int size, bool clear);

        /// <summary>
        /// Per-device settings, each a get and set pair on the device handle; getters report
        /// through out parameters that the wrappers below return.
        /// </summary>
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetAutoTriggerEnabled(IntPtr handle, out bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetAutoTriggerEnabled(IntPtr handle, bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetAutoTriggerStillTime(IntPtr handle, out int milliseconds);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetAutoTriggerStillTime(IntPtr handle, int milliseconds);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetBandwidthControlMode(IntPtr handle, out BandwidthControlMode value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetBandwidthControlMode(IntPtr handle, BandwidthControlMode value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetBlankFrameRecalibration(IntPtr handle, out bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetBlankFrameRecalibration(IntPtr handle, bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetButtonsEnabled(IntPtr handle, out bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetButtonsEnabled(IntPtr handle, bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetCalculateDataPresent(IntPtr handle, out bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetCalculateDataPresent(IntPtr handle, bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetHidTriggerEnabled(IntPtr handle, out bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetHidTriggerEnabled(IntPtr handle, bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetKeepLightOn(IntPtr handle, out bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetKeepLightOn(IntPtr handle, bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetPlatenClearThreshold(IntPtr handle, out double value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetPlatenClearThreshold(IntPtr handle, double value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetRollOneWay(IntPtr handle, out bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetRollOneWay(IntPtr handle, bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetSlapSpeed(IntPtr handle, out SlapSpeed value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetSlapSpeed(IntPtr handle, SlapSpeed value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetSplicerEnabled(IntPtr handle, out bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetSplicerEnabled(IntPtr handle, bool value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceSetUsageData(IntPtr handle, Usage usage, int value);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceClearUsageData(IntPtr handle, UsageCategory category);

        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetFileInformation(IntPtr handle, StringBuilder apiVersion, int size);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceGetFirmwareInformation(IntPtr handle, StringBuilder cameraVersion, StringBuilder dataStoreVersion, int size);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceOpenAsync(IntPtr handle, bool openFull, bool calibrate, OpenEndCallback callback, IntPtr data);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceClose(IntPtr handle);
        /// <summary>
        /// One data pointer is given along with three callbacks: the end of the acquisition, each
        /// frame, and the end of capture.
        /// </summary>
        [DllImport(Library)] private static extern ResultCode LScan_DeviceAcquireAsync(IntPtr handle, PrintType printType, bool flag, AcquireEndCallback end,
            FrameAvailableEventCallback frame, CaptureEndEventCallback captureEnd, IntPtr data);
        [DllImport(Library)] private static extern ResultCode LScan_DeviceCancelOperation(IntPtr handle);
        [DllImport(Library)] private static extern ResultCode LScan_DevicePerformTrigger(IntPtr handle);

        /// <summary>
        /// The exception for a native result code; null for success. invalidParameterText is the
        /// Resources text of the call's parameter.
        /// </summary>
        internal static Exception ToException(ResultCode result, string invalidParameterText)
        {
            // Every code not listed falls to default, including any value outside the enum's named
            // members, and yields a LibraryErrorException with a fixed text; the native error text
            // is then neither read nor cleared.
            switch (result)
            {
                case ResultCode.Success: return null;
                // These cases use the native error text as the message, reading it with clear set
                // to true.
                case ResultCode.NotInitialized: return new NotInitializedException(GetLastErrorText(true));
                case ResultCode.InvalidHandle: return new InvalidDeviceException(GetLastErrorText(true));
                case ResultCode.DeviceNotOpen: return new DeviceNotOpenException(GetLastErrorText(true));
                case ResultCode.InvalidParameter:
                // Both codes share one branch and a supplied text wins, so a refused
                // DeviceSetPlatenClearThreshold gives ArgumentException with
                // StrInvalidPlatenClearThreshold, while a plain Check falls back to the native
                // text; with a supplied text the native text stays unread.
                case ResultCode.InvalidData: return new ArgumentException(invalidParameterText ?? GetLastErrorText(true));
                // The parameter name is null, so the exception carries only the resource message
                // and names no argument.
                case ResultCode.NullParameter: return new ArgumentNullException(null, Resources.StrParameterCantBeNull);
                // The LED and memory cases use fixed resource texts and leave the native error
                // text unread.
                case ResultCode.InvalidLedState: return new ArgumentException(Resources.StrInvalidLedState);
                case ResultCode.InvalidLedType: return new ArgumentException(Resources.StrInvalidLed);
                case ResultCode.InvalidOperation: return new InvalidOperationException(GetLastErrorText(true));
                case ResultCode.OutOfMemory: return new OutOfMemoryException(Resources.StrInsufficientMemory);
                case ResultCode.LibraryNotFound: return new LibraryNotFoundException(GetLastErrorText(true));
                case ResultCode.Sse2NotSupported: return new Sse2NotSupportedException(GetLastErrorText(true));
                case ResultCode.CalibrationError: return new DeviceNeedsCalibrationException(GetLastErrorText(true));
                // Four codes share DeviceErrorException, so callers can tell them apart only
                // through the native message.
                case ResultCode.DeviceError:
                case ResultCode.DeviceNeedsReset:
                case ResultCode.DeviceNotConnected:
                case ResultCode.NeedWarmup: return new DeviceErrorException(GetLastErrorText(true));
                default: return new LibraryErrorException(Resources.StrLibraryError);
            }
        }

        /// <summary>
        /// Turns a result code into a thrown exception; invalidParameterText defaults to null,
        /// which makes InvalidParameter and InvalidData fall back to the native text, and Success
        /// returns without reading anything.
        /// </summary>
        private static void Check(ResultCode result, string invalidParameterText = null)
        {
            Exception exception = ToException(result, invalidParameterText);
            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Reads into a 256-character buffer and passes its Capacity as the size; the native result
        /// code is not passed to Check, so reading the text cannot raise one of the mapped
        /// exceptions, and an untouched buffer gives an empty string.
        /// </summary>
        internal static string GetLastErrorText(bool clear)
        {
            StringBuilder text = new StringBuilder(256);
            LScan_GetLastErrorText(text, text.Capacity, clear);
            return text.ToString();
        }

        /// <summary>
        /// The parameterless overload calls LScan_Initialize; the overload with a callback calls
        /// LScan_InitializeAsync, and only the code that call returns is checked here.
        /// </summary>
        internal static void Initialize() { Check(LScan_Initialize()); }
        internal static void Initialize(InitializeEndCallback callback, IntPtr data) { Check(LScan_InitializeAsync(callback, data)); }
        internal static void Uninitialize() { Check(LScan_Uninitialize()); }
        /// <summary>
        /// Registration calls pass the delegate and data to native code; Check only confirms that
        /// the native call itself returned Success.
        /// </summary>
        internal static void EnumerateLiveScanDevices(EnumerateDevicesCallback callback, IntPtr data) { Check(LScan_EnumerateDevices(callback, data)); }
        internal static void AddEventHandlerDeviceAdded(DeviceAddedEventCallback callback, IntPtr data) { Check(LScan_AddDeviceAdded(callback, data)); }
        internal static void RemoveEventHandlerDeviceAdded(DeviceAddedEventCallback callback) { Check(LScan_RemoveDeviceAdded(callback)); }
        internal static void AddEventHandlerHidTriggerConnectedChange(HidTriggerConnectedChangeEventCallback callback, IntPtr data) { Check(LScan_AddHidConnectedChange(callback, data)); }
        internal static void RemoveEventHandlerHidTriggerConnectedChange(HidTriggerConnectedChangeEventCallback callback) { Check(LScan_RemoveHidConnectedChange(callback)); }

        /// <summary>
        /// Adds a trigger described by its pressed and released data values and data size; the
        /// returned handle is what RemoveHidTrigger takes, and it is returned only when Check did
        /// not throw.
        /// </summary>
        internal static IntPtr AddHidTrigger(int productId, int vendorId, int pressedData, int releasedData, int dataSize)
        {
            IntPtr handle;
            Check(LScan_AddHidTrigger(productId, vendorId, pressedData, releasedData, dataSize, out handle));
            return handle;
        }

        /// <summary>
        /// The custom overload gives native code a report callback instead of data values; if the
        /// library keeps that callback after this call returns, the caller must hold the delegate
        /// for as long as the trigger stays added.
        /// </summary>
        internal static IntPtr AddHidTrigger(int productId, int vendorId, HidTriggerDataCallback callback, IntPtr data)
        {
            IntPtr handle;
            Check(LScan_AddCustomHidTrigger(productId, vendorId, callback, data, out handle));
            return handle;
        }

        internal static void RemoveHidTrigger(IntPtr handle) { Check(LScan_RemoveHidTrigger(handle)); }

        /// <summary>
        /// The out value is used only after Check returns without throwing.
        /// </summary>
        internal static bool HidTriggerConnected()
        {
            bool connected;
            Check(LScan_HidTriggerConnected(out connected));
            return connected;
        }

        /// <summary>
        /// Each getter declares the out local, runs the native call through Check and returns the
        /// value only if no exception was thrown; setters without a Resources text report a refused
        /// value with the native error text.
        /// </summary>
        internal static bool DeviceGetAutoTriggerEnabled(IntPtr handle) { bool value; Check(LScan_DeviceGetAutoTriggerEnabled(handle, out value)); return value; }
        internal static void DeviceSetAutoTriggerEnabled(IntPtr handle, bool value) { Check(LScan_DeviceSetAutoTriggerEnabled(handle, value)); }
        /// <summary>
        /// Converts whole milliseconds to a TimeSpan: a native 1500 returns 00:00:01.5000000.
        /// </summary>
        internal static TimeSpan DeviceGetAutoTriggerStillTime(IntPtr handle) { int value; Check(LScan_DeviceGetAutoTriggerStillTime(handle, out value)); return TimeSpan.FromMilliseconds(value); }
        /// <summary>
        /// The cast truncates toward zero, so TimeSpan.FromTicks(25005000), which is 2500.5 ms, is
        /// sent as 2500; a refused value throws ArgumentException with
        /// StrInvalidAutoTriggerStillTime.
        /// </summary>
        internal static void DeviceSetAutoTriggerStillTime(IntPtr handle, TimeSpan value) { Check(LScan_DeviceSetAutoTriggerStillTime(handle, (int)value.TotalMilliseconds), Resources.StrInvalidAutoTriggerStillTime); }
        internal static BandwidthControlMode DeviceGetBandwidthControlMode(IntPtr handle) { BandwidthControlMode value; Check(LScan_DeviceGetBandwidthControlMode(handle, out value)); return value; }
        internal static void DeviceSetBandwidthControlMode(IntPtr handle, BandwidthControlMode value) { Check(LScan_DeviceSetBandwidthControlMode(handle, value)); }
        internal static bool DeviceGetBlankFrameRecalibration(IntPtr handle) { bool value; Check(LScan_DeviceGetBlankFrameRecalibration(handle, out value)); return value; }
        internal static void DeviceSetBlankFrameRecalibration(IntPtr handle, bool value) { Check(LScan_DeviceSetBlankFrameRecalibration(handle, value)); }
        internal static bool DeviceGetButtonsEnabled(IntPtr handle) { bool value; Check(LScan_DeviceGetButtonsEnabled(handle, out value)); return value; }
        internal static void DeviceSetButtonsEnabled(IntPtr handle, bool value) { Check(LScan_DeviceSetButtonsEnabled(handle, value)); }
        internal static bool DeviceGetCalculateDataPresent(IntPtr handle) { bool value; Check(LScan_DeviceGetCalculateDataPresent(handle, out value)); return value; }
        internal static void DeviceSetCalculateDataPresent(IntPtr handle, bool value) { Check(LScan_DeviceSetCalculateDataPresent(handle, value)); }
        internal static bool DeviceGetHidTriggerEnabled(IntPtr handle) { bool value; Check(LScan_DeviceGetHidTriggerEnabled(handle, out value)); return value; }
        internal static void DeviceSetHidTriggerEnabled(IntPtr handle, bool value) { Check(LScan_DeviceSetHidTriggerEnabled(handle, value)); }
        internal static bool DeviceGetKeepLightOn(IntPtr handle) { bool value; Check(LScan_DeviceGetKeepLightOn(handle, out value)); return value; }
        internal static void DeviceSetKeepLightOn(IntPtr handle, bool value) { Check(LScan_DeviceSetKeepLightOn(handle, value)); }
        internal static double DeviceGetPlatenClearThreshold(IntPtr handle) { double value; Check(LScan_DeviceGetPlatenClearThreshold(handle, out value)); return value; }
        /// <summary>
        /// A threshold the library refuses becomes an ArgumentException with
        /// StrInvalidPlatenClearThreshold as its message.
        /// </summary>
        internal static void DeviceSetPlatenClearThreshold(IntPtr handle, double value) { Check(LScan_DeviceSetPlatenClearThreshold(handle, value), Resources.StrInvalidPlatenClearThreshold); }
        internal static bool DeviceGetRollOneWay(IntPtr handle) { bool value; Check(LScan_DeviceGetRollOneWay(handle, out value)); return value; }
        internal static void DeviceSetRollOneWay(IntPtr handle, bool value) { Check(LScan_DeviceSetRollOneWay(handle, value)); }
        internal static SlapSpeed DeviceGetSlapSpeed(IntPtr handle) { SlapSpeed value; Check(LScan_DeviceGetSlapSpeed(handle, out value)); return value; }
        internal static void DeviceSetSlapSpeed(IntPtr handle, SlapSpeed value) { Check(LScan_DeviceSetSlapSpeed(handle, value)); }
        internal static bool DeviceGetSplicerEnabled(IntPtr handle) { bool value; Check(LScan_DeviceGetSplicerEnabled(handle, out value)); return value; }
        internal static void DeviceSetSplicerEnabled(IntPtr handle, bool value) { Check(LScan_DeviceSetSplicerEnabled(handle, value)); }
        /// <summary>
        /// Same for usage values, with StrInvalidUsageValue; the category clear below has no such
        /// text.
        /// </summary>
        internal static void DeviceSetUsageData(IntPtr handle, Usage usage, int value) { Check(LScan_DeviceSetUsageData(handle, usage, value), Resources.StrInvalidUsageValue); }
        internal static void DeviceClearUsageData(IntPtr handle, UsageCategory category) { Check(LScan_DeviceClearUsageData(handle, category)); }

        /// <summary>
        /// Uses a 64-character buffer whose Capacity is passed as the size, then returns the text
        /// as it stands once Check succeeds.
        /// </summary>
        internal static DeviceFileInformation DeviceGetFileInformation(IntPtr handle)
        {
            StringBuilder apiVersion = new StringBuilder(64);
            Check(LScan_DeviceGetFileInformation(handle, apiVersion, apiVersion.Capacity));
            return new DeviceFileInformation(apiVersion.ToString());
        }

        internal static DeviceFirmwareInformation DeviceGetFirmwareInformation(IntPtr handle)
        {
            // Both buffers must keep the same capacity, because only camera.Capacity is passed and
            // the native call gets that one size for both.
            StringBuilder camera = new StringBuilder(64), dataStore = new StringBuilder(64);
            Check(LScan_DeviceGetFirmwareInformation(handle, camera, dataStore, camera.Capacity));
            return new DeviceFirmwareInformation(camera.ToString(), dataStore.ToString());
        }

        /// <summary>
        /// Check covers only the code this call returns; anything OpenEndCallback later receives
        /// does not pass through Check here.
        /// </summary>
        internal static void DeviceOpenAsync(IntPtr handle, bool openFull, bool calibrate, OpenEndCallback callback, IntPtr data) { Check(LScan_DeviceOpenAsync(handle, openFull, calibrate, callback, data)); }
        internal static void DeviceClose(IntPtr handle) { Check(LScan_DeviceClose(handle)); }

        internal static void DeviceAcquireAsync(IntPtr handle, PrintType printType, bool flag, AcquireEndCallback end,
            FrameAvailableEventCallback frame, CaptureEndEventCallback captureEnd, IntPtr data)
        {
            // An InvalidParameter or InvalidData result is reported with StrInvalidPrintType,
            // whichever argument the library refused.
            Check(LScan_DeviceAcquireAsync(handle, printType, flag, end, frame, captureEnd, data), Resources.StrInvalidPrintType);
        }

        /// <summary>
        /// Cancel and trigger take only the device handle and report failure through Check like the
        /// other calls.
        /// </summary>
        internal static void DeviceCancelOperation(IntPtr handle) { Check(LScan_DeviceCancelOperation(handle)); }
        internal static void DevicePerformTrigger(IntPtr handle) { Check(LScan_DevicePerformTrigger(handle)); }
    }
}
