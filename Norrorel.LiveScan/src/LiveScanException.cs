using System;
using System.Runtime.Serialization;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Defines an exception the base of the exceptions that the live-scan library throws.
    /// </summary>
    [Serializable]
    public class LiveScanException : Exception
    {
        public LiveScanException() : base() { }
        public LiveScanException(string message) : base(message) { }
        public LiveScanException(string message, Exception innerException) : base(message, innerException) { }
        protected LiveScanException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
