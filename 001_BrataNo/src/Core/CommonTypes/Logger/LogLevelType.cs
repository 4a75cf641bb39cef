/*
 * Numbers the log levels from 1 for Exception through 5 for Verbose.
 */
using System;

namespace BrataNo.Core.CommonTypes.Logger
{
    public enum LogLevelType
    {
        Exception = 1,
        Error = 2,
        Warning = 3,
        Information = 4,
        Verbose = 5
    }
}
