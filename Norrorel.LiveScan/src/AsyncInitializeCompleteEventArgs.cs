using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides information for <see cref="LiveScanManager.AsyncInitializeComplete"/> events.
    /// </summary>
    public class AsyncInitializeCompleteEventArgs : EventArgs
    {
        private Exception exception;

        internal AsyncInitializeCompleteEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        /// <summary>
        /// The error that stopped initialization; null when it succeeded.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return exception;
            }
        }
    }
}
