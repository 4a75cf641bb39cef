/*
 * Registers two scheduled tasks, an updater and a startup launcher, from XML definitions in this
 * assembly's folder, and removes them on uninstall. For each task it first rewrites the XML file
 * in place: it points the Command at the executable in the install folder and randomises the start
 * time. It then passes the file to schtasks.exe with /create. After both tasks are created, the
 * task under the older startup name is deleted. Each schtasks run is waited for, but its exit code
 * is not read.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Xml;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.Globalization;

namespace InstallerTools
{
    [RunInstaller(true)]
    public class SetupScheduler : Installer
    {
        public const string xmlUpdater = "S2Updater.xml";
        public const string s2UpdaterTaskName = "Elmerix Updater Task";
        public const string s2UpdaterExecutable = "JallaTiaUpdater.exe";
        public const string s2StartupTaskName = "Elmerix Request Client Startup Task";
        public const string s2StartupTaskNameOld = "Elmerix Startup Task";
        public const string xmlStartup = "S2Startup.xml";
        public const string s2StartupExecutable = "JallaTiaLauncher.exe";
        public static readonly string divider = Path.DirectorySeparatorChar.ToString();
        public const string taskScheduler = "schtasks.exe";
        /// <summary>
        /// These XPath strings use the command prefix, which CustomiseScheduleCommand binds to the
        /// task schema namespace before selecting.
        /// </summary>
        public const string commandNode = "//command:Command";
        public const string userNode = "//command:UserId";
        public const string argumentNode = "//command:Arguments";
        public const string startBoundaryNode = "//command:StartBoundary";
        public override void Install(System.Collections.IDictionary savedState)
        {
            base.Install(savedState);
            string path = Path.GetDirectoryName(Context.Parameters["assemblypath"]);
            string sourcePath = path + divider + xmlUpdater;
            string taskPath = path + divider + s2UpdaterExecutable;
            CustomiseScheduleCommand(sourcePath, taskPath, false);
            AddTask(sourcePath, s2UpdaterTaskName);
            sourcePath = path + divider + xmlStartup;
            taskPath = path + divider + s2StartupExecutable;
            CustomiseScheduleCommand(sourcePath, taskPath, false);
            AddTask(sourcePath, s2StartupTaskName);
            // The old startup task is deleted only after the new one exists; if there is none,
            // schtasks just returns an error code that nothing reads.
            RemoveTask(s2StartupTaskNameOld);
        }


        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
            RemoveTask(s2UpdaterTaskName);
            RemoveTask(s2StartupTaskName);
            RemoveTask(s2StartupTaskNameOld);
        }

        private void CustomiseScheduleCommand(string sourcePath, string taskPath, bool changeUser)
        {
            try
            {
                if (sourcePath != null && taskPath != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(sourcePath);
                    XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
                    // Task XML puts its elements in a default namespace, and XPath cannot match
                    // namespaced elements without a prefix, so the prefix command is mapped to
                    // that namespace.
                    nsMgr.AddNamespace("command", "http://schemas.microsoft.com/windows/2004/02/mit/task");
                    XmlNode root = doc.DocumentElement;
                    XmlNode node = root.SelectSingleNode(commandNode, nsMgr);
                    node.FirstChild.Value = taskPath;
                    node = root.SelectSingleNode(startBoundaryNode, nsMgr);
                    if (node != null)
                    {
                        DateTime startTime = new DateTime(2016, 1, 1, 10, 0, 0);
                        // Masking with int.MaxValue clears the sign bit so the seed is
                        // non-negative. Next(0, 25201) gives 0 to 25200 seconds, so the start
                        // falls between 10:00:00 and 17:00:00; for example, an offset of 3725
                        // gives 11:02:05.
                        var randomOffset = new Random((int)DateTime.Now.Ticks & int.MaxValue).Next(0, 25201);
                        var enUSCulture = new CultureInfo("en-US");
                        // en-US fixes the time separator as a colon, and the T is not a format
                        // specifier, so it is copied through literally.
                        string newDate = startTime.AddSeconds(randomOffset).ToString("yyyy-MM-ddTHH:mm:ss", enUSCulture);

                        node.InnerText = newDate;
                    }
                    // Both callers pass false, so UserId keeps whatever the shipped XML holds.
                    if (changeUser)
                    {
                        node = root.SelectSingleNode(userNode, nsMgr);
                        node.FirstChild.Value = WindowsIdentity.GetCurrent().Name;
                    }
                    // The edited document overwrites the source file, which AddTask then hands to
                    // schtasks.
                    doc.Save(sourcePath);
                }
            }
            catch (FileNotFoundException ex)
            {
                //something went wrong
            }
        }

        private void AddTask(string taskXmlPath, string taskName)
        {
            using Process process = new Process();
            process.StartInfo.FileName = taskScheduler;

            // /f overwrites an existing task of the same name, so reinstalling replaces the tasks
            // rather than failing.
            process.StartInfo.Arguments = "/create /tn \"" + taskName + "\" /xml \"" + taskXmlPath + "\" /f";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// /f skips the confirmation prompt; deleting a task that does not exist only sets a
        /// failing exit code, which is not checked.
        /// </summary>
        private void RemoveTask(string taskName)
        {
            using Process process = new Process
            {
                StartInfo =
                {
                    FileName = taskScheduler,
                    Arguments = "/Delete /tn \"" + taskName + "\" /f",
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };
            process.Start();
            process.WaitForExit();
        }
    }
}
