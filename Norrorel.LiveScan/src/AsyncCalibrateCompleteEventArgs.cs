using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides information <see cref="FingerprintDevice.CalibrateComplete"/> events.
    /// </summary>
    public class AsyncCalibrateCompleteEventArgs : EventArgs
    {
        private Exception exception;
        private bool canceled;

        /// <summary>
        /// As with acquire completion, only one field is set, so errors and cancellation are never
        /// reported together.
        /// </summary>
        internal AsyncCalibrateCompleteEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        /// <summary>
        /// Passing false here is the way a successful calibration is reported: no exception and no
        /// cancellation.
        /// </summary>
        internal AsyncCalibrateCompleteEventArgs(bool canceled)
        {
            this.canceled = canceled;
        }

        /// <summary>
        /// If an error occurred during calibration, this property indicates the
        /// error that occurred. 
        /// </summary>
        public Exception Exception
        {
            get
            {
                return exception;
            }
        }

        /// <summary>
        /// Indicates whether the calibration was canceled. 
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
