using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides information for <see cref="FingerprintDevice.ReconnectionFailed"/> events.
    /// </summary>
    public class ReconnectionFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Both values come from the caller unchanged; ErrorMessage is whatever string was passed
        /// in and may be null.
        /// </summary>
        private bool disconnected;
        private string errorMessage;

        /// <summary>
        /// Only the library can create this, so the two values always come from a real reconnection
        /// attempt.
        /// </summary>
        internal ReconnectionFailedEventArgs(bool disconnected, string errorMessage)
        {
            this.disconnected = disconnected;
            this.errorMessage = errorMessage;
        }

        /// <summary>
        /// False if the <see cref="FingerprintDevice"/> was not disconnected before the 
        /// reconnection was attempted.
        /// </summary>
        public bool Disconnected
        {
            get
            {
                return disconnected;
            }
        }

        /// <summary>
        /// If the device could not be reconnected, this property returns an error
        /// message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
        }
    }
}
