using System;
using System.IO;
using System.Linq;
using BrataNo.Core.Configuration.Language;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.DataTransferService.Package;

namespace S2Updater.Managers
{
    /// <summary>
    /// Finds, starts and stops the processes the updater deals with, by process name.
    /// </summary>
    public class ProcessManager : IDisposable
    {
        private readonly LanguageData m_languageData;
        private readonly ILogger m_logger;

        public ProcessManager(LanguageData languageData, ILogger logger)
        {
            m_languageData = languageData;
            m_logger = logger;
        }

        /// <summary>
        /// True when a process of that name shows a window.
        /// </summary>
        public bool CheckProcessVisible(string processName)
        {
            return System.Diagnostics.Process.GetProcessesByName(processName).Any(process => process.MainWindowHandle != IntPtr.Zero);
        }

        public bool CheckProcessRunning(string processName)
        {
            return Utilities.Process.ProcessManager.CheckProcessRunning(processName);
        }

        public int StartProcess(string executable, string directory)
        {
            try
            {
                Utilities.Process.ProcessManager.StartProcess(Path.Combine(directory, executable));
                return StatusCommons.VALID_STATUS;
            }
            catch (Exception e)
            {
                m_logger.LogException(this, "Unable to start " + executable + " from " + directory, e);
                return StatusCommons.INVALID_STATUS;
            }
        }

        /// <summary>
        /// Ends every process of that name; FATAL_STATUS when one of them cannot be ended.
        /// </summary>
        public int StopProcess(string processName)
        {
            int status = StatusCommons.VALID_STATUS;
            foreach (var process in System.Diagnostics.Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (Exception e)
                {
                    m_logger.LogException(this, "Unable to stop " + processName, e);
                    status = StatusCommons.FATAL_STATUS;
                }
            }
            return status;
        }

        public void Dispose()
        {
        }
    }
}
