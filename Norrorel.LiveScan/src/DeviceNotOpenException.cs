using System;
using System.Runtime.Serialization;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Defines an exception thrown when an operation needs an open device.
    /// </summary>
    [Serializable]
    public class DeviceNotOpenException : LiveScanException
    {
        public DeviceNotOpenException() : base() { }
        public DeviceNotOpenException(string message) : base(message) { }
        public DeviceNotOpenException(string message, Exception innerException) : base(message, innerException) { }
        protected DeviceNotOpenException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
