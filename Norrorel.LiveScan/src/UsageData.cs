using System;
using System.Collections.Generic;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// This class manages the usage data of a connected <see cref="FingerprintDevice"/>
    /// object. 
    /// </summary>
    public class UsageData
    {
        private IntPtr handle;
        /// <summary>
        /// This is a local cache of values last written through this object, used as its own lock;
        /// entries that were never set read as zero.
        /// </summary>
        private Dictionary<Usage, int> usage = new Dictionary<Usage, int>();
        
        /// <summary>
        /// INTERNAL ONLY.
        /// </summary>
        internal UsageData(IntPtr handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Updates only the local cache without calling the device, so it must be called only with
        /// a value the device already holds.
        /// </summary>
        internal void SetValue(Usage deviceUsage, int value)
        {
            lock (usage)
            {
                if (usage.ContainsKey(deviceUsage))
                {
                    usage[deviceUsage] = value;
                }
                else
                {
                    usage.Add(deviceUsage, value);
                }
            }
        }

        /// <summary>
        /// Resets the value for all <see cref="Usage"/> entries to zero.
        /// </summary>
        public void Clear()
        {
            try
            {
                // The device is cleared first, and the cache is emptied only if that call
                // succeeds, so a failure leaves the cache as it was.
                LiveScanExternals.DeviceClearUsageData(handle, UsageCategory.All);
            }
            catch (DeviceNotOpenException)
            {
                throw;
            }
            catch (InvalidDeviceException exception)
            {
                // Invalid-device and not-initialized errors are reported as
                // ObjectDisposedException, since the owning device can't be used any more.
                throw new ObjectDisposedException(Properties.Resources.StrDeviceDisposed, exception);
            }
            catch (NotInitializedException exception)
            {
                throw new ObjectDisposedException(Properties.Resources.StrDeviceDisposed, exception);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (LibraryErrorException)
            {
                throw;
            }
            // Emptying the cache makes every entry read as zero, which matches the reset of
            // all usage on the device.
            lock (usage)
            {
                usage.Clear();
            }
        }

        /// <summary>
        /// Gets or sets the specified <see cref="Usage"/> entry.
        /// </summary>
		/// <exception cref="ArgumentException">The specified usage value was not valid for the connected device</exception>
		public int this[Usage deviceUsage]
        {
            get
            {
                lock (usage)
                {
                    // Entries with no cached value read as zero, so reading never calls the
                    // device.
                    return (usage.ContainsKey(deviceUsage)) ? usage[deviceUsage] : 0;
                }
            }
            set
            {
                try
                {
                    // The device is written before the cache, so the cache changes only when the
                    // device accepts the value; an ArgumentException for a rejected value leaves
                    // the cache unchanged.
                    LiveScanExternals.DeviceSetUsageData(handle, deviceUsage, value);
                }
                catch (DeviceNotOpenException)
                {
                    throw;
                }
                catch (InvalidDeviceException exception)
                {
                    throw new ObjectDisposedException(Properties.Resources.StrDeviceDisposed, exception);
                }
                catch (NotInitializedException exception)
                {
                    throw new ObjectDisposedException(Properties.Resources.StrDeviceDisposed, exception);
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (ArgumentException)
                {
                    throw;
                }
                catch (LibraryErrorException)
                {
                    throw;
                }
                // The cache is updated under its own lock, and only after the native write
                // succeeds.
                SetValue(deviceUsage, value);
            }
        }
    }
}
