using System;
using System.Runtime.Serialization;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Defines an exception thrown when the live-scan device reports an error.
    /// </summary>
    [Serializable]
    public class DeviceErrorException : LiveScanException
    {
        public DeviceErrorException() : base() { }
        public DeviceErrorException(string message) : base(message) { }
        public DeviceErrorException(string message, Exception innerException) : base(message, innerException) { }
        protected DeviceErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
