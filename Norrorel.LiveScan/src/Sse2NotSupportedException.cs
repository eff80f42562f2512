using System;
using System.Runtime.Serialization;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Defines an exception thrown when the processor does not support SSE2.
    /// </summary>
    [Serializable]
    public class Sse2NotSupportedException : LiveScanException
    {
        public Sse2NotSupportedException() : base() { }
        public Sse2NotSupportedException(string message) : base(message) { }
        public Sse2NotSupportedException(string message, Exception innerException) : base(message, innerException) { }
        protected Sse2NotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
