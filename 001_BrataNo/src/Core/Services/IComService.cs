using System;
using BrataNo.Core.Common.Wrapper.DataRequest;
using Services;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// Launch coordination for Cloudpaging requests. ExecuteCloudpagingLaunchRequest returns void,
    /// so each step's result arrives through the events below. Subscribe before calling, or results
    /// are missed. LaunchError covers a failure in any part of the launch.
    /// </summary>
    public interface IComService : IService
    {
        /// <summary>
        /// Occurs when main application has been added to application list.
        /// </summary>
        event EventHandler MainApplicationAdded;


        /// <summary>
        /// Occurs when machine info is gathered from user's machine.
        /// </summary>
        event EventHandler MachineInfoGathered;


        /// <summary>
        /// Occurs when dependencies are successfully launched.
        /// </summary>
        event EventHandler DependenciesLaunched;


        /// <summary>
        /// Occurs when token file is sucesssfully downloaded.
        /// </summary>
        event EventHandler TokenFileDownloaded;


        /// <summary>
        /// Occurs when some part of launch failed
        /// </summary>
        event EventHandler LaunchError;


        /// <summary>
        /// Determines the steps to take based on launching request type that is executed. 
        /// Cloudpaging script file is downloaded if we are not dealing with manually opened .cloudpaging file, and protocol or ica handler is updated if it is needed.
        /// </summary>
        /// <param name="request">Application object of the resource to execute</param>
        /// <param name="deviceInfo">Data object that holds user's machine info.</param>
        void ExecuteCloudpagingLaunchRequest(JsonVirtualLaunchRequest request, JsonDeviceInfo deviceInfo);
    }
}
