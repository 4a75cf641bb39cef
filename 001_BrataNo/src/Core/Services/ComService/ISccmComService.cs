using System;
using BrataNo.Core.Common.CommonTypes.Generic;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.CommonTypes.Com;

namespace Services.ComService
{
    /// <summary>
    /// The SCCM client on this machine, reached through WMI: its available applications, their
    /// installation and its state.
    /// </summary>
    public interface ISccmComService : IService
    {
        event EventHandler<SccmAvailableAppsEventArgs> AvailableApplicationsQueried;

        event EventHandler<SccmAppInstallStatusEventArgs> ApplicationInstalledChecked;

        event EventHandler SccmLaunchError;

        event EventHandler SccmGatheringDataError;

        event EventHandler<GenericEventArgs<string>> SccmFoundApplication;

        void InitialiseComService();

        void UninitialiseComService();

        bool SccmClientActive();

        void SccmInstallApplication(JsonSccmLaunchParameters launchParameters);

        void QueryAvailableApplications();

        void CheckApplicationInstalled(JsonSccmLaunchParameters launchParameters, bool checkUntilInstalled);
    }
}
