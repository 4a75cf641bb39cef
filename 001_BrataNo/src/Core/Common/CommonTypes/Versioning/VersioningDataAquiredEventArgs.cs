using System;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.Common.CommonTypes.Versioning
{
    /// <summary>
    /// The versioning data from the hub (set only on Success) and how the request ended.
    /// </summary>
    public class VersioningDataAquiredEventArgs : EventArgs
    {
        public JsonUpgradeResponse VersioningData { get; set; }

        public VersioningDataAquiredStatus Status { get; set; }

        public bool skipLauncherInstaller { get; set; }
    }
}
