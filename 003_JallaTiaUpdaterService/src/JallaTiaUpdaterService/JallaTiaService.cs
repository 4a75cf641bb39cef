using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Pipes;
using JallaTiaUpdaterService.Common;
using JallaTiaUpdaterService.Contract;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using JallaTiaUpdaterService.Utilities.Http;
using BrataNo.Core.Common.Crypto;
using BrataNo.Core.Common.Wrapper.DataRequest;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace JallaTiaUpdaterService
{
    public class JallaTiaService : ServiceBase
    {
        private UpdaterContractService _updaterContractService;
        private Thread serverThread;
        private const string SetUpCitrixRegistry = "SetUpCitrixRegistry";
        private const string KillAllAuthManSvr = "KillAllAuthManSvr";
        private const string SaveBaseUrl = "SaveBaseUrl";
        private const string InstallVmware = "InstallVmware";
        private const string InstallParallels = "InstallParallels";
        private const string InstallPlayer = "InstallPlayer";
        private const string UpdatePlayer = "UpdatePlayer";
        private const string GenerateAndSaveGuid = "GenerateAndSaveGuid";
        private const string InstallFilePackage = "InstallFilePackage";
        private const string SaveInstitutionIdAndUrl = "SaveInstitutionIdAndUrl";
        private const string UpdateVersion = "UpdateVersion";
        private const string UninstallUpgradeApp = "UninstallUpgradeApp";
        private const string InstallRemoteDesktop = "InstallRemoteDesktop";
        private IContainer components;

        public JallaTiaService()
        {
            InitializeComponent();
            InitializeService();
        }

        private void InitializeService()
        {
            EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Initializing JallaTia updater service.", EventLogEntryType.Information);
            
            _updaterContractService = new UpdaterContractService();
            _updaterContractService.SetupDefenderExclusionWin10();
        }

        [DllImport("kernel32.dll", EntryPoint = "GetNamedPipeClientProcessId", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetNamedPipeClientProcessId(IntPtr Pipe, out uint ClientProcessId);

        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int StructSize;
            public string FilePath;
            public IntPtr FileHandle;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustData
        {
            public int StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public int UiChoice;
            public int RevocationChecks;
            public int UnionChoice;
            public IntPtr FileInfo;
            public int StateAction;
            public IntPtr StateData;
            public string UrlReference;
            public int ProvFlags;
            public int UiContext;
            public IntPtr SignatureSettings;
        }

        /// <summary>
        /// Authenticode check by Windows: the file's signature must match its content and its
        /// certificate must chain to a trusted root. No UI is shown and revocation is not checked.
        /// </summary>
        private static bool IsSignatureTrusted(string fileName)
        {
            var fileInfo = new WinTrustFileInfo { StructSize = Marshal.SizeOf(typeof(WinTrustFileInfo)), FilePath = fileName };
            IntPtr fileInfoPointer = Marshal.AllocHGlobal(fileInfo.StructSize);
            Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
            try
            {
                // WTD_UI_NONE = 2, WTD_REVOKE_NONE = 0, WTD_CHOICE_FILE = 1
                var trustData = new WinTrustData { StructSize = Marshal.SizeOf(typeof(WinTrustData)), UiChoice = 2, UnionChoice = 1, FileInfo = fileInfoPointer };
                // INVALID_HANDLE_VALUE: there is no interactive user to ask.
                return WinVerifyTrust(new IntPtr(-1), WintrustActionGenericVerifyV2, ref trustData) == 0;
            }
            finally
            {
                Marshal.DestroyStructure(fileInfoPointer, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(fileInfoPointer);
            }
        }

        public static uint GetNamedPipeClientProcID(NamedPipeServerStream pipeServer)
        {
            uint clientPID;
            try
            {
                GetNamedPipeClientProcessId(pipeServer.SafePipeHandle.DangerousGetHandle(), out clientPID);
            }
            catch
            {
                clientPID = 0;
            }

            return clientPID;
        }

        private PipeSecurity CreateSystemIOPipeSecurity()
        { 
            PipeSecurity pipeSecurity = new PipeSecurity();
            // Allow authenticated users to read and write to the pipe
            SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
            pipeSecurity.SetAccessRule(new PipeAccessRule(securityIdentifier, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));

            // Allow the Owner (creator) of the pipe instances to have full control over the pipe
            pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
            return pipeSecurity;
        }

        protected void ServerThreadMethod()
        {
            NamedPipeServerStream namedPipeServer = null;
            StreamReader streamReader = null;
            StreamWriter streamWriter = null;
            while (true)
            {
                PipeSecurity pipeSecurity = CreateSystemIOPipeSecurity();

                namedPipeServer = new NamedPipeServerStream("S2ServicePipe", 
                                            PipeDirection.InOut, 
                                            1,
                                            PipeTransmissionMode.Message,
                                            PipeOptions.Asynchronous, 
                                            16384, 
                                            1024, 
                                            pipeSecurity, 
                                            HandleInheritability.Inheritable);

                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Pipe Created", EventLogEntryType.Information);
                streamReader = new StreamReader(namedPipeServer);
                streamWriter = new StreamWriter(namedPipeServer);
                try
                {
                    namedPipeServer.WaitForConnection();
                    var processId = GetNamedPipeClientProcID(namedPipeServer);
                    using Process clientProcess = Process.GetProcessById((int)processId);
                    var imagePath = clientProcess.MainModule.FileName;
                    EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Received from " + imagePath, EventLogEntryType.Information);
                    string jallaTiaImagePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) +
                                                   "\\Elmerix\\JallaTia\\JallaTia.exe";
                    string jallaTiaUpdaterImagePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) +
                                                   "\\Elmerix\\JallaTia\\JallaTiaUpdater.exe";
                    if (imagePath.Equals(jallaTiaImagePath) || imagePath.Equals(jallaTiaUpdaterImagePath))
                    {
                        streamWriter.WriteLine("S2Service");
                        streamWriter.Flush();

                        string message = streamReader.ReadLine();

                        string response = Parse(message).GetAwaiter().GetResult();
                        streamWriter.WriteLine("Done");
                        streamWriter.Flush();
                        streamWriter.WriteLine(response);
                        streamWriter.Flush();
                        streamWriter.Close();
                        streamReader.Close();
                    }
                    else
                    {
                        EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Pipe broken. Bad protocol.", EventLogEntryType.Error);
                    }

                }
                catch (Exception e)
                {
                    // Catch the IOException that is raised if the pipe is broken or disconnected.
                    EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "JallaTia updater service exception: " + e.ToString(), EventLogEntryType.Warning);
                }
                finally
                {
                    try
                    {
                        // Important: The Disconnect method should never be used for synchronous pipes.
                        // https://docs.microsoft.com/en-us/dotnet/api/system.io.pipes.pipestream.disconnect?view=netframework-4.7.2#System_IO_Pipes_PipeStream_Disconnect
                        if(namedPipeServer.IsConnected)
                            namedPipeServer.Disconnect();
                        namedPipeServer.Close();
                        namedPipeServer.Dispose();
                        EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Pipe Closed", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Service finally exception: " + e.ToString(), EventLogEntryType.Warning);
                    }
                }
                namedPipeServer = null;
                streamReader = null;
                streamWriter = null;
            }
        }

        //this method makes sure that the number of params passed to any method is exactly as expected
        private bool ValidateNumOfParams(string[] elements, int numOfParams)
        {
            bool isValid = true;
            if (elements.Length != numOfParams + 1)
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Wrong arguments. Expected " + numOfParams + ". Received " + (elements.Length - 1) + ". Function name: " + elements[0], EventLogEntryType.Error);
                isValid = false;
            }
            return isValid;
        }

        async Task<bool> IsFileValid(string fileName)
        {
            EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Verifying file for installation: " + fileName, EventLogEntryType.Information);
            
            var hash = GetMd5Hash(fileName);
            try
            {
                if (!string.IsNullOrEmpty(hash))
                {
                    var hubHttpClient = new HubHttpClient();
                    var thumbprintFromHub = await hubHttpClient.RetrieveThumbprintForFile(hash);

                    if (!string.IsNullOrEmpty(thumbprintFromHub))
                    {
                        return IsAssemblyThumbprintValid(fileName, thumbprintFromHub);
                    }
                }

                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "File could not be verified", EventLogEntryType.Error);
                return false;
            }
            catch(Exception e)
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "An exception occured while trying to verify file: " + e, EventLogEntryType.Error);
                return false;
            }
        }

        string GetThumbprintOfFile(string fileName)
        {
            EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Extracting thumbprint of the file", EventLogEntryType.Information);

            if (!IsSignatureTrusted(fileName))
            {
                throw new CryptographicException("The signature of the file is not valid or not trusted: " + fileName);
            }
            X509Certificate signer = X509Certificate.CreateFromSignedFile(fileName);
            X509Certificate2 signerCert = new X509Certificate2(signer.Handle);

            // .net returns Thumbprint in all upper case, but hub sends it all lower case
            var thumbprintFromFile = signerCert.Thumbprint.ToLowerInvariant();
            EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Successfully extracted thumbprint: " + thumbprintFromFile, EventLogEntryType.Information);
            return thumbprintFromFile;
        }

        bool IsAssemblyThumbprintValid(string fileName, string thumbprint)
        {
            EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Verifying signature of the file", EventLogEntryType.Information);
           
            try
            {
                var thumbprintFromFile = GetThumbprintOfFile(fileName);

                if (thumbprint.Equals(thumbprintFromFile))
                {
                    EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Signature verification passed. The file is signed with correct certificate.", EventLogEntryType.Information);
                    return true;
                }
                else
                {
                    EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Signature verification failed. The file is not signed with correct certificate certificate.", EventLogEntryType.Error);
                    return false;
                }

            }
            catch (CryptographicException e)
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "An exception occured while verifying signature of file: " + e, EventLogEntryType.Error);
                return false;
            }
            
        }
        string GetMd5Hash(string fileName)
        {
            try
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Extracting MD5 Hash of file: " + fileName, EventLogEntryType.Information);
                
                string hash = null;
                using (var md5 = MD5.Create())
                    using (var stream = File.OpenRead(fileName))
                    {
                        hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                        EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Successfully extracted MD5 hash of the file. MD5 Hash: " + hash, EventLogEntryType.Information);
                    }
                return hash;
            }
            catch(Exception e)
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "An exception occured while extracting MD5 Hash of file: " + e, EventLogEntryType.Error);
                return null;
            }
        }

        private async Task<string> VerifyAndInstallFile(Func<string, int> installFile, string fileName)
        {
            if(await IsFileValid(fileName))
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "File verification successful, installing the file: " + fileName, EventLogEntryType.Information);
                return installFile(fileName).ToString();
            }
            else
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "File verification failed, cannot install the file: " + fileName, EventLogEntryType.Error);
                return ((int)UpdaterContractService.ErrorCode.FileVerificationFailed).ToString();
            }
        }


        private String CopyFileToSecureLocation(String path)
        {
            string file = "";
            try
            {
                String directory = Environment.GetEnvironmentVariable("Temp") + "\\elmerix";
                Directory.CreateDirectory(directory);
                DirectoryInfo di = new DirectoryInfo(directory);

                foreach (FileInfo oldFile in di.GetFiles())
                {
                    oldFile.Delete();
                }
                foreach (DirectoryInfo dir in di.GetDirectories())
                {
                    dir.Delete(true);
                }

                String destFileName = Path.GetFileName(path);
                
                File.Copy(path, Path.Combine(directory, destFileName), true);
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Secure file copy finished", EventLogEntryType.Information);
                file = Path.Combine(directory, destFileName);
            }
            catch (Exception e)
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Secure file copy error: " + e.Message, EventLogEntryType.Error);
                file = "";
            }
            
            return file;
        }

        async Task<string> Parse(string pMessage)
        {
            string response = "0";

            if (!string.IsNullOrEmpty(pMessage))
            {
                var key = Encoding.UTF8.GetBytes("PIPE_KEY_PLACEHOLDER");
                var decrypted = AesCrypto.AesDecrypt(Convert.FromBase64String(pMessage), key);
                var json = Encoding.UTF8.GetString(decrypted);

                MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(JsonAppCommands));
                var appCommands = (JsonAppCommands)deserializer.ReadObject(ms);

                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Received and parsing pipe message: " + json, EventLogEntryType.Information);
                UpdaterContractService updaterContractService = new UpdaterContractService();

                if (appCommands.setUpCitrixRegistry)
                {
                    if (updaterContractService.SetUpCitrixRegistry())
                        response = "true";
                }

                if (appCommands.killAllAuthManSvr)
                {
                    if (updaterContractService.KillAllAuthManSvr())
                        response = "true";
                }

                if (appCommands.saveBaseUrl != null)
                {
                    if (updaterContractService.SaveBaseUrl(appCommands.saveBaseUrl))
                        response = "true";
                }

                if (appCommands.installVmware != null)
                {
                    String path = CopyFileToSecureLocation(appCommands.installVmware);
                    response = await VerifyAndInstallFile(updaterContractService.InstallVmware, path);
                }

                if (appCommands.installParallels != null)
                {
                    String path = CopyFileToSecureLocation(appCommands.installParallels);
                    response = await VerifyAndInstallFile(updaterContractService.InstallParallels, path);
                }

                if (appCommands.installPlayer != null)
                {
                    String path = CopyFileToSecureLocation(appCommands.installPlayer);
                    response = await VerifyAndInstallFile(updaterContractService.InstallPlayer, path);
                }

                if (appCommands.updatePlayer != null)
                {
                    String path = CopyFileToSecureLocation(appCommands.updatePlayer);
                    response = await VerifyAndInstallFile(updaterContractService.UpdatePlayer, path);
                }

                if (appCommands.installRemoteDesktop != null)
                {
                    String path = CopyFileToSecureLocation(appCommands.installRemoteDesktop);
                    response = await VerifyAndInstallFile(updaterContractService.InstallRemoteDesktop, path);
                }    

                if (appCommands.generateAndSaveGuid)
                {
                    if (updaterContractService.GenerateAndSaveGuid())
                        response = "true";
                }

                if (appCommands.installFilePackage != null)
                {

                    if (appCommands.installFilePackage.packageFolder != null && appCommands.installFilePackage.installationFolder != null)
                        response = updaterContractService.InstallFilePackage(appCommands.installFilePackage.packageFolder, appCommands.installFilePackage.installationFolder).ToString();
                }

                if (appCommands.saveInstitutionIdAndUrl != null)
                {
                    if (appCommands.saveInstitutionIdAndUrl.institutionId != null && appCommands.saveInstitutionIdAndUrl.baseUrl != null)
                    {
                        if (updaterContractService.SaveInstitutionIdAndUrl(appCommands.saveInstitutionIdAndUrl.institutionId, appCommands.saveInstitutionIdAndUrl.baseUrl))
                            response = "true";
                    }
                }

                if(appCommands.updateVersion != null)
                {
                    updaterContractService.UpdateVersion(appCommands.updateVersion);
                    response = "1";
                }

                if(appCommands.uninstallUpgradeApp == true)
                {
                    response = updaterContractService.UninstallUpgradeApp().ToString();
                }

                if (appCommands.generateAndSavePort != null)
                {
                    response = updaterContractService.GenerateAndSavePort(appCommands.generateAndSavePort.userSid, appCommands.generateAndSavePort.startPort).ToString();
                }

                if (appCommands.deletePortAssociation != null)
                {
                    updaterContractService.DeletePortAssociation(appCommands.deletePortAssociation);
                }                
                
                if (appCommands.refreshPortAssociationAccessTime != null)
                {
                    updaterContractService.RefreshPortAssociationAccessTime(appCommands.refreshPortAssociationAccessTime);
                }
            }
            else
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Pipe protocol parsing requested, but no message received!", EventLogEntryType.Error);
            }

            return response;
        }

        protected override void OnStart(string[] args)
        {
            EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Starting JallaTia updater service thred. ", EventLogEntryType.Information);
            serverThread = new Thread(new ThreadStart(ServerThreadMethod));
            serverThread.Start();
        }

        protected override void OnStop()
        {
            serverThread.Abort();
            EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Stopping JallaTia updater service.", EventLogEntryType.Information);
        }

        private class ReadFileToStream
        {
            private string fn;
            private StreamString ss;

            // Constructor for the ReadFileToStream class,
            // sets the filename and the stream that will be read
            // from...
            public ReadFileToStream(StreamString str, string filename)
            {
                fn = filename;
                ss = str;
            }

            // Reads a file from disk to a stream...
            public void Start()
            {
                string text = File.ReadAllText(fn);
                ss.WriteString(text);
            }
        }

        private class StreamString
        {
            private Stream ioStream;
            private UnicodeEncoding streamEncoding;

            public StreamString(Stream ioStream)
            {
                this.ioStream = ioStream;
                streamEncoding = new UnicodeEncoding();
            }

            public int WriteString(string outString)
            {
                byte[] outBuffer = streamEncoding.GetBytes(outString);
                int len = outBuffer.Length;

                if (len > UInt16.MaxValue)
                {
                    len = UInt16.MaxValue;
                }
                ioStream.WriteByte((byte)(len / 256));
                ioStream.WriteByte((byte)(len & 255));
                ioStream.Write(outBuffer, 0, len);
                ioStream.Flush();

                return outBuffer.Length + 2;
            }

            public string ReadString()
            {
                int len = 0;

                len = ioStream.ReadByte() * 256;
                len += ioStream.ReadByte();
                byte[] inBuffer = new byte[len];
                ioStream.Read(inBuffer, 0, len);
                return streamEncoding.GetString(inBuffer);
            }
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "JallaTiaService";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
