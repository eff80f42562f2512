using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides information for <see cref="FingerprintDevice.WarmedUpStateChanged"/> events.
    /// </summary>
    public class WarmedUpStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// PreviousState comes from the caller, so nothing here requires it to differ from State.
        /// </summary>
        private WarmedUpState state;
        private WarmedUpState previousState;

        /// <summary>
        /// Both states are set only here, making each instance an unchanging record of one
        /// transition.
        /// </summary>
        internal WarmedUpStateChangeEventArgs(
            WarmedUpState state, WarmedUpState previousState)
        {
            this.state = state;
            this.previousState = previousState;
        }

        /// <summary>
        /// Indicates the new <see cref="WarmedUpState"/>.
        /// </summary>
        public WarmedUpState State
        {
            get
            {
                return state;
            }
        }

        /// <summary>
        /// Indicates the previous <see cref="WarmedUpState"/>.
        /// </summary>
        public WarmedUpState PreviousState
        {
            get
            {
                return previousState;
            }
        }
    }
}
