/*
 * Logs each entry to both a Windows event log and a trace file under the local application data
 * folder. Every logging call reaches LogInner, which maps the level to one of the Inner* methods.
 * Those methods go through InternalLogEvent, which filters by the current level under a lock and
 * picks the event-log entry type. WriteLog then numbers the entry and writes it to both targets.
 * Setup at construction registers the event source when the log is missing and deletes an
 * oversized trace file. Write failures are reported through Trace rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using BrataNo.Core.CommonTypes.Logger;
using Ionic.Zip;
using BrataNo.Core.Configuration.Folders;
using System.Diagnostics.Eventing.Reader;
using BrataNo.Core.Logger.WindowsLogger;

namespace BrataNo.Core.Modules.Loggers.WindowsLogger
{
    public class EventLogger : BaseLogger
    {
        static int ADDITIONAL_SKIP_FRAMES = 2;

        private const int DEFAULT_SKIP_FRAMES = 0;
        private const LogLevelType DEFAULT_LOG_LEVEL = LogLevelType.Information;
        /// <summary>
        /// Resolved per instance at construction. InitialiseLogger joins BRATANO_LOG_PATH and
        /// BRATANO_LOG_NAME onto this folder to form the trace file path.
        /// </summary>
        private string APPDATA_LOG_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private const string BRATANO_LOG_NAME = "BrataNoTracelog.log";
        private const string BRATANO_LOG_PATH = @"Elmerix\JallaTia\Log";
        /// <summary>
        /// 1024 * 1024 is 1,048,576 bytes. The size is checked only in InitialiseLogger, so the
        /// file can grow past this limit until the next EventLogger is constructed.
        /// </summary>
        private readonly long LOGFILE_MAXSIZE = 1024 * 1024;
        private int m_skipFrames;
        private string m_logName;
        private string m_logSource;
        private LogLevelType m_logLevel;
        private EventLog m_logger;
        /// <summary>
        /// Counts write failures that were reported to Trace, starting at zero for each instance.
        /// </summary>
        private int m_traceSerial;
        /// <summary>
        /// Numbers the entries this instance writes, starting from zero before the first increment.
        /// </summary>
        private int m_logSerial;
        private string m_traceFile = string.Empty;
        private string m_logPath = string.Empty;
        private string m_lineNumber = string.Empty;
        /// <summary>
        /// Guards level filtering, both serial counters and the file append, because WriteLog only
        /// runs inside InternalLogEvent's lock.
        /// </summary>
        private object m_loggerLock = new object();

        public EventLogger(string logName, string logSource)
            : this(logName, logSource, DEFAULT_SKIP_FRAMES)
        {
        }

        public EventLogger(string logName, string logSource, int skipFrames)
        {
            // This will create the log in the Event Log if it does not exists yet
            m_logName = logName;
            m_logSource = logSource;
            m_logLevel = DEFAULT_LOG_LEVEL;
            // The EventLog object exists before InitialiseLogger runs, and the Source set here
            // labels every later WriteEntry.
            m_logger = new EventLog(m_logName);
            m_logger.Source = m_logSource;
            // Runs before m_skipFrames is assigned, so any exception it throws fails the
            // constructor.
            InitialiseLogger();
            m_skipFrames = skipFrames;
           
        }

        private void InitialiseLogger()
        {
            // Create the event log if it does not exist using local source
            if (!EventLog.Exists(m_logName))
            {
                try
                {
                    // The source is only checked and registered when the log itself is missing. If
                    // the log already exists, no source check is made at all.
                    if (!EventLog.SourceExists(m_logSource))
                    {
                        EventLog.CreateEventSource(m_logSource, m_logName);
                    }
                }
                catch (ArgumentException ex)
                {
                    // The message compared names the source that already exists.
                    if (ex.Message != "Source " + m_logSource +
    " already exists on the local computer.")
                        throw ex;
                }
            }

            // Create the log file if it does not exist
            try
            {
                // Builds the path from three parts joined onto the local application data folder,
                // and creates the folder that holds the file if it is missing.
                m_logPath = Path.Combine(APPDATA_LOG_PATH, BRATANO_LOG_PATH, BRATANO_LOG_NAME);
                string logDirectory = Directory.GetParent(m_logPath).FullName;
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }
                if (File.Exists(m_logPath))
                {
                    // A file larger than LOGFILE_MAXSIZE is deleted outright rather than trimmed,
                    // while a file exactly at the limit is kept. The StreamWriter in WriteLog
                    // creates a new file on the next entry.
                    if ((new FileInfo(m_logPath)).Length > LOGFILE_MAXSIZE)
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
            // Not locked itself, but it takes effect on the next entry, because InternalLogEvent
            // reads m_logLevel inside the lock on every call.
            m_logLevel = logLevel;
        }

        protected override void LogInner(object sender, string message, LogLevelType entryType)
        {
            // Adds the class-wide extra frames to the instance count, so the two-argument
            // constructor gives 0 + 2 = 2.
            int frames = m_skipFrames + ADDITIONAL_SKIP_FRAMES;
            switch (entryType)
            {
                case LogLevelType.Verbose:
                    {
                        InnerLogVerbose(message, sender, frames);
                        break;
                    }
                case LogLevelType.Information:
                    {
                        InnerLogInformation(message, sender, frames);
                        break;
                    }
                case LogLevelType.Warning:
                    {
                        InnerLogWarning(message, sender, frames);
                        break;
                    }
                case LogLevelType.Error:
                    {
                        InnerLogError(message, sender, frames);                   
                        break;
                    }
                case LogLevelType.Exception:
                    {
                        InnerLogException(message, sender, frames);
                        break;
                    }
                // Any level value not listed above is logged as Information.
                default:
                    {
                        InnerLogInformation(message, sender, frames);
                        break;
                    }
            }
        }

        /// <summary>
        /// Each Inner* method differs only in the level it passes on, and an Exception entry ends
        /// up as an event-log Error.
        /// </summary>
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

        private void InternalLogEvent(string text, LogLevelType type, object sender)
        {
            lock (m_loggerLock)
            {
                // An entry passes only when its level value is at most m_logLevel. Which levels
                // pass under the default Information level depends on the order of the
                // LogLevelType values.
                if (type <= m_logLevel)
                {
                    switch (type)
                    {
                        // Verbose has no event-log counterpart and is written as Information,
                        // while Error and Exception below both become Error.
                        case LogLevelType.Verbose:
                            {
                                WriteLog(text, EventLogEntryType.Information, sender);
                                break;
                            }
                        case LogLevelType.Information:
                            {
                                WriteLog(text, EventLogEntryType.Information, sender);
                                break;
                            }
                        case LogLevelType.Warning:
                            {
                                WriteLog(text, EventLogEntryType.Warning, sender);
                                break;
                            }
                        case LogLevelType.Error:
                        case LogLevelType.Exception:
                            {
                                WriteLog(text, EventLogEntryType.Error, sender);
                                break;
                            }
                        // A level that passes the filter but is not listed here is dropped without
                        // any output.
                        default:
                            {
                                break;
                            }
                    }
                }
            }
        }

        private void WriteLog(string text, EventLogEntryType type, object sender)
        {
            try
            {
                // Incremented before formatting, so the first entry carries 00000001. The number
                // is used up even if the writes below fail.
                m_logSerial++;
                // The event-log text holds the padded serial, then the sender's short type name
                // and its assembly version in quotes, then the file and line fields, then the
                // text.
                string message = string.Format("{0} '{1} v{2}' {3}({4}): {5}", m_logSerial.ToString("D8"), sender.GetType().Name, sender.GetType().Assembly.GetName().Version, m_traceFile, m_lineNumber, text);
                if (m_logger != null)
                {
                    m_logger.WriteEntry(message, type);
                }

                // The file line uses the sender's full type name and the event-log entry type, so
                // Verbose entries appear as Information. An event-log entry that was already
                // written stays in place even if this append fails.
                using (StreamWriter sw = new StreamWriter(m_logPath, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + "\t" + sender.GetType().ToString() + "\t" + type.ToString() + "\t" + text);
                }
            }
            catch (Exception ex)
            {
                // Any failure is written to Trace with the current trace serial, which starts at
                // 00000000 and advances afterwards. The exception is not rethrown, so the caller
                // never sees it.
                Trace.WriteLine(EventLogMessages.GetTraceExceptionMessage(m_traceSerial, ex, m_traceFile, m_lineNumber));
                Trace.Flush();
                m_traceSerial++;
            }
        }

        private void GetFileAndLine(int skipFrames)
        {

        }

    }
}
