using System;
using System.Runtime.Serialization;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Defines an exception thrown when the underlying native library reports an internal error.
    /// </summary>
    [Serializable]
    public class LibraryErrorException : LiveScanException
    {
        public LibraryErrorException() : base() { }
        public LibraryErrorException(string message) : base(message) { }
        public LibraryErrorException(string message, Exception innerException) : base(message, innerException) { }
        protected LibraryErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
