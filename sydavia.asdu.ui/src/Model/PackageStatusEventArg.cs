using System;

namespace sydavia.asdu.ui.Model
{
    /// <summary>
    /// EventArgs for PackageStatus calls.
    /// </summary>
    public class PackageStatusEventArg : EventArgs
    {
        /// <summary>
        /// Status message about updates being installed as the app
        /// runs.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Whether or not the request being handled threw an
        /// exception.
        /// </summary>
        public bool IsError { get; set; }
    }
}
