/*
 * Builds the text for reported exceptions from fixed format strings. Serial numbers are
 * zero-padded to eight digits, so 42 prints as 00000042, and only the trace variant adds a local
 * timestamp.
 */
namespace BrataNo.Core.Logger.WindowsLogger
{
    using System;
    using System.Diagnostics;

    public static class EventLogMessages
    {
        /// <summary>
        /// Four-digit year, abbreviated month name and day, then 24-hour time with milliseconds.
        /// </summary>
        private static string DateTimeFormat => "yyyy-MMM-dd HH:mm:ss.fff";
        private static string TraceException => "{0} {1} Exception. Message: '{2}' Source: '{3}' {4}({5}) Stack trace: {6}";
        private static string LogException => "{0} Exception. Message: '{1}' Source: '{2}' {3}({4}) Stack trace: {5}";
        private static string ExceptionText => "Exception. Message: '{0}' Source: '{1}' Stack trace: {2}";

        /// <summary>
        /// fileName and lineNumber are inserted as given, as "file(line)" after the source.
        /// </summary>
        public static string GetLoggerExceptionMessage(int logSerial, Exception e, string fileName, string lineNumber)
        {
            return string.Format(LogException, logSerial.ToString("D8"), e.Message, e.Source, fileName, lineNumber, e.StackTrace);
        }

        public static string GetTraceExceptionMessage(int traceSerial, Exception ex, string fileName, string lineNumber)
        {
            return string.Format(TraceException, traceSerial.ToString("D8"), DateTime.Now.ToString(DateTimeFormat), ex.Message, ex.Source, fileName, lineNumber, ex.StackTrace);
        }

        public static string GetExceptionText(Exception e)
        {
            return string.Format(ExceptionText, e.Message, e.Source, e.StackTrace);
        }
    }
}
