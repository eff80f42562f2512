using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides information for <see cref="LiveScanDevice.AsyncOpenComplete"/> events.
    /// </summary>
    public class AsyncOpenCompleteEventArgs : EventArgs
    {
        private Exception exception;
        private bool canceled;

        internal AsyncOpenCompleteEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        internal AsyncOpenCompleteEventArgs(bool canceled)
        {
            this.canceled = canceled;
        }

        /// <summary>
        /// If an error occurred while opening, this property indicates the error that occurred.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return exception;
            }
        }

        /// <summary>
        /// Indicates whether the open operation was canceled.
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
