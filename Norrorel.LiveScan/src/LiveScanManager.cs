using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Norrorel.LiveScan.Properties;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// The live-scan manager class is the highest level component of the managed interface
    /// for Norrorel.LiveScan.
    /// </summary>
    public sealed class LiveScanManager : IDisposable
    {
        /// <summary>
        /// Handler for event generated when LiveScanManager finishes initialization after a
        /// call to the to InitializeAsync method.
        /// </summary>
        public event EventHandler<AsyncInitializeCompleteEventArgs> AsyncInitializeComplete;
        /// <summary>
        /// Handler for event generated when the list of connected live-scan devices changes.
        /// New live-scan devices may be added or existing live-scan devices may be removed when
        /// a device is connected or disconnected by the user.
        /// </summary>
        public event EventHandler<EventArgs> DevicesChange;
        /// <summary>
        /// Handler for event generated when a live-scan HID trigger changes connection status.
        /// </summary>
        public event EventHandler<HidTriggerConnectedChangeEventArgs> HidTriggerConnectedChange;
        
        // List of all connected devices. This list is available from the Devices property of this class.
        private List<LiveScanDevice> liveScanDevices = new List<LiveScanDevice>();
        // List of all currently added HID triggers. This list is available from the HidTriggers property of this class.
        private List<HidTrigger> hidTriggers = new List<HidTrigger>();
        // True if live-scan library has been initialized.
        private bool initialized = false;
        // Thread synchronization lock object.
        private object initializedLock = new object();
        // Delegate for DeviceAdded unmanaged event.
        private DeviceAddedEventCallback callbackDeviceAdded;
        // Delegate for HIDTriggerConnectedChange unmanaged event.
        private HidTriggerConnectedChangeEventCallback callbackHidTriggerConnectedChange;
        // Delegate for AsyncEndEx unmanaged event used by InitializeAsync.
        private InitializeEndCallback initializeEndCallback;

        /// <summary>
        /// Constructs a new instance of LiveScanManager.
        /// </summary>
        public LiveScanManager()
        {
            // The delegates are kept in fields so they stay reachable for as long as the native
            // library holds pointers to them. A delegate created inline at the registration call
            // could be garbage collected while still registered.
            callbackDeviceAdded = DeviceAddedHandler;
            callbackHidTriggerConnectedChange = HidTriggerConnectedChangeHandler;
            initializeEndCallback = AsyncInitializeCompleteHandler;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~LiveScanManager()
        {
            // Passes false, which does nothing here. The devices and the native library are
            // released only through an explicit Dispose call.
            Dispose(false);
        }
        /// <summary>
        /// Releases resources used by this instance.
        /// This method is part of the IDisposable implementation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose of all devices.
                lock (liveScanDevices)
                {
                    // Devices are disposed whether or not the library was initialized. The list
                    // is cleared, so a later Initialize lists the devices anew.
                    foreach (LiveScanDevice liveScanDevice in liveScanDevices)
                    {
                        liveScanDevice.Dispose();
                    }
                    liveScanDevices.Clear();
                }

                // If already initialized, uninitialize.
                lock (initializedLock)
                {
                    if (initialized)
                    {
                        // Failures while removing handlers are swallowed so that Uninitialize is
                        // still attempted.
                        try
                        {
                            // Remove event handlers.
                            LiveScanExternals.RemoveEventHandlerDeviceAdded(callbackDeviceAdded);
                            LiveScanExternals.RemoveEventHandlerHidTriggerConnectedChange(
                                callbackHidTriggerConnectedChange);
                        }
                        catch (OutOfMemoryException) { }
                        catch (LibraryErrorException) { }

                        // If Uninitialize fails, the handlers are registered again and the
                        // exception is rethrown. The initialized flag stays true, matching a
                        // library that is still running with its callbacks in place.
                        try
                        {
                            // Uninitialize live-scan library.
                            LiveScanExternals.Uninitialize();
                        }
                        catch (InvalidOperationException)
                        {
                            // Normally this would throw this exception on an attempt to uninitialize
                            // a live-scan library instance that is already uninitialized. This will prevent
                            // re-initialization.
                            // Temporarily restore the callback handler and throw.
                            try
                            {
                                LiveScanExternals.AddEventHandlerDeviceAdded(callbackDeviceAdded, IntPtr.Zero);
                                LiveScanExternals.AddEventHandlerHidTriggerConnectedChange(
                                    callbackHidTriggerConnectedChange, IntPtr.Zero);
                            }
                            catch (OutOfMemoryException) { }
                            catch (LibraryErrorException) { }
                            throw;
                        }
                        catch (OutOfMemoryException)
                        {
                            // Have to restore handlers so initialization will proceed properly.
                            try
                            {
                                LiveScanExternals.AddEventHandlerDeviceAdded(callbackDeviceAdded, IntPtr.Zero);
                                LiveScanExternals.AddEventHandlerHidTriggerConnectedChange(
                                    callbackHidTriggerConnectedChange, IntPtr.Zero);
                            }
                            catch (OutOfMemoryException) { }
                            catch (LibraryErrorException) { }
                            throw;
                        }
                        catch (LibraryErrorException)
                        {
                            // Have to restore handlers so initialization will proceed properly.
                            try
                            {
                                LiveScanExternals.AddEventHandlerDeviceAdded(callbackDeviceAdded, IntPtr.Zero);
                                LiveScanExternals.AddEventHandlerHidTriggerConnectedChange(
                                    callbackHidTriggerConnectedChange, IntPtr.Zero);
                            }
                            catch (OutOfMemoryException) { }
                            catch (LibraryErrorException) { }
                            throw;
                        }

                        // Reached only when Uninitialize succeeded, so a later Initialize can
                        // start the library again.
                        initialized = false;
                    }
                }
            }
        }

        /// <summary>
        /// Completion callback for InitializeAsync, which has already set initialized to true. Each
        /// error code resets the flag to false. Any other result code is treated as success. The
        /// event is raised on every path, and a null exception means success.
        /// </summary>
        private void AsyncInitializeCompleteHandler(ResultCode resultCode, IntPtr data)
        {
            Exception exception;

            // Handle critical errors that prevent intialize from completing like Sse2NotSupported, LibraryNotFound and OutOfMemory.
            if (resultCode == ResultCode.LibraryNotFound)
            {
                exception = new LibraryNotFoundException(LiveScanExternals.GetLastErrorText(false));
            }
            else if (resultCode == ResultCode.Sse2NotSupported)
            {
                exception = new Sse2NotSupportedException(LiveScanExternals.GetLastErrorText(false));
            }
            else if (resultCode == ResultCode.OutOfMemory)
            {
                exception = new OutOfMemoryException(Resources.StrInsufficientMemory);
            }
            else if (resultCode == ResultCode.LibraryError)
            {
                exception = new LibraryErrorException(Resources.StrLibraryError);
            }
            // Otherwise, enumerate devices and finish initializeation.
            else
            {
                try
                {
                    // Enumerate live-scan devices connected to system.
                    LiveScanExternals.EnumerateLiveScanDevices(EnumerateHandler, IntPtr.Zero);
                    // Add event handler needed to update list of available devices.
                    LiveScanExternals.AddEventHandlerDeviceAdded(callbackDeviceAdded, IntPtr.Zero);
                    // Add event handler for HID trigger connected changes.
                    LiveScanExternals.AddEventHandlerHidTriggerConnectedChange(callbackHidTriggerConnectedChange, 
                        IntPtr.Zero);

                    exception = null;
                }
                catch (OutOfMemoryException e)
                {
                    exception = e;
                }
                catch (LibraryErrorException e)
                {
                    exception = e;
                }
            }

            // Every failure above leaves an exception; the flag is reset under the lock that
            // Initialize, Dispose and Initialized hold.
            if (exception != null)
            {
                lock (initializedLock) { initialized = false; }
            }
            
            OnAsyncInitializeComplete(new AsyncInitializeCompleteEventArgs(exception));
        }
        /// <summary>
        /// Called by the native library for each newly connected device. Devices are only ever
        /// appended to the list here, and DevicesChange is raised after the add so handlers see the
        /// new device.
        /// </summary>
        private void DeviceAddedHandler(IntPtr args, IntPtr data)
        {
            // Retrieve new device information.
            NativeDeviceInformation deviceInfo = new NativeDeviceInformation();
            // The pointer must refer to a native device information structure matching the layout
            // of NativeDeviceInformation.
            Marshal.PtrToStructure(args, deviceInfo);
            DeviceIdentification identification = new DeviceIdentification(deviceInfo.LiveScanType, deviceInfo.Make,
                deviceInfo.ManufactureDate, deviceInfo.Model, deviceInfo.SerialNumber);

            // Create new device and add to list.
            LiveScanDevice newDevice = new LiveScanDevice(identification, deviceInfo.Handle);
            lock (liveScanDevices)
            {
                liveScanDevices.Add(newDevice);
            }

            OnDevicesChange(EventArgs.Empty);
        }
        /// <summary>
        /// The cancel flag is never set, so enumeration always visits every connected device.
        /// </summary>
        private void EnumerateHandler(IntPtr device, IntPtr data, ref bool cancel)
        {
            // Retrieve device information.
            NativeDeviceInformation deviceInfo = new NativeDeviceInformation();
            Marshal.PtrToStructure(device, deviceInfo);
            DeviceIdentification identification = new DeviceIdentification(deviceInfo.LiveScanType, deviceInfo.Make,
                deviceInfo.ManufactureDate, deviceInfo.Model, deviceInfo.SerialNumber);

            // Create new device object and add to list.
            LiveScanDevice newDevice = new LiveScanDevice(identification, deviceInfo.Handle);
            lock (liveScanDevices)
            {
                liveScanDevices.Add(newDevice);
            }
        }
        private void HidTriggerConnectedChangeHandler(IntPtr args, IntPtr data)
        {
            // Retrieve new connection status information.
            NativeHidTriggerConnectedChangeEventArgs eventArgs = new NativeHidTriggerConnectedChangeEventArgs();
            Marshal.PtrToStructure(args, eventArgs);

            OnHidTriggerConnectedChange(new HidTriggerConnectedChangeEventArgs(new HidTrigger(eventArgs.Handle,
                eventArgs.ProductId, eventArgs.VendorId)));
        }

        private void OnAsyncInitializeComplete(AsyncInitializeCompleteEventArgs e)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a NullReferenceException. The event runs synchronously on the
            // thread that invoked the native callback.
            var handler = AsyncInitializeComplete;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        private void OnDevicesChange(EventArgs e)
        {
            var handler = DevicesChange;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        private void OnHidTriggerConnectedChange(HidTriggerConnectedChangeEventArgs e)
        {
            var handler = HidTriggerConnectedChange;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Adds a Human Interface Device (HID) trigger to the live-scan manager instance. A HID is any computer
        /// input device. The HID must be present in the system (either plugged in or sending an initial "pressed"
        /// report) or this call will fail.
        /// </summary>
        /// <param name="productId">Product ID of the HID to add.</param>
        /// <param name="vendorId">Vendor ID of the HID to add.</param>
        /// <param name="pressedData">Data that will be returned in the "pressed" report from the HID.</param>
        /// <param name="releasedData">Data that will be returned in the "released" report from the HID.</param>
        /// <param name="dataSize">Length of the pressedData report in bytes.</param>
        /// <returns>HidTrigger object that was added.</returns>
        public HidTrigger AddHidTrigger(int productId, int vendorId, int pressedData, int releasedData, int dataSize)
        {
            IntPtr handle = IntPtr.Zero;
            // The catch blocks rethrow unchanged with their stack trace. They only list which
            // exceptions pass through to the caller.
            try
            {
                handle = LiveScanExternals.AddHidTrigger(productId, vendorId, pressedData, releasedData, dataSize);
            }
            catch (ArgumentException) { throw; }
            catch (NotInitializedException) { throw; }
            catch (OutOfMemoryException) { throw; }
            catch (LibraryErrorException) { throw; }
            // The trigger is recorded only after the native add returns a handle. A failed call
            // leaves hidTriggers unchanged.
            HidTrigger hidTrigger = new HidTrigger(handle, productId, vendorId);

            lock (hidTriggers)
            {
                hidTriggers.Add(hidTrigger);
            }

            return hidTrigger;
        }
        /// <summary>
        /// Adds a Human Interface Device (HID) trigger to the live-scan manager instance. A HID is any computer
        /// input device. The HID must be present in the system (either plugged in or sending an initial "pressed"
        /// report) or this call will fail.
        /// This AddHidTrigger overload is appropriate for HIDs that return data that cannot be described by simple sequential
        /// bytes.
        /// </summary>
        /// <param name="productId">Product ID of the HID to add.</param>
        /// <param name="vendorId">Vendor ID of the HID to add.</param>
        /// <returns>CustomHidTrigger object that was added.</returns>
        public CustomHidTrigger AddHidTrigger(int productId, int vendorId)
        {
            // The object is created before the native call because its DataCallback must be passed
            // in. Its Handle is filled in afterwards. If the call throws, the object is simply
            // dropped.
            CustomHidTrigger customHidTrigger = new CustomHidTrigger(productId, vendorId);
            IntPtr handle = IntPtr.Zero;
            try
            {
                handle = LiveScanExternals.AddHidTrigger(productId, vendorId, customHidTrigger.DataCallback, IntPtr.Zero);
            }
            catch (ArgumentException) { throw; }
            catch (NotInitializedException) { throw; }
            catch (OutOfMemoryException) { throw; }
            catch (LibraryErrorException) { throw; }
            customHidTrigger.Handle = handle;

            lock (hidTriggers)
            {
                // Once added here, the trigger and its callback source stay referenced by this
                // manager until RemoveHidTrigger.
                hidTriggers.Add(customHidTrigger);
            }

            return customHidTrigger;
        }
        /// <summary>
        /// Returns the LiveScanDevice instance the matches the specified DeviceIdentification. If no match
        /// is found, null is returned.
        /// </summary>
        /// <param name="identification">Device identification to search for.</param>
        /// <returns>Live-scan device with the given identification or null if no match found.</returns>
        public LiveScanDevice Device(DeviceIdentification identification)
        {
            lock (liveScanDevices)
            {
                foreach (LiveScanDevice device in liveScanDevices)
                {
                    // Returns the first match in insertion order, so duplicates after it are never
                    // returned.
                    if (device.Identification.Equals(identification))
                    {
                        // Found the device, return it.
                        return device;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first to be added available LiveScanDevice instance. If no devices are available, null is returned.
        /// </summary>
        /// <returns>First available LiveScanDevice or null if no devices are available.</returns>
        public LiveScanDevice FirstDevice()
        {
            LiveScanDevice firstDevice;

            lock (liveScanDevices)
            {
                // If there are no devices, return null.
                firstDevice = liveScanDevices.Count > 0 ? liveScanDevices[0] : null;
            }

            return firstDevice;
        }
        /// <summary>
        /// Returns True if one or more HID triggers are connected to the computer.
        /// </summary>
        /// <returns>True if one or any HID triggers are connected.</returns>
        public bool HidTriggerConnected()
        {
            bool connected;
            try
            {
                // Any failure, including an uninitialized library, is reported as no trigger
                // connected rather than thrown.
                connected = LiveScanExternals.HidTriggerConnected();
            }
            catch (NotInitializedException) { return false; }
            catch (OutOfMemoryException) { return false; }
            catch (LibraryErrorException) { return false; }

            return connected;
        }
        /// <summary>
        /// This method must be called before any other methods. It initializes the live-scan library.
        /// </summary>
        public void Initialize()
        {
            lock (initializedLock)
            {
                // A repeated call after success does nothing.
                if (!initialized)
                {
                    try
                    {
                        LiveScanExternals.Initialize();
                    }
                    catch (Sse2NotSupportedException) { throw; }
                    catch (LibraryNotFoundException) { throw; }
                    catch (OutOfMemoryException) { throw; }
                    catch (LibraryErrorException) { throw; }

                    try
                    {
                        // Enumerate live-scan devices connected to system.
                        LiveScanExternals.EnumerateLiveScanDevices(EnumerateHandler, IntPtr.Zero);
                        // Add event handler needed to update list of available devices.
                        LiveScanExternals.AddEventHandlerDeviceAdded(callbackDeviceAdded, IntPtr.Zero);
                        // Add event handler for HID trigger connected changes.
                        LiveScanExternals.AddEventHandlerHidTriggerConnectedChange(callbackHidTriggerConnectedChange, 
                            IntPtr.Zero);
                    }
                    catch (OutOfMemoryException) { throw; }
                    catch (LibraryErrorException) { throw; }

                    // The flag is set only after the library started and both handlers were
                    // registered. A throw from any earlier step leaves it false.
                    initialized = true;
                }
            }
        }
        /// <summary>
        /// This method starts the initialization of the live-scan library in the background. When complete the
        /// LiveScanManager will raise an event indicating if the initialization was successful.
        /// </summary>
        public void InitializeAsync()
        {
            lock (initializedLock)
            {
                if (!initialized)
                {                    
                    // The flag is set before the background start so a second InitializeAsync or
                    // Initialize call does not start the library again. Initialized reads true
                    // from here on, before completion is reported; a failed start and the
                    // completion handler on failure reset it.
                    initialized = true;

                    try
                    {
                        LiveScanExternals.Initialize(initializeEndCallback, IntPtr.Zero);
                    }
                    catch (OutOfMemoryException) { initialized = false; throw; }
                    catch (LibraryErrorException) { initialized = false; throw; }
                }
            }
        }
        /// <summary>
        /// Removes a HID trigger from use and closes it. If the specified HID trigger is not
        /// valid, this method does nothing.
        /// </summary>
        /// <param name="hidTrigger">HidTrigger object to remove.</param>
        public void RemoveHidTrigger(HidTrigger hidTrigger)
        {
            // Remove HID trigger.
            try
            {
                // An invalid handle or an uninitialized library is ignored, and the trigger is
                // still removed from the list below.
                LiveScanExternals.RemoveHidTrigger(hidTrigger.Handle);
            }
            catch (InvalidDeviceException) { }
            catch (NotInitializedException) { }
            catch (OutOfMemoryException) { throw; }
            catch (LibraryErrorException) { throw; }

            // Remove HID trigger.
            lock (hidTriggers)
            {
                // Removing a trigger that is not in the list does nothing.
                hidTriggers.Remove(hidTrigger);
            }
        }

        /// <summary>
        /// List of all attached live-scan devices.
        /// </summary>
        public ReadOnlyCollection<LiveScanDevice> Devices
        {
            get
            {
                ReadOnlyCollection<LiveScanDevice> devices;
                lock (liveScanDevices)
                {
                    // A copy is returned so callers can enumerate without holding the lock while
                    // native callbacks add devices.
                    devices = new List<LiveScanDevice>(liveScanDevices).AsReadOnly();
                }

                return devices;
            }
        }
        /// <summary>
        /// List of all attached HID triggers.
        /// </summary>
        public ReadOnlyCollection<HidTrigger> HidTriggers
        {
            get
            {
                ReadOnlyCollection<HidTrigger> triggers;
                lock (hidTriggers)
                {
                    triggers = new List<HidTrigger>(hidTriggers).AsReadOnly();
                }

                return triggers;
            }
        }
        /// <summary>
        /// True if live-scan library was successfully initilized by the Initialize method.
        /// </summary>
        public bool Initialized
        {
            get
            {
                bool initialized;
                lock (initializedLock)
                {
                    // The local shadows the field, and the read is done under the same lock that
                    // Initialize and Dispose hold.
                    initialized = this.initialized;
                }

                return initialized;
            }
        }
    }
}
