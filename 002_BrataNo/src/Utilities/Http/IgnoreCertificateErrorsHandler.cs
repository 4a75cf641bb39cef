/*
 * Lets a registry setting turn off server certificate checks for the process by attaching a
 * ServicePointManager callback that accepts every certificate. The setting is re-read on each add
 * and remove call, and any non-empty value other than "0" turns it on.
 */
using BrataNo.Core.Common.RegistryAccess;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Utilities.Http
{
    public static class IgnoreCertificateErrorsHandler
    {
        public static void AddServerCertificateValidationCallback()
        {
            if (IgnoreCertificateErrors())
            {
                ServicePointManager.ServerCertificateValidationCallback += IgnoreValidateCertificateErrors;
            }
        }

        /// <summary>
        /// Acts only if the setting reads as on at this moment, so if it was switched off after the
        /// add, the callback stays attached. When the body runs, the null assignment also clears
        /// any other validation callbacks in the process.
        /// </summary>
        public static void RemoveServerCertificateValidationCallback()
        {
            if (IgnoreCertificateErrors())
            {
                ServicePointManager.ServerCertificateValidationCallback -= IgnoreValidateCertificateErrors;
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }

        private static bool IgnoreCertificateErrors()
        {
            bool ignore = false;
            string value = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.IgnoreCertificateErrors);
            if (!string.IsNullOrEmpty(value) && !value.Equals("0"))
            {
                ignore = true;
            }
            return ignore;
        }

        private static bool IgnoreValidateCertificateErrors(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Attached only while the option is on: every certificate is accepted, errors or not.
            return true;
        }
    }
}
