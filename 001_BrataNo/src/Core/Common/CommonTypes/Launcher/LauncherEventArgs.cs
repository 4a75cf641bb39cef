using System;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.Common.CommonTypes.Launcher
{
    /// <summary>
    /// The player was installed; ToExecuteUpdate asks for the update that follows an install.
    /// </summary>
    public class LauncherInstalledEventArgs : EventArgs
    {
        public bool ToExecuteUpdate { get; set; }

        public JsonUpgradeAppData VersioningData { get; set; }

        public bool ToRestart { get; set; }
    }

    public class LauncherUpdatedEventArgs : EventArgs
    {
        public bool ToRestart { get; set; }
    }

    public class LauncherInstallationProgressChangeEventArgs : EventArgs
    {
        public string InstallationState { get; set; }
    }
}
