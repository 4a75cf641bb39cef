namespace BrataNo.Core.Common.Wrapper.DataRequest
{
    /// <summary>
    /// Enum type that determines request type.
    /// </summary>
    public enum JsonRequestType
    {
        /// <summary>
        /// Validation request type.
        /// </summary>
        Validate,
        
        /// <summary>
        /// Multi launch request type.
        /// </summary>
        MultiLaunch,

        /// <summary>
        /// Launch request type.
        /// </summary>
        Launch, 

        /// <summary>
        /// Retrieve message request type.
        /// </summary>
        RetrieveMessage,

        /// <summary>
        /// Aquire launch information request type.
        /// </summary>
        GetLaunchInfo
    }
}
