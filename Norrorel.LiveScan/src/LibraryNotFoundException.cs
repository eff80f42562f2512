using System;
using System.Runtime.Serialization;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Defines a library not found exception that is thrown when the underlying native library is not
    /// installed or its installation is corrupt.
    /// </summary>
    [Serializable]
    public class LibraryNotFoundException : LiveScanException
    {
        /// <summary>
        /// Constructs an instance of the LibraryNotFoundException class with its
        /// message property initialized by the specified string.
        /// </summary>
        public LibraryNotFoundException() : base() { }
        /// <summary>
        /// Constructs an instance of the LibraryNotFoundException class with its
        /// message property initialized by the specified string.
        /// </summary>
        /// <param name="message">Message describing the exception.</param>
        public LibraryNotFoundException(string message) : base(message) { }
        /// <summary>
        /// Constructs an instance of the LibraryNotFoundException class with its
        /// message property initialized by the specified string and its innerException
        /// property initialized by the specified exception.
        /// </summary>
        /// <param name="message">Message describing the exception.</param>
        /// <param name="innerException">Exception that is the source of the LibraryNotFoundException.</param>
        public LibraryNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Constructor used by serialization.
        /// </summary>
        /// <param name="info">Information for serialization.</param>
        /// <param name="context">Streaming context for serialization.</param>
        protected LibraryNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
