/*
 * Builds a new device information object from the five given strings plus an extra value and keeps
 * it as the current one.
 */
using EPIBUILDER;

namespace CalveRio.EPIBuilder.EPICapi3digIDIWS
{
    /// <summary>
    /// Holds the host's device information object for the open device.
    /// </summary>
    internal class DeviceInfoWrapper
    {
        internal EPIDeviceInfo DeviceInfo { get; private set; }

        internal void SetDeviceInfo(string stBuild, string stInfo, string stVersion, string stFirmwareVersion,
                                    string stSoftwareVersion, object oExtra)
        {
            EPIDeviceInfo info = new EPIDeviceInfoClass();
            info.Build = stBuild;
            info.Info = stInfo;
            info.Version = stVersion;
            info.FirmwareVersion = stFirmwareVersion;
            info.SoftwareVersion = stSoftwareVersion;
            info.Extra = oExtra;
            // Set last, so the property switches to the new object only after all six of its
            // fields are filled.
            DeviceInfo = info;
        }
    }
}
