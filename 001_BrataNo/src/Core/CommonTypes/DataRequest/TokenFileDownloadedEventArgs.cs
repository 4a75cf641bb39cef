/*
 * Carries the details of a downloaded token file to event handlers: the launch request, its
 * dependency, the file path, an application GUID and device information.
 */
using System;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.CommonTypes.DataRequest
{
    public class TokenFileDownloadedEventArgs : EventArgs
    {
        public JsonVirtualLaunchRequest Request { get; set; }

        public JsonLaunchDependency Dependency { get; set; }

        public string TokenFilePath { get; set; }

        public string ApplicationGuid { get; set; }

        public JsonDeviceInfo DeviceInfo { get; set; }
    }
}
