using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrataNo.Tests
{
    /// <summary>
    /// What every test shares: Mono's local event log in a temporary folder (with the sources the
    /// installer registers), stubs/bin on PATH, and the product's registry key.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string TestFolder = Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location);
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "bratano-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string RepositoryRoot = FindRepositoryRoot();
        public static readonly string SchtasksLog = Path.Combine(Root, "schtasks.log");

        static TestEnvironment()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(RepositoryRoot, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("SCHTASKS_LOG", SchtasksLog);
            Registry.LocalMachine.CreateSubKey(@"Software\Elmerix").Dispose();
            new InstallerTools.EventSourceRegistration().Install(new Hashtable());
        }

        public static string NewFolder(string name)
        {
            string folder = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void SetElmerixValue(string name, string value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Elmerix"))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        /// <summary>
        /// The lines of a file that a started program writes, once it has at least count of them
        /// (waiting up to ten seconds).
        /// </summary>
        public static string[] WaitForLines(string file, int count)
        {
            for (int i = 0; i < 100 && (!File.Exists(file) || File.ReadAllLines(file).Length < count); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        private static string FindRepositoryRoot()
        {
            string folder = TestFolder;
            while (!File.Exists(Path.Combine(folder, "BrataNo.sln")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }
    }
}
