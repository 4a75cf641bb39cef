extern alias client;
extern alias service;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using client::BrataNo.Core.Common.CommonTypes.SessionValidation;
using client::BrataNo.Core.Common.CommonTypes.Versioning;
using client::BrataNo.Core.Common.Wrapper.DataRequest;
using client::BrataNo.Core.Configuration.Factory;
using client::BrataNo.Core.Configuration.Folders;
using client::BrataNo.Core.Configuration.Language;
using client::BrataNo.Core.Services;
using client::BrataNo.Core.Services.DataRequestService;
using client::BrataNo.Core.Services.DataTransferService;
using client::BrataNo.Core.Services.VerificationService;
using client::BrataNo.Core.WinService;
using client::BrataNo.Core.Wvd.Resources;
using client::Utilities.MessageDownloader;
using Microsoft.Win32;
using Xunit;

namespace BrataNo.Tests
{
    /// <summary>
    /// The client's start-up, request intake, session validation and transfer jobs, through the
    /// services as Program.Main creates them. WPF and the logon SID do not run here, nor the service's
    /// message-mode pipe: a plain pipe hands its command to JallaTiaService.Parse.
    /// </summary>
    public class ClientTests
    {
        public ClientTests()
        {
            TestEnvironment.SetElmerixValue("MessageFormat", "json");
            TestEnvironment.SetElmerixValue("InstitutionId", "inst-1");
            TestEnvironment.SetElmerixValue("BaseUrl", HubStandIn.Address + "/hub/");
            TestEnvironment.SetElmerixValue("Version", "1.0.0");
        }

        private static IRequestService RequestService()
        {
            return ClientServices.Create(new DataRequestServiceFactory(ClientServices.Configuration, ClientServices.Logger));
        }

        [Fact]
        public void StartupLoadsTheConfigurationFileAndEveryLanguageText()
        {
            Assert.NotNull(ClientServices.Configuration);
            Assert.True(File.Exists(ApplicationFolders.ConfigurationFilePath));

            LanguageData language = ConfigurationFactory.CreateLanguageData(null, ClientServices.Logger);

            Assert.Equal("Close", language.CloseButton);
            var texts = typeof(LanguageData).GetProperties().Where(p => p.PropertyType == typeof(string)).ToList();
            Assert.Equal(96, texts.Count);
            Assert.All(texts, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(language)), p.Name));
        }

        [Fact]
        public void EachRequestTypeIsDecryptedAndDispatchedToItsEvent()
        {
            var requests = RequestService();
            var raised = new List<string>();
            requests.ValidateRequestReceived += (s, e) => raised.Add("validate " + e.RequestData.RequestBody.Parameters.SessionId);
            requests.LocalLaunchRequestReceived += (s, e) => raised.Add("local " + e.RequestData.RequestBody.Parameters.LaunchExe);
            requests.SccmLaunchRequestReceived += (s, e) => raised.Add("sccm " + e.RequestData.RequestBody.Parameters.ApplicationId);
            requests.ProtocolLaunchRequestReceived += (s, e) => raised.Add("protocol " + e.RequestData.RequestBody.Parameters.Message);
            requests.ParallelsRdpLaunchRequestReceived += (s, e) => raised.Add("parallels " + e.RequestData.RequestBody.Parameters.tsClientParams);
            requests.RemoteDesktopRdpLaunchRequestReceived += (s, e) => raised.Add("wvd");
            requests.CitrixLaunchRequestReceived += (s, e) => raised.Add("citrix " + e.RequestData.RequestBody.Parameters.ResourceName);
            requests.VirtualLaunchRequestReceived += (s, e) => raised.Add("jukebox " + e.RequestData.RequestBody.Parameters.LicenseGuid);
            requests.RetrieveMessageRequestReceived += (s, e) => raised.Add("message " + e.RequestData.RequestBody.Parameters.MessageId);
            requests.UnknownMessageFormatReceived += (s, e) => raised.Add("unknown");

            foreach (string request in new[]
            {
                ClientServices.Request("validate", "", "{\"session-id\":\"session-1\",\"return-url\":\"http://127.0.0.1:1/hub/validate\"}"),
                ClientServices.Request("application-launch", "local", "{\"launch-exe\":\"/bin/true\"}"),
                ClientServices.Request("application-launch", "sccm", "{\"application-id\":\"app-7\"}"),
                ClientServices.Request("application-launch", "protocol", "{\"message\":\"vmware-view://desktop\",\"product\":\"vmware-view\"}"),
                ClientServices.Request("application-launch", "parallels-rdp-win", "{\"tsclient-params\":\"-s host\"}"),
                ClientServices.Request("application-launch", "microsoft-wvd", "{}"),
                ClientServices.Request("application-launch", "citrix-resource", "{\"resource_name\":\"Notepad\"}"),
                ClientServices.Request("application-launch", "jukebox", "{\"license-guid\":\"license-1\"}"),
                ClientServices.Request("retrieve-message", "", "{\"message-id\":\"message-1\"}"),
                ClientServices.Request("application-launch", "local", "{\"launch-exe\":\"/bin/true\"}", "xml"),
                "not json",
            })
            {
                requests.ProcessRetrievedMessage(ClientServices.Encrypt(request));
            }

            Assert.Equal(new[]
            {
                "validate session-1", "local /bin/true", "sccm app-7", "protocol vmware-view://desktop", "parallels -s host", "wvd",
                "citrix Notepad", "jukebox license-1", "message message-1", "unknown", "unknown",
            }, raised);
        }

        /// <summary>
        /// A request from the command line or the UDP monitor ends in "username:&lt;logon SID&gt;&lt;EOF&gt;";
        /// only one for this logon session is processed (Mono has no logon SID: it is empty here),
        /// and one without the user marker before the end marker is dropped.
        /// </summary>
        [Fact]
        public void ManualRequestIsProcessedOnlyForThisLogonSession()
        {
            var requests = RequestService();
            var raised = new List<string>();
            requests.LocalLaunchRequestReceived += (s, e) => raised.Add(e.RequestData.RequestBody.Parameters.LaunchExe);
            string request = ClientServices.Encrypt(ClientServices.Request("application-launch", "local", "{\"launch-exe\":\"/bin/true\"}"));

            requests.ProcessManualRequest(request + "username:S-1-5-5-0-999<EOF>");
            requests.ProcessManualRequest(request + "username:<EOF>");
            requests.ProcessManualRequest(request + "<EOF>username:");
            requests.ProcessManualRequest("request<EOF>");

            Assert.Equal(new[] { "/bin/true" }, raised);
        }

        /// <summary>
        /// One exchange of the service's pipe protocol, the command carried out by JallaTiaService.Parse.
        /// </summary>
        private static Task AnswerOneServiceCommand()
        {
            var service = new service::JallaTiaUpdaterService.JallaTiaService();
            MethodInfo parse = service.GetType().GetMethod("Parse", BindingFlags.NonPublic | BindingFlags.Instance);
            var server = new NamedPipeServerStream("S2ServicePipe", PipeDirection.InOut, 1);
            return Task.Run(async () =>
            {
                using (server)
                {
                    server.WaitForConnection();
                    var writer = new StreamWriter(server) { AutoFlush = true };
                    writer.WriteLine("S2Service");
                    string response = await (Task<string>)parse.Invoke(service, new object[] { new StreamReader(server).ReadLine() });
                    writer.WriteLine("Done");
                    writer.WriteLine(response);
                }
            });
        }

        [Fact]
        public async Task SessionIsValidatedWithTheHubsConfigurationAndRefusedForAnUnknownSession()
        {
            var requests = RequestService();
            var verification = ClientServices.Create(new VerificationServiceFactory(ClientServices.Configuration, ClientServices.Logger));
            verification.SessionValidated += (s, e) => requests.SendValidationData(e.ValidationUri, e.ValidationData);
            var configuration = new TaskCompletionSource<JsonValidationConfigurationResponse>();
            requests.ValidationConfigurationAquired += (s, e) => configuration.TrySetResult(e.ValidationConfigurationReponse);
            string configurationUrl = HubStandIn.Address + "/hub/validation-configuration";

            await requests.GetValidationConfiguration(configurationUrl);
            var exes = ClientServices.Await(configuration).ResponseData.AdditionalInfo.LocalApplications.FullpathExes.ToList();

            using (var windows = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion"))
            {
                windows.DeleteValue("S2WindowsId", false);
            }
            Task servicePipe = AnswerOneServiceCommand();
            var sent = new TaskCompletionSource<SessionValidationEventArgs>();
            requests.ValidationDataSent += (s, e) => sent.TrySetResult(e);
            Assert.True(verification.ValidateSession("session-1", HubStandIn.Address + "/hub/validate", configurationUrl, exes, null, null, null));
            var data = ClientServices.Await(sent).ValidationData.ClientActionResponse.JsonValidationData;
            Assert.True(servicePipe.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(Guid.TryParse(data.JsonDeviceInfo.DeviceId, out _));
            Assert.Equal("session-1", data.SessionId);
            Assert.Equal(Environment.MachineName, data.JsonDeviceInfo.DeviceName);
            Assert.Equal(new[] { "/bin/sh" }, data.JsonAdditionalInfo.LocalApplications.FullpathExes);

            var refused = new TaskCompletionSource<bool>();
            requests.DataRequestError += (s, e) => refused.TrySetResult(true);
            verification.ValidateSession("session-unknown", HubStandIn.Address + "/hub/validate", configurationUrl, exes, null, null, null);
            Assert.True(ClientServices.Await(refused));

            TestEnvironment.SetElmerixValue("BaseUrl", null);
            var failed = new TaskCompletionSource<SessionValidationEventArgs>();
            verification.SessionValidationError += (s, e) => failed.TrySetResult(e);
            Assert.False(verification.ValidateSession("session-1", "", configurationUrl, exes, null, null, null));
            Assert.Null(ClientServices.Await(failed).ValidationUri);
        }

        [Fact]
        public void ACommandThatDidNotReachTheServiceIsNotSentAgainWithTheNextOne()
        {
            var service = new AAWinService();
            Assert.ThrowsAny<Exception>(() => service.SaveBaseUrl("http://127.0.0.1:1/stale/"));

            Task servicePipe = AnswerOneServiceCommand();
            Assert.True(service.GenerateAndSaveGuid());
            Assert.True(servicePipe.Wait(TimeSpan.FromSeconds(5)));

            Assert.Equal(HubStandIn.Address + "/hub/", Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Elmerix", "BaseUrl", null));
        }

        [Fact]
        public void FileLoggerKeepsTheEntriesOfConcurrentCallers()
        {
            string file = Path.Combine(TestEnvironment.NewFolder("file-logger"), "client.log");
            var logger = new client::BrataNo.Core.Logger.WindowsLogger.FileLogger(file);

            Parallel.For(0, 200, i => logger.LogInformation(this, "entry " + i));

            Assert.Equal(200, File.ReadAllLines(file).Length);
        }

        [Fact]
        public void WvdSubscriptionsPrintWithoutTenantsOrResources()
        {
            Assert.EndsWith(", ", new Subscriptions { TenantCollection = new List<TenantCollection>() }.ToString());
            Assert.EndsWith(", ", new TenantCollection().ToString());
        }

        [Fact]
        public void VersioningDataComeFromTheInstitutionsHubOrAreIgnoredWithoutInstitution()
        {
            var requests = RequestService();
            var aquired = new TaskCompletionSource<VersioningDataAquiredEventArgs>();
            requests.VersioningDataAquired += (s, e) => aquired.TrySetResult(e);
            TestEnvironment.SetElmerixValue("BaseUrl", null);

            requests.GetVersioningData(false);
            var result = ClientServices.Await(aquired);
            Assert.Equal(VersioningDataAquiredStatus.Success, result.Status);
            Assert.Equal("9.1.0", result.VersioningData.ResponseData.Cloudpaging.MinimumVersion);
            Assert.Equal(HubStandIn.Address + "/files/player.msi", result.VersioningData.ResponseData.Cloudpaging.Links.Link64);

            TestEnvironment.SetElmerixValue("InstitutionId", null);
            aquired = new TaskCompletionSource<VersioningDataAquiredEventArgs>();
            requests.GetVersioningData(false);
            Assert.Equal(VersioningDataAquiredStatus.IgnoreFailure, ClientServices.Await(aquired).Status);
        }

        [Fact]
        public void RetrievedMessageIsDownloadedFromTheHubAndDispatched()
        {
            var requests = RequestService();
            var downloader = new MessageDownloader(ClientServices.Configuration, ClientServices.Logger);
            downloader.MessageDownloadSuccess += (s, message) => requests.ProcessRetrievedMessage(message);
            var launched = new TaskCompletionSource<string>();
            requests.LocalLaunchRequestReceived += (s, e) => launched.TrySetResult(e.RequestData.RequestBody.Parameters.LaunchExe);
            var request = new JsonRetrieveMessageRequest
            {
                RequestBody = new JsonRetrieveMessageRequestBody
                {
                    Parameters = new JsonRetrieveMessageParameters { MessageId = "message-1", RequestUrl = HubStandIn.Address + "/hub/get-request-message" }
                }
            };

            downloader.DownloadMessage(request);

            Assert.Equal("/bin/true", ClientServices.Await(launched));
        }

        [Fact]
        public void TransferServiceChecksPackageVersionsAndDownloadsWithProgress()
        {
            var transfer = ClientServices.Create(new DataTransferServiceFactory(ClientServices.Configuration, ClientServices.Logger));
            Assert.True(transfer.CheckPackageVersion("1.1.0"));
            Assert.False(transfer.CheckPackageVersion("1.0.0"));
            Assert.False(transfer.CheckPackageVersion(""));

            File.WriteAllBytes(Path.Combine(HubStandIn.Files, "package.zip"), new byte[1 << 20]);
            string target = Path.Combine(TestEnvironment.NewFolder("download"), "package.zip");
            var progress = new List<int>();
            var downloaded = new TaskCompletionSource<bool>();
            transfer.PackageDownloadProgressChanged += (s, value) => progress.Add(value);
            transfer.PackageDownloaded += (s, e) => downloaded.TrySetResult(true);

            transfer.DownloadPackage(HubStandIn.Address + "/files/package.zip", target).Wait();

            Assert.True(ClientServices.Await(downloaded));
            Assert.Equal(1 << 20, new FileInfo(target).Length);
            Assert.NotEmpty(progress);
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.InRange(progress.Last(), 1, 100);
        }
    }
}
