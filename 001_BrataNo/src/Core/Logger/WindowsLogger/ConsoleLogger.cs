/*
 * Writes each message to the console. Error entries go to standard error, and every other level,
 * including Exception, goes to standard output; the sender is not printed.
 */
using BrataNo.Core.CommonTypes.Logger;
using System;

namespace BrataNo.Core.Logger.WindowsLogger
{
    public class ConsoleLogger : BaseLogger
    {
        public ConsoleLogger()
            : base()
        {
        }

        protected override void LogInner(object sender, string message, LogLevelType entryType)
        {
            if (entryType == LogLevelType.Error)
            {
                Console.Error.WriteLine(message);
            }
            else
            {
                Console.WriteLine(message);
            }
        }
    }
}
