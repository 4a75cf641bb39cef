using System;

namespace S2Updater.Common.Types
{
    /// <summary>
    /// Progress of a download or an unpacking, in percent.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public int ProgressValue { get; set; }
    }

    /// <summary>
    /// The text to show for a failed download or unpacking.
    /// </summary>
    public class ProgressErrorEventArgs : EventArgs
    {
        public string ProgressError { get; set; }
    }
}
