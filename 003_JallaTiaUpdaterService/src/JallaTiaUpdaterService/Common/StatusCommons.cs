/*
 * Defines shared status codes: positive for valid, negative for invalid or fatal.
 */
namespace JallaTiaUpdaterService.Common
{
    public abstract class StatusCommons
    {
        /// <summary>
        /// Same value as ProcessCompletionStatus.ProcessFailure.
        /// </summary>
        public static readonly int INVALID_STATUS = -101;
        public static readonly int FATAL_STATUS = -1;
        public static readonly int VALID_STATUS = 1;
    }
}
