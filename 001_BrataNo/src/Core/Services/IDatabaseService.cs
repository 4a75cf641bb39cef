namespace BrataNo.Core.Services
{
    /// <summary>
    /// Port associations are keyed by user SID. GenerateAndSavePort both finds a port and stores
    /// the association, and its search starts from startPort.
    /// </summary>
    public interface IDatabaseService : global::Services.IService
    {
        /// <summary>
        /// Deletes ports currently associated with user being used as key.
        /// </summary>
        /// <param name="userSid">User to search the associated ports for.</param>
        void DeletePortAssociationOnShutdown(string userSid);


        /// <summary>
        /// Generates open port for Cloudpaging Player streaming purposes. After the port is found the service also stores the association in the database.
        /// </summary>
        /// <param name="userSid">User id.</param>
        int GenerateAndSavePort(string userSid, int startPort);


        /// <summary>
        /// Refreshes access time of port association.
        /// </summary>
        void RefreshPortAssociationAccessTime();
    }
}
