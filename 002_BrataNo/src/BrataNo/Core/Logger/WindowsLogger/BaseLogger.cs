/*
 * Gives every logger the same public surface and funnels all of it through Log into the single
 * abstract LogInner that concrete loggers implement. Each convenience method only fixes the level,
 * and both LogException overloads log at Error, not Exception. ChangeLogLevel does nothing unless
 * a subclass overrides it.
 */
namespace BrataNo.Core.Logger.WindowsLogger
{
    using BrataNo.Core.CommonTypes.Logger;
    using System;

    public abstract class BaseLogger : ILogger
    {
        protected BaseLogger()
        {
        }

        protected abstract void LogInner(object sender, string message, LogLevelType type);

        public void LogVerbose(object sender, string message)
        {
            Log(sender, message, LogLevelType.Verbose);
        }

        public void LogInformation(object sender, string message)
        {
            Log(sender, message, LogLevelType.Information);
        }

        public void LogWarning(object sender, string message)
        {
            Log(sender, message, LogLevelType.Warning);
        }

        public void LogError(object sender, string message)
        {
            Log(sender, message, LogLevelType.Error);
        }

        public void LogException(object sender, Exception ex)
        {
            Log(sender, ex.ToString(), LogLevelType.Error);
        }

        public void LogException(object sender, string message, Exception exception)
        {
            // The message and exception text are joined with no separator, so "Save failed"
            // becomes "Save failedSystem.IO.IOException: ...".
            Log(sender, message + exception.ToString(), LogLevelType.Error);
        }

        public void Log(object sender, string message, LogLevelType type)
        {
            LogInner(sender, message, type);
        }

        public virtual void ChangeLogLevel(LogLevelType logLevel)
        {
        }
    }
}
