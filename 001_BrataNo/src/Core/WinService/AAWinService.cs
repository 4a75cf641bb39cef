/*
 * Sends privileged tasks to a local service over a named pipe, one command per call, and reads
 * back a single text reply. Each public method fills one member of the shared JsonAppCommands
 * object and calls SendMessage. SendMessage serializes the object to JSON, encrypts it with AES
 * under a fixed key, encodes it as Base64 and exchanges lines with the service. The calling method
 * then turns the reply into a bool or an exit code. Only InstallRemoteDesktopPerUser bypasses the
 * service, running msiexec directly in this process.
 */
using Newtonsoft.Json;
using BrataNo.Core.Common.Crypto;
using BrataNo.Core.Common.Wrapper.DataRequest;
using System;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO.Pipes;
using System.IO;
using System.Security.Principal;
using System.Diagnostics;
using System.Security.AccessControl;

namespace BrataNo.Core.WinService
{
    /// <summary>
    /// Client for the local privileged service over the "S2ServicePipe" named pipe. Each call sets
    /// one field on the shared command object and sends it. The object is reset as soon as it is
    /// serialized, whether the exchange then succeeds or not, so instances are not thread safe.
    /// </summary>
    public class AAWinService : IDisposable
    {
        // Custom Exit Codes
        public static int ProcessFailed
        {
            get
            {
                // Returned by the int methods when the reply cannot be parsed, and by
                // StartMsiInstallationProcess for any installer run that fails.
                return -101;
            }
        }

        /// <summary>
        /// At serialization time only the member set by the current call is filled in, because
        /// SendMessage replaces this object once it has been serialized.
        /// </summary>
        JsonAppCommands appCommands = new JsonAppCommands();

        public AAWinService()
        {
        }

        /// <summary>
        /// The service first sends a greeting line. Only if that line is "S2Service" is the command
        /// written as one line, after which lines are read until "Done" and the line after that is
        /// the reply. A different greeting returns the empty string without sending anything.
        /// Connect and pipe exceptions propagate to the caller, because no public method catches
        /// around this call.
        /// </summary>
        string SendMessage(JsonAppCommands appCommands)
        {
            // A new pipe connection is made per message, and it is closed when the call ends.
            using NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "S2ServicePipe", PipeDirection.InOut, PipeOptions.None);
            string svcOut = "";
            string jsonInput = "";

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(JsonAppCommands));
            MemoryStream ms = new MemoryStream();
            ser.WriteObject(ms, appCommands);
            // Reset so the next call does not resend the command flags set for this one, even when
            // this exchange fails.
            this.appCommands = new JsonAppCommands();
            ms.Position = 0;
            StreamReader sr = new StreamReader(ms);
            jsonInput = sr.ReadToEnd();
            sr.Close();
            ms.Close();

            // The UTF-8 JSON bytes are AES-encrypted with a key made from a fixed string's UTF-8
            // bytes, then Base64-encoded so the result fits on one text line.
            string base64EncryptedJson = Convert.ToBase64String(AesCrypto.AesEncrypt(Encoding.UTF8.GetBytes(jsonInput), Encoding.UTF8.GetBytes("PIPE_KEY_PLACEHOLDER")));

            // The stream was just created, so it is not yet connected here, and Connect waits up
            // to 3000 ms before throwing.
            if (!pipeClient.IsConnected)
            {
                pipeClient.Connect(3000);
            }

            StreamReader pipeSr = new StreamReader(pipeClient);
            StreamWriter pipeSw = new StreamWriter(pipeClient);
            // Blocks until the service sends its greeting line.
            string pipeServiceHeader = pipeSr.ReadLine();

            if (pipeServiceHeader == "S2Service")
            {
                try
                {
                    pipeSw.WriteLine(base64EncryptedJson);
                    // Flushing pushes the line out of the writer's buffer before the reads below
                    // wait for the service to answer.
                    pipeSw.Flush();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                try
                {
                    // Skips any lines the service sends before "Done".
                    while (!pipeServiceHeader.Equals("Done"))
                    {
                        pipeServiceHeader = pipeSr.ReadLine();
                    }
                    svcOut = pipeSr.ReadLine();
                    pipeClient.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return svcOut;
        }

        /// <summary>
        /// Returns true whatever the reply, so only an exception from SendMessage signals failure.
        /// </summary>
        public bool SetUpCitrixRegistry()
        {
            bool success = true;
            appCommands.setUpCitrixRegistry = true;
            SendMessage(appCommands);
            return success;

        }

        /// <summary>
        /// Like SetUpCitrixRegistry, this ignores the reply and returns true.
        /// </summary>
        public bool KillAllAuthManSvr()
        {
            bool success = true;
            appCommands.killAllAuthManSvr = true;
            SendMessage(appCommands);
            return success;
          
        }

        public bool SaveBaseUrl(string baseUrl)
        {
            bool success;
            appCommands.saveBaseUrl = baseUrl;
            string result = SendMessage(appCommands);
            // Only the service's "true" gives true; "0" or no reply, when the service did not
            // greet, gives false.
            if (result.Equals("true"))
            {
                success = true;
            }
            else
            {
                success = false;
            }
            return success;
        }

        public int InstallVmware(string filePath)
        {
            int result = 0;
            appCommands.installVmware = filePath;
            string stringResult = SendMessage(appCommands);
            try
            {
                // A non-numeric or empty reply is read as ProcessFailed.
                result = int.Parse(stringResult);
            }
            catch (Exception)
            {
                result = ProcessFailed;
            }
            return result;
        }

        /// <summary>
        /// Uses the same reply handling as InstallVmware, parsing the reply as an exit code and
        /// returning ProcessFailed for anything non-numeric.
        /// </summary>
        public int InstallParallels(string filePath)
        {
            int result = 0;
            appCommands.installParallels = filePath;
            string stringResult = SendMessage(appCommands);
            try
            {
                result = int.Parse(stringResult);
            }
            catch (Exception)
            {
                result = ProcessFailed;
            }
            return result;
        }

        /// <summary>
        /// Parses the reply as an exit code, returning ProcessFailed when it is not a number.
        /// </summary>
        public int InstallPlayer(string filePath)
        {
            int result = 0;
            appCommands.installPlayer = filePath;
            string stringResult = SendMessage(appCommands);
            try
            {
                result = int.Parse(stringResult);
            }
            catch (Exception)
            {
                result = ProcessFailed;
            }
            return result;
        }

        /// <summary>
        /// Parses the reply as an exit code, returning ProcessFailed when it is not a number.
        /// </summary>
        public int UpdatePlayer(string filePath)
        {
            int result = 0;
            appCommands.updatePlayer = filePath;
            string stringResult = SendMessage(appCommands);
            try
            {
                result = int.Parse(stringResult);
            }
            catch (Exception)
            {
                result = ProcessFailed;
            }
            return result;
        }

        public bool GenerateAndSaveGuid()
        {
            bool success = true;
            appCommands.generateAndSaveGuid = true;
            string result = SendMessage(appCommands);
            // False only for the reply "0". Any other reply, including the empty string returned
            // when the greeting is missing, gives true.
            if (result.Equals("true") || !result.Equals("0"))
            {
                success = true;
            }
            else
            {
                success = false;
            }
            return success;
        }

        internal int InstallFilePackage(string packageFolder, string installationFolder)
        {
            int result = 0;
            // A new nested folder object is created for each call before both paths are set on it.
            appCommands.installFilePackage = new JsonFilePackageFolder();
            appCommands.installFilePackage.packageFolder = packageFolder;
            appCommands.installFilePackage.installationFolder = installationFolder;
            string stringResult = SendMessage(appCommands);
            try
            {
                result = int.Parse(stringResult);
            }
            catch (Exception)
            {
                result = ProcessFailed;
            }
            return result;
        }

        internal bool SaveInstitutionIdAndUrl(string institutionId, string baseURL)
        {
            bool success = true;
            appCommands.saveInstitutionIdAndUrl = new JsonInstitutionData();
            appCommands.saveInstitutionIdAndUrl.institutionId = institutionId;
            appCommands.saveInstitutionIdAndUrl.baseUrl = baseURL;
            string result = SendMessage(appCommands);
            // Uses the same rule as GenerateAndSaveGuid, returning false only for the reply "0".
            if (result.Equals("true") || !result.Equals("0"))
            {
                success = true;
            }
            else
            {
                success = false;
            }
            return success;
        }

        internal void UpdateVersion(string version)
        {
            appCommands.updateVersion = version;
            // The reply is ignored, so the only way this call can show an outcome is by throwing.
            SendMessage(appCommands);
        }

        /// <summary>
        /// Parses the reply as an exit code, returning ProcessFailed when it is not a number.
        /// </summary>
        internal int UninstallUpgradeApp()
        {
            int result = 0;
            appCommands.uninstallUpgradeApp = true;
            string stringResult = SendMessage(appCommands);
            try
            {
                result = int.Parse(stringResult);
            }
            catch (Exception)
            {
                result = ProcessFailed;
            }
            return result;
        }

        /// <summary>
        /// Parses the reply as an exit code, returning ProcessFailed when it is not a number.
        /// </summary>
        public int InstallRemoteDesktop(string filePath)
        {
            appCommands.installRemoteDesktop = filePath;
            int result;
            string stringResult = SendMessage(appCommands);
            try
            {
                result = int.Parse(stringResult);
            }
            catch (Exception)
            {
                result = ProcessFailed;
            }
            return result;
        }

        public int InstallRemoteDesktopPerUser(string installerPath)
        {
            // /i installs the package and /qn runs it with no UI. ALLUSERS=2 together with
            // MSIINSTALLPERUSER=1 asks Windows Installer for a per-user install. The path is
            // quoted so that paths with spaces work, and the installer runs with this process's
            // rights rather than through the service.
            return StartMsiInstallationProcess(installerPath, "/i \"" + installerPath + "\" /qn ALLUSERS=2 MSIINSTALLPERUSER=1");
        }

        /// <summary>
        /// Blocks until msiexec exits. Exit codes 0 and 3010, which are Windows Installer's success
        /// and success-with-restart-required codes, are returned as they are. Any other code, and
        /// any exception such as a failed start, gives ProcessFailed.
        /// </summary>
        private int StartMsiInstallationProcess(string installerPath, string arguments)
        {
            try
            {
                using Process MSIInstaller = new Process
                {
                    StartInfo =
                {
                    FileName = "msiexec.exe",
                    Arguments = arguments
                }
                };

                MSIInstaller.Start();
                MSIInstaller.WaitForExit();
                int processResult = MSIInstaller.ExitCode;
                switch (processResult)
                {
                    // These are not error exit codes, we should check for them and return as handled successfully
                    case 0:
                    case 3010:
                        {
                            return processResult;
                        }
                    default:
                        {
                            return ProcessFailed;
                        }
                }
            }
            catch (Exception)
            {
                return ProcessFailed;
            }
        }

        /// <summary>
        /// Has nothing to release, because each SendMessage call disposes its own pipe.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Unlike the other int methods, a non-numeric reply here gives -1 rather than
        /// ProcessFailed.
        /// </summary>
        internal int GenerateAndSavePort(string userSid, int startPort)
        {
            appCommands.generateAndSavePort = new JsonPortData() {userSid = userSid, startPort = startPort };
            int result;
            var stringResult = SendMessage(appCommands);
            try
            {
                result = int.Parse(stringResult);
            }
            catch (Exception)
            {
                result = -1;
            }
            return result;
        }

        public void DeletePortAssociation(string userSid)
        {
            // The reply is ignored.
            appCommands.deletePortAssociation = userSid;
            SendMessage(appCommands);
        }

        public void RefreshPortAssociationAccessTime(string userSid)
        {
            // The reply is ignored, as in DeletePortAssociation.
            appCommands.refreshPortAssociationAccessTime = userSid;
            SendMessage(appCommands);
        }
    }
}
