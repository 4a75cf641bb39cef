/*
 * Implements the logging interface by routing every level-specific method through Log into the
 * abstract LogInner, so a subclass only has to supply the writing step. Exceptions are turned into
 * text with ToString. ChangeLogLevel does nothing in this base class, so only subclasses that
 * override it filter by level.
 */
using BrataNo.Core.CommonTypes.Logger;
using System;

namespace BrataNo.Core.Logger.WindowsLogger
{
    public abstract class BaseLogger : ILogger
    {
        protected BaseLogger()
        {
        }

        public void LogVerbose(object sender, string message)
        {
            this.Log(sender, message, LogLevelType.Verbose);
        }

        public void LogInformation(object sender, string message)
        {
            this.Log(sender, message, LogLevelType.Information);
        }

        public void LogWarning(object sender, string message)
        {
            this.Log(sender, message, LogLevelType.Warning);
        }

        public void LogError(object sender, string message)
        {
            this.Log(sender, message, LogLevelType.Error);
        }

        /// <summary>
        /// Logged at Error level rather than Exception level, so EventLogger's Exception branch is
        /// never reached through this method.
        /// </summary>
        public void LogException(object sender, Exception ex)
        {
            this.Log(sender, ex.ToString(), LogLevelType.Error);
        }

        public void LogException(object sender, string message, Exception exception)
        {
            this.Log(sender, message + exception.ToString(), LogLevelType.Error);
        }

        public void Log(object sender, string message, LogLevelType type)
        {
            LogInner(sender, message, type);
        }

        /// <summary>
        /// Left empty so that loggers which do not override it, such as ConsoleLogger and
        /// FileLogger, write entries at every level.
        /// </summary>
        public virtual void ChangeLogLevel(LogLevelType logLevel)
        {
        }

        protected abstract void LogInner(object sender, string message, LogLevelType type);
    }

}
