/*
 * Carries a validation configuration response as the data of an event raised when that
 * configuration is obtained.
 */
using System;

using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.Common.CommonTypes.Versioning
{
    public class ValidationConfigurationAquiredEventArgs : EventArgs
    {
        public JsonValidationConfigurationResponse ValidationConfigurationReponse { get; set; }
    }
}
