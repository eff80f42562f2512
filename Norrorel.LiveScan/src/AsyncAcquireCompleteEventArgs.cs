using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides information for <see cref="FingerprintDevice.AcquireComplete"/> events.
    /// </summary>
    public class AsyncAcquireCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Each constructor sets only one field, so a failure never reports Canceled as true and a
        /// cancellation never carries an exception.
        /// </summary>
        private Exception exception;
        private bool canceled;

        internal AsyncAcquireCompleteEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        /// <summary>
        /// Passing false yields an instance with no exception and no cancellation, which is how a
        /// successful capture is reported.
        /// </summary>
        internal AsyncAcquireCompleteEventArgs(bool canceled)
        {
            this.canceled = canceled;
        }

        /// <summary>
        /// If an error occurred during capture, this property indicates the error that occurred. 
        /// </summary>
        public Exception Exception
        {
            get
            {
                return exception;
            }
        }

        /// <summary>
        /// Indicates whether the capture operation was canceled.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return canceled;
            }
        }
    }
}
