using System;
using System.Runtime.Serialization;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Defines a device needs calibration exception that is thrown when the underlying
    /// live-scan library or device requires that the device be calibrated and calibration fails.
    /// </summary>
    [Serializable]
    public class DeviceNeedsCalibrationException : DeviceErrorException
    {
        /// <summary>
        /// Constructs an instance of the DeviceNeedsCalibrationException class with its
        /// message property initialized by the specified string.
        /// </summary>
        public DeviceNeedsCalibrationException() : base() { }
        /// <summary>
        /// Constructs an instance of the DeviceNeedsCalibrationException class with its
        /// message property initialized by the specified string.
        /// </summary>
        /// <param name="message">Message describing the exception.</param>
        public DeviceNeedsCalibrationException(string message) : base(message) { }
        /// <summary>
        /// Constructs an instance of the DeviceNeedsCalibrationException class with its
        /// message property initialized by the specified string and its innerException
        /// property initialized by the specified exception.
        /// </summary>
        /// <param name="message">Message describing the exception.</param>
        /// <param name="innerException">Exception that is the source of the DeviceNeedsCalibrationException.</param>
        public DeviceNeedsCalibrationException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Constructor used by serialization.
        /// </summary>
        /// <param name="info">Information for serialization.</param>
        /// <param name="context">Streaming context for serialization.</param>
        protected DeviceNeedsCalibrationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
