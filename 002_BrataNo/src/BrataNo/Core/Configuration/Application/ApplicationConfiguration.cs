/*
 * Groups the general and request-socket settings into one serializable configuration, and its
 * Prepare fills in defaults for any part that is missing.
 */
using System;
using System.IO;

using BrataNo.Core.Logger;
using BrataNo.Core.Configuration.Product;

namespace BrataNo.Core.Configuration.Application
{
    [Serializable]
    public class ApplicationConfiguration : Configurable
    {
        public ApplicationConfiguration() { }

        public ApplicationConfiguration(GeneralConfiguration generalConfiguration, RequestSocketConfiguration socketConfiguration)
        {
            GeneralConfiguration = generalConfiguration;
            RequestSocketConfiguration = socketConfiguration;
        }

        /// <summary>
        /// Built on each access, for example C:\ProgramData\&lt;CompanyName&gt;\ with a trailing
        /// separator, so callers can append file names directly.
        /// </summary>
        static public string ProgramDataBaseFolder
        {
            get {
                string dataFolderSSP = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return Path.Combine(dataFolderSSP, ProductInformation.CompanyName) + Path.DirectorySeparatorChar;
            }
        }
        
        public GeneralConfiguration GeneralConfiguration { get; set; }
        public RequestSocketConfiguration RequestSocketConfiguration { get; set; }

        override public void Prepare(ILogger logger)
        {
            // Sections missing from the XML are created first so the Prepare calls below never
            // receive null; each section then supplies its own defaults.
            if (GeneralConfiguration == null)
            {
                GeneralConfiguration = new GeneralConfiguration();
            }

            if (RequestSocketConfiguration == null)
            {
                RequestSocketConfiguration = new RequestSocketConfiguration();
            }

            GeneralConfiguration.Prepare(logger);
            RequestSocketConfiguration.Prepare(logger);
        }
    }
}
