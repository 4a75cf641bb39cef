/*
 * Holds the logging and server-location settings; Prepare replaces each one left unset with a
 * built-in default.
 */
using BrataNo.Core.Logger;
using BrataNo.Core.CommonTypes.Logger;

namespace BrataNo.Core.Configuration.Application
{
    public class GeneralConfiguration : Configurable
    {
        const LogLevelType DEFAULT_LOG_LEVEL =                  LogLevelType.Information; 
        /// <summary>
        /// Base address ending in a slash; the two location constants below carry no scheme or
        /// host.
        /// </summary>
        const string DEFAULT_VERSIONING_LOCATION =              "https://api.vendor.example/";

        const string DEFAULT_INSTITUTION_INFORMATION_LOCATION = "institutions/get-details";
        const string DEFAULT_VERSION_INFORMATION_LOCATION =     "api/client/get-version-info";

        public GeneralConfiguration() { }
        public GeneralConfiguration(LogLevelType logLevel)
        {
            LogLevel = logLevel;
        }
       
        /// <summary>
        /// Nullable so an unset level stays distinct from every real level until Prepare assigns
        /// the default.
        /// </summary>
        public LogLevelType? LogLevel { get; set; }
        public string VersioningLocation { get; set; }
        public string InstitutionInformationLocation { get; set; }
        public string VersionInformationLocation { get; set; }


        override public void Prepare(ILogger logger)
        {
            if(LogLevel.HasValue == false)
            {
                LogLevel = DEFAULT_LOG_LEVEL;
            }

            // Only null triggers a default: an empty string read from the XML is kept, so
            // VersioningLocation="" stays empty.
            if (VersioningLocation == null)
            {
                VersioningLocation = DEFAULT_VERSIONING_LOCATION;
            }
            
            if(InstitutionInformationLocation == null)
            {
                InstitutionInformationLocation = DEFAULT_INSTITUTION_INFORMATION_LOCATION;
            }

            if(VersionInformationLocation == null)
            {
                VersionInformationLocation = DEFAULT_VERSION_INFORMATION_LOCATION;
            }
        }
    }
}
