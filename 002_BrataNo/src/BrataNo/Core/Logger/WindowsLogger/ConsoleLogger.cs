/*
 * Writes only the message text to the console, with no sender, level or timestamp.
 */
namespace BrataNo.Core.Logger.WindowsLogger
{
    using BrataNo.Core.CommonTypes.Logger;

    public class ConsoleLogger : BaseLogger
    {
        #region Private Method
        public ConsoleLogger()
        {
        }

        protected override void LogInner(object sender, string message, LogLevelType entryType)
        {
            // Only Error goes to standard error; every other level, Exception included, goes to
            // standard output.
            if (LogLevelType.Error == entryType)
            {
                System.Console.Error.WriteLine(message);
            }
            else
            {
                System.Console.WriteLine(message);
            }
        }
        #endregion Private Method

    }

}
