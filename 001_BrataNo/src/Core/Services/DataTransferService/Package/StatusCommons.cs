/*
 * Holds the install status codes that PackageManager returns and DataTransferService compares
 * against.
 */
namespace BrataNo.Core.Services.DataTransferService.Package
{
    public abstract class StatusCommons
    {
        protected StatusCommons()
        { }

        public static readonly int INVALID_STATUS = -101;
        public static readonly int FATAL_STATUS = -1;
        public static readonly int VALID_STATUS = 1;
    }
}
