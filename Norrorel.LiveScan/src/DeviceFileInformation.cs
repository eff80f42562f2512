namespace Norrorel.LiveScan
{
    /// <summary>
    /// Versions of the files behind a device.
    /// </summary>
    public class DeviceFileInformation
    {
        private string liveScanApiVersion;

        internal DeviceFileInformation(string liveScanApiVersion)
        {
            this.liveScanApiVersion = liveScanApiVersion;
        }

        /// <summary>Version of the native live-scan library.</summary>
        public string LiveScanApiVersion { get { return liveScanApiVersion; } }
    }

    /// <summary>
    /// Versions of a device's firmware.
    /// </summary>
    public class DeviceFirmwareInformation
    {
        private string cameraVersion;
        private string dataStoreVersion;

        internal DeviceFirmwareInformation(string cameraVersion, string dataStoreVersion)
        {
            this.cameraVersion = cameraVersion;
            this.dataStoreVersion = dataStoreVersion;
        }

        public string CameraVersion { get { return cameraVersion; } }
        public string DataStoreVersion { get { return dataStoreVersion; } }
    }
}
