using System;
using BrataNo.Core.CommonTypes.Logger;

namespace BrataNo.Core.Logger
{
    /// <summary>
    /// Writes log entries tagged with the sending object. Log takes the level as an argument, while
    /// the other write methods fix the level by their name. ChangeLogLevel sets the level at run
    /// time. Which entries are then kept or dropped is up to the implementation. Both LogException
    /// overloads record the exception object, and only one of them adds a message.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes a message to log file, as verbose entry.
        /// </summary>
        /// <param name="sender">Object of service instance from which the message came.</param>
        /// <param name="message">Message to write to log file.</param>
        void LogVerbose(object sender, string message);


        /// <summary>
        /// Writes a message to log file, as information entry.
        /// </summary>
        /// <param name="sender">Object of service instance from which the message came.</param>
        /// <param name="message">Message to write to log file.</param>
        void LogInformation(object sender, string message);


        /// <summary>
        /// Writes a message to log file, as warning entry.
        /// </summary>
        /// <param name="sender">Object of service instance from which the message came.</param>
        /// <param name="message">Message to write to log file.</param>
        void LogWarning(object sender, string message);


        /// <summary>
        /// Writes a message to log file, as error entry.
        /// </summary>
        /// <param name="sender">Object of service instance from which the message came.</param>
        /// <param name="message">Message to write to log file.</param>
        void LogError(object sender, string message);


        /// <summary>
        /// Writes an exception to log file.
        /// </summary>
        /// <param name="sender">Object of service instance from which the message came.</param>
        /// <param name="exception">Exception to write to log file.</param>
        void LogException(object sender, Exception exception);


        /// <summary>
        /// Writes a message and exception to log file.
        /// </summary>
        /// <param name="sender">Object of service instance from which the message came.</param>
        /// <param name="message">Message to write to log file.</param>
        /// <param name="exception">Exception to write to log file.</param>
        void LogException(object sender, string message, Exception exception);


        /// <summary>
        /// Writes a message to log file.
        /// </summary>
        /// <param name="sender">Object of service instance from which the message came.</param>
        /// <param name="message">Message to write to log file.</param>
        /// <param name="type">Type of message that is being written to log file.</param>
        void Log(object sender, string message, LogLevelType type);


        /// <summary>
        /// Changes the logging level of logger.
        /// </summary>
        /// <param name="logLevel">New logging level to use.</param>
        void ChangeLogLevel(LogLevelType logLevel);
    }
}
