using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides information for <see cref="FingerprintDevice"/> button up events.
    /// </summary>
    public class ButtonUpEventArgs : EventArgs
    {
        /// <summary>
        /// Both fields are set once in the constructor and never change, so an instance is an
        /// immutable snapshot of a single button release.
        /// </summary>
        private ButtonType buttonType;
        private TimeSpan downTime;

        /// <summary>
        /// This constructor is primarily for unit testing/mocking.
        /// </summary>
        /// <param name="buttonType"></param>
        /// <param name="downTime"></param>
        internal ButtonUpEventArgs(ButtonType buttonType, TimeSpan downTime)
        {
            // The constructor is internal, so outside code receives these arguments only from the
            // device and can't build them.
            this.buttonType = buttonType;
            this.downTime = downTime;
        }

        /// <summary>
        /// Indicates the active button.
        /// </summary>
        public ButtonType ButtonType
        {
            get
            {
                return buttonType;
            }
        }

        /// <summary>
        /// Indicates the amount of time the button was in a down, or pressed, state. 
        /// </summary>
        public TimeSpan DownTime
        {
            get
            {
                return downTime;
            }
        }
    }
}
