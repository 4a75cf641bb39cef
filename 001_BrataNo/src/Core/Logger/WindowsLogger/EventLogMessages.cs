/*
 * Builds exception report strings from fixed format templates. Serial numbers are zero-padded to
 * eight digits. The trace variant also stamps the current local time, and the file name and line
 * number are inserted exactly as given.
 */
using System;

namespace BrataNo.Core.Logger.WindowsLogger
{
    public static class EventLogMessages
    {
        private static string DateTimeFormat
        {
            get
            {
                // A 24-hour clock, so morning and evening times differ.
                return "yyyy-MMM-dd HH:mm:ss.fff";
            }
        }

        private static string TraceException
        {
            get
            {
                return "{0} {1} Exception. Message: '{2}' Source: '{3}' {4}({5}) Stack trace: {6}";
            }
        }

        private static string LogException
        {
            get
            {
                return "{0} Exception. Message: '{1}' Source: '{2}' {3}({4}) Stack trace: {5}";
            }
        }

        private static string ExceptionText
        {
            get
            {
                return "Exception. Message: '{0}' Source: '{1}' Stack trace: {2}";
            }
        }

        public static string GetLoggerExceptionMessage(int logSerial, Exception e, string fileName, string lineNumber)
        {
            // D8 pads the serial, so 42 becomes "00000042". The placeholders are filled in this
            // order: serial, message, source, file, line, stack trace.
            return string.Format(LogException, logSerial.ToString("D8"), e.Message, e.Source, fileName, lineNumber, e.StackTrace);
        }

        public static string GetTraceExceptionMessage(int traceSerial, Exception ex, string fileName, string lineNumber)
        {
            // Same layout as the logger message, but with DateTime.Now in the second slot, so the
            // time shown is the moment of formatting rather than the moment the exception was
            // thrown.
            return string.Format(TraceException, traceSerial.ToString("D8"), DateTime.Now.ToString(DateTimeFormat), ex.Message, ex.Source, fileName, lineNumber, ex.StackTrace);
        }

        public static string GetExceptionText(Exception e)
        {
            // Has no serial, time or location fields, only the exception's message, source and
            // stack trace.
            return string.Format(ExceptionText, e.Message, e.Source, e.StackTrace);
        }

    }

}
