/*
 * Talks to a local service over a named pipe. SendMessage serializes the pending JSON command,
 * encrypts it with AES, sends it as one base64 line and returns the service's one-line reply. One
 * method instead runs Windows Installer locally and reports its exit code. Each method turns the
 * reply into its own result: integer codes fall back to a failure value when they don't parse, and
 * booleans compare against "true" or "0".
 */
using BrataNo.Core.Common.Crypto;
using BrataNo.Core.Common.Wrapper.DataRequest;
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Json;
using System.Text;

namespace BrataNo.Core.WinService
{
    /// <summary>
    /// Client for the local service pipe: each public call sets one field on the pending command,
    /// and a fresh command is started as soon as that one is serialized for sending.
    /// </summary>
    public class AAWinService : IDisposable
    {
        private JsonAppCommands appCommands = new JsonAppCommands();
        /// <summary>
        /// Returned by the integer methods when the reply does not parse and, for the local
        /// install, when msiexec fails or exits with an unlisted code.
        /// </summary>
        public static Int32 ProcessFailed { get { return -101; } }

        /// <summary>
        /// Connects to the pipe on the local machine (server ".") and reads one header line. Only
        /// if it is "S2Service" is the command sent; lines are then discarded until "Done", and the
        /// next line is the reply. With any other header nothing is sent and the empty string is
        /// returned.
        /// </summary>
        private String SendMessage(JsonAppCommands appCommands)
        {

            using NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "S2ServicePipe", PipeDirection.InOut, PipeOptions.None);
            String readLine = "";
            String jsonStr = "";

            DataContractJsonSerializer jsonSer = new DataContractJsonSerializer(typeof(JsonAppCommands));
            MemoryStream stream = new MemoryStream();
            jsonSer.WriteObject(stream, appCommands);
            // Reset so fields set for this call are not sent again with the next command, even
            // when this exchange fails.
            this.appCommands = new JsonAppCommands();
            // Rewind so the reader starts at the beginning of the JSON just written.
            stream.Position = 0;
            StreamReader myStreamReader = new StreamReader(stream);
            jsonStr = myStreamReader.ReadToEnd();
            myStreamReader.Close();
            stream.Close();
            // The AES key is the UTF-8 bytes of a fixed string, and the ciphertext is
            // base64-encoded so it fits on one text line.
            String base64EncryptedJson = Convert.ToBase64String(AesCrypto.AesEncrypt(Encoding.UTF8.GetBytes(jsonStr), Encoding.UTF8.GetBytes("PIPE_KEY_PLACEHOLDER")));

            // Waits up to 3000 ms for the server; a timeout reaches the caller as an exception.
            if (!pipeClient.IsConnected)
                pipeClient.Connect(3000);
            StreamReader sr = new StreamReader(pipeClient);
            StreamWriter sw = new StreamWriter(pipeClient);

            // The server speaks first, and this read blocks until the header line arrives.
            string pipeServiceHeader = sr.ReadLine();
            if (pipeServiceHeader == "S2Service")
            {
                try
                {
                    sw.WriteLine(base64EncryptedJson);
                    // StreamWriter buffers, so without Flush the line would not reach the service
                    // before the reads below.
                    sw.Flush();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                try
                {
                  
                    // Starts from the header already read and skips status lines until one equals
                    // "Done".
                    while (!pipeServiceHeader.Equals("Done"))
                    {
                        pipeServiceHeader = sr.ReadLine();
                    }
                    readLine = sr.ReadLine();
                   
                    // The using declaration also disposes the pipe when the method exits.
                    pipeClient.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
           
            return readLine;
        }
        /// <summary>
        /// The reply is not read, so the result is true whenever SendMessage returns without
        /// throwing.
        /// </summary>
        public Boolean SetUpCitrixRegistry()
        {
            bool response = true;
            appCommands.setUpCitrixRegistry = true;
            SendMessage(appCommands);
            return response;
        }

        /// <summary>
        /// Same as above: true unless SendMessage throws.
        /// </summary>
        public Boolean KillAllAuthManSvr()
        {
            bool response = true;
            appCommands.killAllAuthManSvr = true;
            SendMessage(appCommands);
            return response;
        }

        /// <summary>
        /// Only the service's "true" counts as success; "0" or no reply is a failure.
        /// </summary>
        public Boolean SaveBaseUrl(String baseUrl)
        {
       
            appCommands.saveBaseUrl = baseUrl;
            String readLine = SendMessage(appCommands);
            bool response;
            // The comparison is exact and case-sensitive, so "True" or "true " count as failure.
            if (readLine.Equals("true"))
            {
                response = true;
            }
            else
            {
                response = false;
            }
            return response;
        }

        /// <summary>
        /// A reply that is not an integer, including an empty one, is returned as ProcessFailed.
        /// </summary>
        public Int32 InstallVmware(String filePath)
        {
            Int32 response = 0;
            appCommands.installVmware = filePath;
            String responseStr = SendMessage(appCommands);
            try
            {
                // Int32.Parse accepts surrounding whitespace and a leading sign, so " 5" parses as
                // 5.
                response = Int32.Parse(responseStr);
            }catch(Exception e)
            {
                response = ProcessFailed;
            }
            return response;
        }

        /// <summary>
        /// Reply handling matches the method above: the integer reply, or ProcessFailed (-101) if
        /// it does not parse.
        /// </summary>
        public Int32 InstallParallels(String filePath)
        {
            Int32 response = 0;
            appCommands.installParallels = filePath;
            String responseStr = SendMessage(appCommands);
            try
            {
                response = Int32.Parse(responseStr);
            }
            catch (Exception e)
            {
                response = ProcessFailed;
            }
            return response;
        }

        public Int32 InstallPlayer(String filePath)
        {
            Int32 response = 0;
            appCommands.installPlayer = filePath;
            String responseStr = SendMessage(appCommands);
            try
            {
                response = Int32.Parse(responseStr);
            }
            catch (Exception e)
            {
                response = ProcessFailed;
            }
            return response;
        }
        /// <summary>
        /// Sets a different command field from InstallPlayer but handles the reply the same way.
        /// </summary>
        public Int32 UpdatePlayer(String filePath)
        {
            Int32 response = 0;
            appCommands.updatePlayer = filePath;
            String responseStr = SendMessage(appCommands);
            try
            {
                response = Int32.Parse(responseStr);
            }
            catch (Exception e)
            {
                response = ProcessFailed;
            }
            return response;
        }

        public Boolean GenerateAndSaveGuid()
        {
            bool response = true;
            appCommands.generateAndSaveGuid = true;
            String readLine = SendMessage(appCommands);
            // Only an exact "0" gives false. "true", any other text and the empty reply from a
            // header mismatch all give true, so "1" or "" give true.
            if (readLine.Equals("true") || !readLine.Equals("0"))
            {
                response = true;
            }
            else
            {
                response = false;
            }
            return response;
        }

        internal int InstallFilePackage(string packageFolder, string installationFolder)
        {
            Int32 response = 0;
            // A new nested object is built on each call because SendMessage dropped the previous
            // command along with its nested data.
            appCommands.installFilePackage = new JsonFilePackageFolder();
            appCommands.installFilePackage.packageFolder = packageFolder;
            appCommands.installFilePackage.installationFolder = installationFolder;
            String responseStr = SendMessage(appCommands);
            try
            {
                response = Int32.Parse(responseStr);
            }
            catch (Exception e)
            {
                response = ProcessFailed;
            }
            return response;
        }

        internal bool SaveInstitutionIdAndUrl(String institutionId, String baseURL)
        {
            bool response = true;
            appCommands.saveInstitutionIdAndUrl = new JsonInstitutionData();
            appCommands.saveInstitutionIdAndUrl.institutionId = institutionId;
            appCommands.saveInstitutionIdAndUrl.baseUrl = baseURL;
            string readLine = SendMessage(appCommands);
            // Same rule as GenerateAndSaveGuid: false only for an exact "0".
            if (readLine.Equals("true") || !readLine.Equals("0"))
            {
                response = true;
            }
            else
            {
                response = false;
            }
            return response;
        }

        /// <summary>
        /// The reply is ignored and nothing is returned.
        /// </summary>
        internal void UpdateVersion(string version)
        {
            appCommands.updateVersion = version;
            SendMessage(appCommands);
        }

        internal int UninstallUpgradeApp()
        {
            Int32 response = 0;
            appCommands.uninstallUpgradeApp = true;
            String responseStr = SendMessage(appCommands);
            try
            {
                response = Int32.Parse(responseStr);
            }
            catch (Exception e)
            {
                response = ProcessFailed;
            }
            return response;
        }

        /// <summary>
        /// Sends the installer path to the service. InstallRemoteDesktopPerUser instead runs the
        /// installer locally under this process's user.
        /// </summary>
        public int InstallRemoteDesktop(String filePath)
        {
            appCommands.installRemoteDesktop = filePath;
            int response;
            String responseStr = SendMessage(appCommands);
            try
            {
                response = Int32.Parse(responseStr);
            }
            catch (Exception e)
            {
                response = ProcessFailed;
            }
            return response;
        }
        public int InstallRemoteDesktopPerUser(String installerPath)
        {
            // In these Windows Installer arguments, /i installs the quoted package, /qn hides all
            // UI, and ALLUSERS=2 with MSIINSTALLPERUSER=1 requests a per-user installation.
            return StartMsiInstallationProcess(installerPath, "/i \"" + installerPath + "\"" + " /qn ALLUSERS=2 MSIINSTALLPERUSER=1");
        }
        /// <summary>
        /// Waits for msiexec to finish. Exit codes 0 and 3010 (Windows Installer's success with a
        /// restart required) are passed through; any other code, or an exception while starting,
        /// gives ProcessFailed.
        /// </summary>
        int StartMsiInstallationProcess(string installerPath, string arguments)
        {
            try
            {

                using System.Diagnostics.Process msiInstaller = new System.Diagnostics.Process()
                {
                    StartInfo = { FileName = "msiexec.exe", 
                                 Arguments = arguments}
                };

                msiInstaller.Start();
                msiInstaller.WaitForExit();
                int processResult = msiInstaller.ExitCode;
                switch (processResult)
                {
                    case 0:
                    case 3010:
                        return processResult;
                }
                return ProcessFailed;
            }
            catch (Exception e) {
                return ProcessFailed;
            }
        }

        /// <summary>
        /// Nothing is held between calls: each SendMessage call creates the pipe and disposes it.
        /// </summary>
        public void Dispose()
        {
        }
        /// <summary>
        /// Unlike the other integer methods, an unparsable reply gives -1 here, not ProcessFailed.
        /// </summary>
        internal int GenerateAndSavePort(string userSid, int startPort)
        {
            appCommands.generateAndSavePort = new JsonPortData() { userSid = userSid, startPort = startPort};
            Int32 response;
            String responseStr = SendMessage(appCommands);
            try
            {
                response = Int32.Parse(responseStr);
            }
            catch (Exception e)
            {
                response = -1;
            }
            return response;
        }
        /// <summary>
        /// The reply is ignored; only an exception from SendMessage signals failure.
        /// </summary>
        public void DeletePortAssociation(String userSid)
        {
            appCommands.deletePortAssociation = userSid;
            SendMessage(appCommands);
            
        }
        public void RefreshPortAssociationAccessTime(String userSid)
        {
            appCommands.refreshPortAssociationAccessTime = userSid;
            SendMessage(appCommands);
        }
    }
}
