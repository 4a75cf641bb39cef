using System;

namespace BrataNo.Core.Common.CommonTypes.Versioning
{
    /// <summary>
    /// Enum type that determines if the configuration file has been aquired successfully or not.
    /// </summary>
    public enum VersioningDataAquiredStatus
    {
        /// <summary>
        /// Configuration file has been aquired successfully.
        /// </summary>
        Success,

        /// <summary>
        /// There has been an ignorable error during configuration file aquiring.
        /// </summary>
        IgnoreFailure,

        /// <summary>
        /// There has been an error during configuration file aquiring.
        /// </summary>
        Failure
    }
}
