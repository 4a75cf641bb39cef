/*
 * Defines log severities numbered from 1 for Exception, the most severe, to 5 for Verbose, plus a
 * logger contract. That contract offers one method per level, a generic Log that takes the level,
 * and ChangeLogLevel to alter the level at run time.
 */
using BrataNo.Core.CommonTypes.Logger;
using System;

namespace BrataNo.Core.CommonTypes.Logger
{

    public enum LogLevelType
    {
        Exception = 1,
        Error = 2,
        Warning = 3,
        Information = 4,
        Verbose = 5,
    }
}

namespace BrataNo.Core.Logger
{
    public interface ILogger
    {
        void LogVerbose(object sender, string message);
        void LogInformation(object sender, string message);
        void LogWarning(object sender, string message);
        void LogError(object sender, string message);
        void LogException(object sender, Exception exception);
        void LogException(object sender, string message, Exception exception);
        void Log(object sender, string message, LogLevelType type);
        void ChangeLogLevel(LogLevelType logLevel);
    }
}
