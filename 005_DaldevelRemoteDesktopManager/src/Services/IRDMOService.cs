/*
 * Service contract for the online service: login and logout, the logged-in state and user name, an
 * IRDMOClient proxy and a cloud client factory, backups with their history and restore, schema
 * messages, display of save errors, and mapping of subscription types.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.RDMOProxy;

    public interface IRDMOService : IService
    {
        bool DisableGoOfflineFromLucidLogin { get; set; }

        bool IsLogged { get; }

        string LoggedUserName { get; }

        IRDMOClient WebProxy { get; }

        IRDMOClient CreateCloudClient();

        /// <summary>
        /// The entry and item counts are plain ints passed alongside the connections string, and
        /// manualBackup marks the kind of call.
        /// </summary>
        RDMOSaveBackupResult Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup);

        RDMOBackupHistory[] GetBackupHistory(string dataSourceName);

        /// <summary>
        /// Both flags are required: one forces the Lucid prompt, the other marks a first login.
        /// </summary>
        bool Login(bool forcePromptLucid, bool isFirstLogin);

        void Logout(bool reset);

        void ProcessMessages(RDMOLoginEntity rdmoLoginInfo);

        /// <summary>
        /// Restore is keyed by a data source name and a history id, and GetBackupHistory takes the
        /// same kind of name.
        /// </summary>
        Connection[] Restore(string dataSourceName, int historyId);

        bool SendSchemaMessage(string xml, string body = null);

        void ShowSaveResultError(SaveResult result, string details);

        RDMOSubscriptionType ToRDMOSubscriptionType(SubscriptionProductType subscriptionType);
    }
}
