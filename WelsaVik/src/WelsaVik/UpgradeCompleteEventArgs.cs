/*
 * Carries the outcome of an upgrade to event handlers as a success flag plus a more detailed
 * UpgradeResult.
 */
using System;

namespace WelsaVik
{
    public class UpgradeCompleteEventArgs : EventArgs
    {
        public bool Success { get; private set; }
        public UpgradeResult MoreInfo { get; private set; }

        /// <summary>
        /// With no arguments, the outcome defaults to success with result NONE.
        /// </summary>
        public UpgradeCompleteEventArgs() : this(true, UpgradeResult.NONE) {}
        public UpgradeCompleteEventArgs(bool success) : this(success, UpgradeResult.NONE) { }
        public UpgradeCompleteEventArgs(bool success, UpgradeResult more)
        {
            Success = success;
            MoreInfo = more;
        }
    }
}
