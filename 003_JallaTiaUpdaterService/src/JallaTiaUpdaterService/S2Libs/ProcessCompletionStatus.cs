namespace JallaTiaUpdaterService.S2Libs
{
    // These ProcessCompletion values match the values from MSI exact error codes (except -101
    // value, which is used to indicate invalid process completion)
    public enum ProcessCompletionStatus
    {
        /// <summary>
        /// 0 and 3010 count as success; 3010 means the install worked but a restart is still due.
        /// </summary>
        ProcessSuccessful = 0,
        ProcessSuccessfulAndNeedsRestart = 3010,
        /// <summary>
        /// Not an MSI code.
        /// </summary>
        ProcessFailure = -101
    }

}
