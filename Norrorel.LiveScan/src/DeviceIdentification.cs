/*
 * Holds a live-scan device's type, make, manufacture date, model and serial number as read-only
 * values compared field by field, and declares the sequential ANSI layout, led by a handle, in
 * which native code supplies those same fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Identifies a live-scan device.
    /// </summary>
    public class DeviceIdentification
    {
        private LiveScanType liveScanType;
        private string make;
        private string manufactureDate;
        private string model;
        private string serialNumber;

        internal DeviceIdentification(LiveScanType liveScanType, string make, string manufactureDate, string model, string serialNumber)
        {
            this.liveScanType = liveScanType;
            this.make = make;
            this.manufactureDate = manufactureDate;
            this.model = model;
            this.serialNumber = serialNumber;
        }

        public LiveScanType LiveScanType { get { return liveScanType; } }
        public string Make { get { return make; } }
        public string ManufactureDate { get { return manufactureDate; } }
        public string Model { get { return model; } }
        public string SerialNumber { get { return serialNumber; } }

        /// <summary>
        /// Two identifications are equal when every field is.
        /// </summary>
        public override bool Equals(object obj)
        {
            // String fields compare by value with ==, and two nulls match; a null argument or any
            // other type gives false.
            DeviceIdentification other = obj as DeviceIdentification;
            return other != null && liveScanType == other.liveScanType && make == other.make &&
                manufactureDate == other.manufactureDate && model == other.model && serialNumber == other.serialNumber;
        }

        public override int GetHashCode()
        {
            // Hashes only the serial number and the type, which equal objects always share, so the
            // hash agrees with Equals; a null serial hashes as the empty string.
            return (serialNumber ?? string.Empty).GetHashCode() ^ (int)liveScanType;
        }
    }

    /// <summary>Native layout of a device's information.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class NativeDeviceInformation
    {
        public IntPtr Handle;
        public LiveScanType LiveScanType;
        /// <summary>
        /// ByValTStr buffers are fixed inline arrays whose size includes the terminator, so Make
        /// holds at most 63 characters and ManufactureDate 31.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Make;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string ManufactureDate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Model;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string SerialNumber;
    }
}
