extern alias updater;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ionic.Zip;
using updater::BrataNo.Core.Configuration;
using updater::BrataNo.Core.Configuration.Factory;
using updater::BrataNo.Core.Configuration.Language;
using updater::BrataNo.Core.Logger;
using updater::BrataNo.Core.Logger.WindowsLogger;
using updater::BrataNo.Core.Services.DataTransferService.Package;
using updater::S2Updater.Managers;
using updater::S2Updater.Web;
using Xunit;

namespace BrataNo.Tests
{
    /// <summary>
    /// The updater's own classes as UpdateContainer uses them, against the hub stand-in. The
    /// container itself is a WPF application and does not run here.
    /// </summary>
    public class UpdaterTests
    {
        private static readonly ILogger Logger = LoggerFactory.Create("S2Updater", "S2UpdaterLogger");
        private static readonly LanguageData Language = ConfigurationFactory.CreateLanguageData(null, Logger);
        private readonly ConfigurationBuilder m_configuration;
        private readonly string m_folder = TestEnvironment.NewFolder("updater");

        public UpdaterTests()
        {
            string message;
            m_configuration = ConfigurationFactory.CreateConfiguration(Logger, out message);
            m_configuration.ApplicationConfiguration.GeneralConfiguration.VersioningLocation = HubStandIn.Address + "/";
            TestEnvironment.SetElmerixValue("InstitutionId", "inst-1");
            TestEnvironment.SetElmerixValue("BaseUrl", HubStandIn.Address + "/hub/");
        }

        private string Package(string name)
        {
            string package = Path.Combine(m_folder, name);
            using (var zip = new ZipFile())
            {
                for (int i = 0; i < 4; i++)
                {
                    zip.AddEntry("file" + i + ".txt", "content " + i);
                }
                zip.Save(package);
            }
            return package;
        }

        [Fact]
        public async Task NewerClientIsFoundAndDownloadedToTheEnd()
        {
            TestEnvironment.SetElmerixValue("Version", "1.0.0");
            File.WriteAllBytes(Path.Combine(HubStandIn.Files, "S2UpdatePackage.zip"), new byte[1 << 20]);
            string target = Path.Combine(m_folder, "S2UpdatePackage.zip");
            var web = new WebStream(m_configuration, target, Logger, Language);
            var progress = new List<int>();
            var complete = new TaskCompletionSource<bool>();
            web.UpdateDownloadProgressChanged += (s, e) => progress.Add(e.ProgressValue);
            web.UpdateDownloadComplete += (s, e) => complete.TrySetResult(true);

            Assert.True(await web.CheckForUpdates());
            Assert.Equal("1.1.0", web.Version);
            Assert.True(web.ContinueWithUpdate);
            await web.DownloadUpdate();

            Assert.True(ClientServices.Await(complete));
            Assert.Equal(1 << 20, new FileInfo(target).Length);
            Assert.NotEmpty(progress);
        }

        [Fact]
        public async Task SameVersionEndsTheRunAndAnUnreachableHubIsShownAsAnError()
        {
            TestEnvironment.SetElmerixValue("Version", "1.1.0");
            var web = new WebStream(m_configuration, Path.Combine(m_folder, "none.zip"), Logger, Language);
            Assert.False(await web.CheckForUpdates());
            Assert.False(web.ContinueWithUpdate);

            m_configuration.ApplicationConfiguration.GeneralConfiguration.VersioningLocation = "http://127.0.0.1:1/";
            TestEnvironment.SetElmerixValue("BaseUrl", "http://127.0.0.1:1/hub/");
            web = new WebStream(m_configuration, Path.Combine(m_folder, "none.zip"), Logger, Language);
            var errors = new List<string>();
            web.UpdateDownloadProgressErrorChanged += (s, e) => errors.Add(e.ProgressError);
            Assert.False(await web.CheckForUpdates());
            Assert.True(web.ContinueWithUpdate);
            Assert.Equal(new[] { Language.InvalidUpdateServerResponse }, errors);
        }

        [Fact]
        public void PackageIsExtractedWithProgressAndACorruptOneIsRefused()
        {
            string extracted = Path.Combine(m_folder, "extracted");
            var manager = new PackageManager(Package("update.zip"), extracted, m_folder, Logger);
            var progress = new List<int>();
            manager.PackageApplyProgressChanged += (s, value) => progress.Add(value);

            Assert.True(manager.ExtractPackage());
            Assert.Equal(4, Directory.GetFiles(extracted).Length);
            Assert.Equal(100, progress.Last());

            string corrupt = Path.Combine(m_folder, "corrupt.zip");
            File.WriteAllText(corrupt, "not a zip");
            Assert.False(new PackageManager(corrupt, extracted, m_folder, Logger).ExtractPackage());
        }

        [Fact]
        public void ProcessIsStartedFoundAndStoppedByName()
        {
            string program = "jtsleep" + new Random().Next(1000, 9999);
            File.Copy("/bin/sleep", Path.Combine(m_folder, program));
            File.WriteAllText(Path.Combine(m_folder, "start.sh"), "#!/bin/sh\n'" + Path.Combine(m_folder, program) + "' 60 > /dev/null 2>&1 &\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(m_folder, program) + " " + Path.Combine(m_folder, "start.sh")).WaitForExit();
            var processes = new ProcessManager(Language, Logger);

            Assert.False(processes.CheckProcessRunning(program));
            Assert.Equal(StatusCommons.VALID_STATUS, processes.StartProcess("start.sh", m_folder));
            for (int i = 0; i < 50 && !processes.CheckProcessRunning(program); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(processes.CheckProcessRunning(program));
            Assert.Equal(StatusCommons.VALID_STATUS, processes.StopProcess(program));
            for (int i = 0; i < 50 && processes.CheckProcessRunning(program); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.False(processes.CheckProcessRunning(program));
            Assert.Equal(StatusCommons.INVALID_STATUS, processes.StartProcess("missing.exe", Path.Combine(m_folder, "missing")));
        }
    }
}
