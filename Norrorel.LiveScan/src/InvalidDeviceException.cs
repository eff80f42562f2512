using System;
using System.Runtime.Serialization;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Defines an exception thrown when a device or trigger handle is not valid.
    /// </summary>
    [Serializable]
    public class InvalidDeviceException : LiveScanException
    {
        public InvalidDeviceException() : base() { }
        public InvalidDeviceException(string message) : base(message) { }
        public InvalidDeviceException(string message, Exception innerException) : base(message, innerException) { }
        protected InvalidDeviceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
