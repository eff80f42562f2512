using System;
using System.Runtime.Serialization;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Defines an exception thrown when the live-scan library has not been initialized.
    /// </summary>
    [Serializable]
    public class NotInitializedException : LiveScanException
    {
        public NotInitializedException() : base() { }
        public NotInitializedException(string message) : base(message) { }
        public NotInitializedException(string message, Exception innerException) : base(message, innerException) { }
        protected NotInitializedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
