/*
 * Static helpers that check whether a process is running and launch executables in several ways.
 * Each launcher builds a ProcessStartInfo and hands it to Process.Start. The variants differ in
 * elevation, command-line arguments and waiting. Exceptions from starting are caught and rethrown,
 * so callers must handle launch failures themselves. Only StartProcessAndWaitForExit blocks the
 * caller.
 */
using System;
using System.Diagnostics;

namespace Utilities.Process
{
    public class ProcessManager
    {
        /// <summary>
        /// Returns true when at least one process matches the given name, and false when none does.
        /// </summary>
        public static bool CheckProcessRunning(string processName)
        {
            var runningProcesses = System.Diagnostics.Process.GetProcessesByName(processName);

            if (runningProcesses.Length == 0)
            {
                return false;
            }

            return true;
        }

        public static void StartAdminProcess(string fullProcessName)
        {
            try
            {
                // The runas verb takes effect only with shell execute enabled, which is why both
                // are set; Windows then asks the user to elevate before the process starts.
                System.Diagnostics.ProcessStartInfo processStartInfo =
                    new System.Diagnostics.ProcessStartInfo(fullProcessName)
                    {
                        Verb = "runas",
                        UseShellExecute = true
                    };

                System.Diagnostics.Process.Start(processStartInfo);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static void StartProcessWithArguments(string fullProcessName, string parameters)
        {
            try
            {
                // The whole parameters string becomes the command line as given, with no quoting
                // or escaping added here.
                System.Diagnostics.ProcessStartInfo processStartInfo =
                    new System.Diagnostics.ProcessStartInfo(fullProcessName)
                    {
                        Arguments = parameters
                    };

                System.Diagnostics.Process.Start(processStartInfo);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static void StartProcess(string fullProcessName)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo processStartInfo =
                    new System.Diagnostics.ProcessStartInfo(fullProcessName);

                System.Diagnostics.Process.Start(processStartInfo);
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        public static void StartProcessAndWaitForExit(string fullProcessName)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo processStartInfo =
                    new System.Diagnostics.ProcessStartInfo(fullProcessName);

                using System.Diagnostics.Process proc = System.Diagnostics.Process.Start(processStartInfo);
                // Blocks the calling thread with no timeout until the started process exits.
                proc.WaitForExit();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static void StartProcessFromProtocolMessage(string protocolMessage)
        {
            try
            {
                // The whole message is passed as the file name, with nothing split off as
                // arguments.
                System.Diagnostics.Process.Start(protocolMessage);
            }
            catch(Exception e)
            {
                throw e;
            }
        }
    }

}
