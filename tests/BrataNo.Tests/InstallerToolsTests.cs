using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using InstallerTools;
using Microsoft.Win32;
using Xunit;

namespace BrataNo.Tests
{
    /// <summary>The installer actions, run as the installutil host runs them, with their context.</summary>
    public class InstallerToolsTests
    {
        private static T Installer<T>(string installFolder, string institutionId = null) where T : Installer, new()
        {
            var context = new InstallContext();
            context.Parameters["assemblypath"] = Path.Combine(installFolder, "InstallerTools.dll");
            if (institutionId != null)
            {
                context.Parameters["institutionId"] = institutionId;
            }
            return new T { Context = context };
        }

        private static string InstallFolderWithTaskFiles()
        {
            string folder = TestEnvironment.NewFolder("install");
            string shipped = Path.Combine(TestEnvironment.RepositoryRoot, "005_InstallerTools", "src", "InstallerTools");
            foreach (string xml in new[] { SetupScheduler.xmlUpdater, SetupScheduler.xmlStartup })
            {
                File.Copy(Path.Combine(shipped, xml), Path.Combine(folder, xml));
            }
            return folder;
        }

        [Fact]
        public void InstallRegistersSourcesInstitutionAndTasks()
        {
            string folder = InstallFolderWithTaskFiles();
            File.Delete(TestEnvironment.SchtasksLog);

            Installer<EventSourceRegistration>(folder).Install(new Hashtable());
            Installer<RegistryWriter>(folder, "inst-17").Install(new Hashtable());
            Installer<SetupScheduler>(folder).Install(new Hashtable());

            foreach (string source in new[] { "S2JallaTiaLogger", "S2RequestClientLogger", "S2UpdaterLogger", "S2ServiceLogger" })
            {
                Assert.True(EventLog.SourceExists(source), source);
            }
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Elmerix"))
            {
                Assert.Equal("inst-17", key.GetValue("InstitutionId"));
            }
            var nodes = new XmlNamespaceManager(new NameTable());
            nodes.AddNamespace("t", "http://schemas.microsoft.com/windows/2004/02/mit/task");
            var updater = new XmlDocument();
            updater.Load(Path.Combine(folder, SetupScheduler.xmlUpdater));
            Assert.Equal(Path.Combine(folder, "JallaTiaUpdater.exe"), updater.SelectSingleNode("//t:Command", nodes).InnerText);
            Assert.NotEqual("2016-01-01T10:00:00", updater.SelectSingleNode("//t:StartBoundary", nodes).InnerText);
            var startup = new XmlDocument();
            startup.Load(Path.Combine(folder, SetupScheduler.xmlStartup));
            Assert.Equal(Path.Combine(folder, "JallaTiaLauncher.exe"), startup.SelectSingleNode("//t:Command", nodes).InnerText);
            var created = File.ReadAllLines(TestEnvironment.SchtasksLog).Where(l => l.StartsWith("create")).ToList();
            Assert.Equal(new[]
            {
                "create\tElmerix Updater Task\t" + Path.Combine(folder, SetupScheduler.xmlUpdater),
                "create\tElmerix Request Client Startup Task\t" + Path.Combine(folder, SetupScheduler.xmlStartup),
            }, created);
        }

        [Fact]
        public void UninstallRemovesInstitutionTasksAndTmpFilesOfTheRecordedFolder()
        {
            string folder = TestEnvironment.NewFolder("installed");
            File.WriteAllText(Path.Combine(folder, "a.tmp"), "");
            File.WriteAllText(Path.Combine(folder, "keep.dll"), "");
            TestEnvironment.SetElmerixValue("InstallDir", folder);
            TestEnvironment.SetElmerixValue("InstitutionId", "inst-17");
            File.Delete(TestEnvironment.SchtasksLog);
            try
            {
                string elsewhere = TestEnvironment.NewFolder("assembly");
                Installer<MainProcessRegistration>(elsewhere).Uninstall(new Hashtable());
                Installer<RegistryWriter>(elsewhere).Uninstall(new Hashtable());
                Installer<SetupScheduler>(elsewhere).Uninstall(new Hashtable());
            }
            finally
            {
                TestEnvironment.SetElmerixValue("InstallDir", null);
            }

            Assert.Equal(new[] { "keep.dll" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Elmerix"))
            {
                Assert.Null(key.GetValue("InstitutionId"));
            }
            Assert.Equal(new[] { "Elmerix Updater Task", "Elmerix Request Client Startup Task", "Elmerix Startup Task" },
                File.ReadAllLines(TestEnvironment.SchtasksLog).Select(l => l.Split('\t')).Where(p => p[0] == "delete").Select(p => p[1]));
        }
    }
}
