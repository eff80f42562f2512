using System;
using System.Drawing;
using Norrorel.LiveScan.Properties;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// These callback signatures take two native pointers each. The second one, data, carries the
    /// context that was given when the callback was registered.
    /// </summary>
    internal delegate void AcquireEndCallback(IntPtr result, IntPtr data);

    internal delegate void ButtonDownEventCallback(IntPtr args, IntPtr data);

    internal delegate void ButtonUpEventCallback(IntPtr args, IntPtr data);

    internal delegate void CalibrateEndCallback(IntPtr result, IntPtr data);

    internal delegate void CaptureEndEventCallback(IntPtr args, IntPtr data);

    internal delegate void ClearPlatenEventCallback(IntPtr args, IntPtr data);

    internal delegate void DeviceEventCallback(IntPtr args, IntPtr data);

    internal delegate void DeviceAddedEventCallback(IntPtr args, IntPtr data);

    /// <summary>
    /// Enumeration indicating the values that can be specified when setting 
    /// discarding image data.
    /// </summary>
    public enum DataPresent : int
    {
        /// <summary>
        /// Zero is Unknown, so a DataPresent left at its default means neither Yes nor No.
        /// </summary>
        Unknown = 0,
        Yes = 1,
        No = 2
    }

    /// <summary>
    /// Enumeration indicating the device button modified.
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// These values are fixed at 0 and 1, so they must match the button codes the device
        /// reports.
        /// </summary>
        Left = 0,
        Right = 1
    }

    /// <summary>
    /// Enumeration indicating the bandwidth control mode used during a fingerprint capture.
    /// This value is a modifier for format conversion, when using an imager that
    /// supports both intensity and delta compression. In none mode, no compressed 
    /// image data is created during a fingerprint capture. In manual or auto mode, 
    /// compressed image data may be created for bandwidth control. However, the
    /// quality of the compression depends on which mode is specified. In auto mode,
    /// the delta compression scheme is always used. In manual mode, image and delta
    /// quality are specified through the Bandwidth Control Compression Mode and 
    /// Bandwidth Control Delta Compression Image Quality usage parameters. 
    /// </summary>
    public enum BandwidthControlMode
    {
        /// <summary>
        /// These numbers are fixed explicitly at 0, 1 and 2, so they must stay the same or the
        /// values passed to the device change.
        /// </summary>
        None = 0,
        Auto = 1,
        Manual = 2
    }
}
