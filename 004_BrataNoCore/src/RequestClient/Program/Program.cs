/*
 * Request client entry point. Main takes a named mutex so that only one instance does work at a
 * time, and then Run picks one path. If the updater runs in this logon session, Run drops the
 * request. If the main app does not run there, Run starts it with the prepared argument. Otherwise
 * Run waits for a .lck file named with this session's logon SID, parses a port from its name, and
 * hands the raw argument to AsynchronousClient.SendData for delivery over UDP on the loopback
 * address.
 */
using BrataNo.Core.RequestClient.Program.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;

namespace BrataNo.Core.RequestClient.Program
{
    class Program
    {
        /// <summary>
        /// A process that creates this mutex owns it at once, so WaitOne in Main succeeds. If
        /// another running instance already holds it, WaitOne with a zero timeout returns false
        /// immediately.
        /// </summary>
        static Mutex Mutex = new Mutex(true, "{8F6F0AC4-B9A1-45fd-A8CF-72F04E6BDE8F}");
        private static string S2_PROCESS { get { return "JallaTia.exe"; } }
        /// <summary>
        /// GetProcessesByName expects the name without ".exe", hence the two forms of the same
        /// program name.
        /// </summary>
        private static string S2_PROCESS_NAME { get { return "JallaTia"; } }
        private static string S2_UPDATER_PROCESS_NAME { get { return "JallaTiaUpdater"; } }
        private static string NO_OWNER { get { return "NO_OWNER"; } }
        private static bool m_startInProgress = false;

        public Program()
        {
        }

        public void Run()
        {
            Process proc = Process.GetCurrentProcess();
            proc.PriorityClass = ProcessPriorityClass.High;

            EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Started Elmerix Request Client", EventLogEntryType.Information);

            string[] commandLineArgs = Environment.GetCommandLineArgs();

            // When InstallFolder returns null, only the bare executable name remains, and the
            // shell is left to locate it.
            string processName = Path.Combine(InstallFolder() ?? string.Empty, S2_PROCESS);

            // The updater check comes first, so while it runs for this session the request is
            // logged and dropped rather than queued.
            if (CheckAppRunning(S2_UPDATER_PROCESS_NAME))
            {
                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "LANNEVAN Updater currently running, skipping request", EventLogEntryType.Information);
            }
            else if (!(CheckAppRunning(S2_PROCESS_NAME)))
            {
                string arguments = string.Empty;
                // PrepareData strips the URL prefix, trims a trailing character when the remaining
                // length leaves 1 mod 4, and appends "username:", the logon SID and "<EOF>". With
                // no argument the app starts with empty arguments.
                if (commandLineArgs.Length > 1 && commandLineArgs[1] != null)
                {
                    arguments = AsynchronousClient.PrepareData(commandLineArgs[1]);
                }

                StartAppProcess(processName, arguments);

                m_startInProgress = true;
            }
            else
            {
                if (commandLineArgs.Length > 1 && commandLineArgs[1] != null)
                {
                    EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Parsed request : " + commandLineArgs[1], EventLogEntryType.Information);

                    var lockFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Core.Configuration.Product.ProductInformation.CompanyName);

                    string lockFile = GetLockFile(lockFileLocation);

                    int count = 0;

                    // Sleeps 100 ms before each rescan and gives up after more than 1200 retries,
                    // roughly 120 seconds, leaving lockFile null.
                    while (!File.Exists(lockFile))
                    {
                        Thread.Sleep(100);

                        lockFile = GetLockFile(lockFileLocation);
                        ++count;

                        if (count > 1200)
                        {
                            EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "No response from AA. Request lost!", EventLogEntryType.Error);
                            break;
                        }
                    }

                    // Null only when the wait timed out, in which case nothing is sent.
                    if (lockFile != null)
                    {
                        int portNumber = ExtractPortNumber(lockFile);

                        // Passes the raw argument because SendData does its own prefix stripping,
                        // and its UDP Send appends the username, SID and "<EOF>" suffix.
                        AsynchronousClient.SendData(commandLineArgs[1], portNumber, m_startInProgress);
                    }
                }
                else
                {
                    EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "No request string found", EventLogEntryType.Information);
                }
            }

            EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Stopping Elmerix Request Client", EventLogEntryType.Information);
        }

        /// <summary>
        /// Returns the first top-level file whose extension is .lck in any letter case and whose
        /// name contains the current logon SID, or null when none matches. File enumeration order
        /// is not specified, so with several matches the one chosen is arbitrary.
        /// </summary>
        private string GetLockFile(string lockFileLocation)
        {
            return Directory.EnumerateFiles(lockFileLocation, "*.*", SearchOption.TopDirectoryOnly)
                                                     .FirstOrDefault(s => Path.GetExtension(s).ToLowerInvariant().Equals(".lck") &&
                                                         Path.GetFileNameWithoutExtension(s).Contains(Utilities.LogonSid.GetLogonSid.getLogonSid()));
        }

        /// <summary>
        /// Keeps the text before the first '_', drops its first four characters and parses the
        /// rest. For example, "abcd5000_x" gives "abcd5000", then "5000", then 5000. A name without
        /// '_' or with non-digits there makes Remove or int.Parse throw.
        /// </summary>
        private int ExtractPortNumber(string lockFile)
        {
            string fileName = Path.GetFileNameWithoutExtension(lockFile);

            int indexOfDelimiter = fileName.IndexOf('_');

            return int.Parse(fileName.Remove(indexOfDelimiter).Remove(0, 4));
        }

        [STAThread]
        public static void Main(string[] args)
        {
            if (Mutex.WaitOne(TimeSpan.Zero, true))
            {
                if (EventLog.SourceExists(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE))
                {
                    var program = new Program();

                    program.Run();
                }

                // Releases the ownership taken by WaitOne so another instance can acquire the
                // mutex.
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns true only when some process with this name runs under the same logon SID as the
        /// current process. A name match in another user's session therefore counts as not running.
        /// </summary>
        public static bool CheckAppRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);

            if (processes.Length != 0)
            {
                Process curProcess = Process.GetCurrentProcess();
                string curLogonSid = Utilities.LogonSid.GetLogonSid.getLogonSid();

                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Current process: " + curProcess.Id + " with sessionId: " + curProcess.SessionId + " and logon SID: " + curLogonSid, EventLogEntryType.Information);

                foreach (Process process in processes)
                {
                    try
                    {
                        // The SID is read from the process's first thread. If the process exits or
                        // its threads cannot be read, the exception is logged and the remaining
                        // candidates are still checked.
                        string logonSid = Utilities.LogonSid.GetLogonSid.getLogonSid(process.Threads[0].Id);

                        EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Found process: " + process.Id + " with sessionId: " + process.SessionId + " SID for process: " + logonSid, EventLogEntryType.Information);

                        if (logonSid.Equals(curLogonSid))
                        {
                            EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Process verified and running : " + processName, EventLogEntryType.Information);

                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Exception while checking running processes: " + ex.ToString(), EventLogEntryType.Error);
                    }
                }

                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Process not running for current user : " + processName, EventLogEntryType.Information);

                return false;
            }

            EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Process not running : " + processName, EventLogEntryType.Information);

            return false;
        }

        public static string GetProcessOwner(int processId)
        {
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * From Win32_Process Where ProcessID = " + processId);
            ManagementObjectCollection processList = query.Get();

            foreach (ManagementObject obj in processList)
            {
                string[] argList = { string.Empty, string.Empty };
                int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));

                if (returnVal == 0)
                {
                    // return DOMAIN\user
                    return argList[1] + "\\" + argList[0];
                }
            }

            return NO_OWNER;
        }

        /// <summary>
        /// Launch failures are logged and swallowed, so Run still marks the start as in progress
        /// and finishes normally.
        /// </summary>
        public static void StartAppProcess(string processName, string arguments)
        {
            try
            {
                Process.Start(new ProcessStartInfo(processName, arguments) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Unable to start LANNEVAN process " + processName + " : " + ex.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Reads InstallDir from HKLM\Software\Elmerix in the default registry view. Returns null
        /// when the key or value is missing or reading fails.
        /// </summary>
        public static string InstallFolder()
        {
            try
            {
                // In a 32-bit process on 64-bit Windows this default view is redirected to the
                // WOW6432Node branch, and there is no HKCU or cross-view fallback as in
                // RegistryReader.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Elmerix"))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("InstallDir");

                        if (value != null)
                        {
                            return value.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Unable to read registry key : " + e.Message, EventLogEntryType.Error);
            }
            return null;
        }
    }
}
