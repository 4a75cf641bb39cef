using System;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.Common.CommonTypes.SessionValidation
{
    /// <summary>
    /// The validation data of a session and the hub address they go to.
    /// </summary>
    public class SessionValidationEventArgs : EventArgs
    {
        public Uri ValidationUri { get; set; }

        public JsonValidationDataRequest ValidationData { get; set; }
    }

    public class DeviceInfoGatheredEventArgs : EventArgs
    {
    }
}
