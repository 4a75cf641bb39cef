/*
 * Sends log entries both to a Windows event log and to a text file appended under the local
 * application data folder. The constructor opens the named event log and registers the source if
 * the log is missing. It also creates the file's folder and deletes the file if it has grown past
 * the size limit. Each entry goes from LogInner through a per-level helper into InternalLogEvent,
 * which drops entries above the current level and maps the rest onto event log entry types.
 * WriteLog then writes both outputs, all under one lock.
 */
namespace BrataNo.Core.Modules.Loggers.WindowsLogger
{
    using BrataNo.Core.CommonTypes.Logger;
    using BrataNo.Core.Logger.WindowsLogger;
    using System;
    using System.Diagnostics;
    using System.IO;

    // Wrapper class to the operating system logging facility.


    public class EventLogger : BaseLogger
    {
        /// <summary>
        /// Added in LogInner to the constructor's skip count before the total is passed on with
        /// each entry.
        /// </summary>
        private static int ADDITIONAL_SKIP_FRAMES = 2;
        private const int DEFAULT_SKIP_FRAMES = 0;
        private const LogLevelType DEFAULT_LOG_LEVEL = LogLevelType.Information;
        /// <summary>
        /// File name and relative folder, which InitialiseLogger joins under the local application
        /// data path.
        /// </summary>
        private const string BRATANO_LOG_NAME = "BrataNoTracelog.log";
        private const string BRATANO_LOG_PATH = "Elmerix\\JallaTia\\Log";

        private int m_skipFrames;
        private string m_logName;
        private string m_logSource;
        private LogLevelType m_logLevel;
        private EventLog m_logger;
        /// <summary>
        /// Both serials count per instance: m_logSerial numbers written entries and m_traceSerial
        /// numbers failures reported to Trace.
        /// </summary>
        private int m_traceSerial;
        private int m_logSerial;

        public EventLogger(string logName, string logSource) : this(logName, logSource, DEFAULT_SKIP_FRAMES) { }

        /// <summary>
        /// Field initialisers run before the constructor body, so this path is ready when
        /// InitialiseLogger uses it.
        /// </summary>
        string APPDATA_LOG_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// 1,048,576 bytes. It is checked only at construction, so the file can grow past it while
        /// this instance runs.
        /// </summary>
        readonly long LOGFILE_MAXSIZE = 1024 * 1024; // Size is in bytes

        string m_traceFile = string.Empty;
        string m_logPath = string.Empty;
        string m_lineNumber = string.Empty;
        private object m_loggerLock = new object();

        public EventLogger(string logName, string logSource, int skipFrames)
        {
            m_logName = logName;
            m_logSource = logSource;
            m_logLevel = DEFAULT_LOG_LEVEL;
            // WriteEntry on this instance labels each entry with the Source set here.
            m_logger = new EventLog(m_logName);
            m_logger.Source = m_logSource;
            InitialiseLogger();
            m_skipFrames = skipFrames;
        }

        private void InitialiseLogger()
        {
            // The source is registered only when the named log does not exist yet; when the log
            // exists, no source check or registration happens.
            if (!EventLog.Exists(m_logName))
            {
                try
                {
                    if (!EventLog.SourceExists(m_logSource))
                    {
                        EventLog.CreateEventSource(m_logSource, m_logName);
                    }
                }
                catch (ArgumentException ex)
                {
                    // An ArgumentException reporting that the source already exists is ignored.
                    // Any other ArgumentException is rethrown, and other exception types pass
                    // through.
                    if (ex.Message != "Source " + m_logSource + " already exists on the local computer.")
                    {
                        throw ex;
                    }
                }
            }

            try
            {
                m_logPath = System.IO.Path.Combine(APPDATA_LOG_PATH, BRATANO_LOG_PATH, BRATANO_LOG_NAME);
                string watchFolder = Directory.GetParent(m_logPath).FullName;
                if (!Directory.Exists(watchFolder))
                {
                    Directory.CreateDirectory(watchFolder);
                }

                if (File.Exists(m_logPath))
                {
                    FileInfo fileInfo = new FileInfo(m_logPath);
                    // A file over 1 MiB is deleted outright rather than rotated, so the next write
                    // starts a fresh file.
                    if(fileInfo.Length > LOGFILE_MAXSIZE)
                    {
                        File.Delete(m_logPath);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void ChangeLogLevel(LogLevelType logLevel)
        {
            // Takes effect on the next entry, because InternalLogEvent reads the level under its
            // lock.
            m_logLevel = logLevel;
        }

        protected override void LogInner(object sender, string message, LogLevelType entryType)
        {
            // With the two-argument constructor skipFrames is 0, so 2 is passed on.
            int skipFrames = m_skipFrames + ADDITIONAL_SKIP_FRAMES;
            switch (entryType)
            {
                case LogLevelType.Verbose:
                    InnerLogVerbose(message, sender, skipFrames);
                    break;
                case LogLevelType.Information:
                    InnerLogInformation(message, sender, skipFrames);
                    break;
                case LogLevelType.Warning:
                    InnerLogWarning(message, sender, skipFrames);
                    break;
                case LogLevelType.Error:
                    InnerLogError(message, sender, skipFrames);
                    break;
                case LogLevelType.Exception:
                    InnerLogException(message, sender, skipFrames);
                    break;
                // Any level value not listed here is logged as Information.
                default:
                    InnerLogInformation(message, sender, skipFrames);
                    break;
            }
        }

        #region Inner Logger
        private void InnerLogException(string text, object sender, int skipFrames = 0)
        {
            GetFileAndLine(skipFrames);
            InternalLogEvent(text, LogLevelType.Exception, sender);
        }

        private void InnerLogError(string text, object sender, int skipFrames = 0)
        {
            GetFileAndLine(skipFrames);
            InternalLogEvent(text, LogLevelType.Error, sender);
        }

        private void InnerLogWarning(string text, object sender, int skipFrames = 0)
        {
            GetFileAndLine(skipFrames);
            InternalLogEvent(text, LogLevelType.Warning, sender);
        }

        private void InnerLogInformation(string text, object sender, int skipFrames = 0)
        {
            GetFileAndLine(skipFrames);
            InternalLogEvent(text, LogLevelType.Information, sender);
        }

        private void InnerLogVerbose(string text, object sender, int skipFrames = 0)
        {
            GetFileAndLine(skipFrames);
            InternalLogEvent(text, LogLevelType.Verbose, sender);
        }
        #endregion

        private void InternalLogEvent(string text, LogLevelType type, object sender)
        {
            lock (m_loggerLock)
            {
                // Relies on the numeric order of LogLevelType: an entry is dropped when its value
                // compares greater than the threshold, which defaults to Information.
                if (type > m_logLevel)
                {
                    return;
                }

                switch (type)
                {
                    // Exception and Error both become event log errors, and Verbose shares
                    // Information's entry type. The file line records this mapped type, not the
                    // original level.
                    case LogLevelType.Exception:
                    case LogLevelType.Error:
                        WriteLog(text, EventLogEntryType.Error, sender);
                        break;
                    case LogLevelType.Warning:
                        WriteLog(text, EventLogEntryType.Warning, sender);
                        break;
                    case LogLevelType.Information:
                    case LogLevelType.Verbose:
                        WriteLog(text, EventLogEntryType.Information, sender);
                        break;
                    default:
                        break;
                }
            }
        }

        private void WriteLog(string text, EventLogEntryType type, object sender)
        {
            try
            {
                // Incremented before formatting, so the first entry is 00000001; it still rises
                // when the writes below then fail.
                m_logSerial++;
                // Event log text holds the serial, the sender's type name and assembly version,
                // the file and line fields, then the message.
                string logMessage = string.Format("{0} '{1} v{2}' {3}({4}): {5}", m_logSerial.ToString("D8"), sender.GetType().Name, sender.GetType().Assembly.GetName().Version, m_traceFile, m_lineNumber, text);
                if (m_logger != null)
                {
                    m_logger.WriteEntry(logMessage, type);
                }
                // The file line carries no serial and uses the sender's full type name.
                using (StreamWriter sr = new StreamWriter(m_logPath, true))
                {
                    sr.WriteLine(DateTime.Now.ToString() + "\t" + sender.GetType().ToString() + "\t" + type.ToString() + "\t" + text);
                }
            }
            catch (Exception ex)
            {
                // This is bad. Write message to the trace log with the assumption that will work!
                Trace.WriteLine(EventLogMessages.GetTraceExceptionMessage(m_traceSerial, ex, m_traceFile, m_lineNumber));
                // A failure in either output is written to Trace and flushed instead of
                // propagating; the trace serial starts at 00000000.
                Trace.Flush();
                m_traceSerial++;
            }
        }

        private void GetFileAndLine(int skipFrames)
        {
        }
    }
}
