namespace BrataNo.Core.Configuration.Product
{
    using System;
    using System.Reflection;

    public class ProductInformation
    {
        /// <summary>
        /// Null and -1 mark the cache as not yet filled; CreateBuildVersion tests only the string.
        /// </summary>
        static string AssemblyBuildVersion = null;
        static int AssemblyMajorVersion = -1;
        static int AssemblyMinorVersion = -1;

        public static string ProductName => "JallaTia";
        public static string CompanyName => "Elmerix";

        public static string SoftwareVersion => MajorVersion + "." + MinorVersion;

        public static string MajorVersion
        {
            get
            {
                CreateBuildVersion();
                return AssemblyMajorVersion.ToString();
            }
        }

        public static string MinorVersion
        {
            get
            {
                CreateBuildVersion();
                return AssemblyMinorVersion.ToString();
            }
        }

        public static string BuildVersion
        {
            get
            {
                CreateBuildVersion();
                return AssemblyBuildVersion;
            }
        }

        private static void CreateBuildVersion()
        {
            if (AssemblyBuildVersion == null)
            {
                AssemblyBuildVersion = (Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)[0] as AssemblyFileVersionAttribute).Version;
                // Break it up into Major and Minor part. Use regex express to parse it
                try
                {
                    string strPattern = "[0-9]+";

                    System.Text.RegularExpressions.MatchCollection mCollection = System.Text.RegularExpressions.Regex.Matches(AssemblyBuildVersion, strPattern);
                    if (mCollection.Count > 2)
                    {
                        AssemblyMajorVersion = Int32.Parse(mCollection[0].Value);
                        AssemblyMinorVersion = Int32.Parse(mCollection[1].Value);
                    }
                    
                    if (AssemblyMajorVersion < 0 || AssemblyMinorVersion < 0)
                        throw new ApplicationException("Failed to parse build version string " + AssemblyBuildVersion);
                }
                catch (Exception e)
                {
                    // This also catches the ApplicationException thrown just above and any
                    // overflow from Int32.Parse, and rethrows a single ApplicationException with
                    // the inner message appended.
                    throw new ApplicationException("Failed to parse build version string " + AssemblyBuildVersion + ". Error: " + e.Message);
                }
            }
        }
    }
}
