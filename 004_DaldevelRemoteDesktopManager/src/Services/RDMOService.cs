/*
 * Serves the online account and cloud backup features by forwarding login, logout, backup,
 * restore, messaging and error display to the static RDMOManager. IsLogged, LoggedUserName and
 * WebProxy are read from the manager on each access, so they reflect its state at the moment of
 * the read. CreateCloudClient is the one member that builds something. On every call it makes a
 * new RDMOWebApiClient over a fresh RDMOManager.CloudManagerWrapper, separate from the WebProxy
 * instance the manager holds.
 */
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class RDMOService : IRDMOService
    {
        public bool IsLogged
        {
            get
            {
                return RDMOManager.IsLogged;
            }
        }

        public string LoggedUserName
        {
            get
            {
                return RDMOManager.LoggedUserName;
            }
        }

        public string ServiceName
        {
            get
            {
                return "RDMOService";
            }
        }

        public IRDMOClient WebProxy
        {
            get
            {
                return RDMOManager.WebProxy;
            }
        }


        /// <summary>
        /// A settable flag stored in RDMOManager; this service only passes it through in both
        /// directions.
        /// </summary>
        public bool DisableGoOfflineFromLucidLogin
        {
            get { return RDMOManager.DisableGoOfflineFromLucidLogin; }
            set { RDMOManager.DisableGoOfflineFromLucidLogin = value; }
        }

        /// <summary>
        /// The connections text, both counts and manualBackup go to the manager unchanged, and its
        /// RDMOSaveBackupResult is returned as is.
        /// </summary>
        public RDMOSaveBackupResult Backup(BaseConnectionDataSource dataSource,
                                           string connections,
                                           int entryCount,
                                           int itemCount,
                                           bool manualBackup)
        {
            return RDMOManager.Backup(dataSource, connections, entryCount, itemCount, manualBackup);
        }

        /// <summary>
        /// Returns a new client each time, so two calls never share an instance.
        /// </summary>
        public IRDMOClient CreateCloudClient()
        {
            return new RDMOWebApiClient(new RDMOManager.CloudManagerWrapper());
        }

        public RDMOBackupHistory[] GetBackupHistory(string dataSourceName)
        {
            return RDMOManager.GetBackupHistory(dataSourceName);
        }

        public bool Login(bool forcePromptLucid, bool isFirstLogin)
        {
            return RDMOManager.Login(forcePromptLucid, isFirstLogin);
        }

        public void Logout(bool reset)
        {
            RDMOManager.Logout(reset);
        }

        public void ProcessMessages(RDMOLoginEntity rdmoLoginInfo)
        {
            RDMOManager.ProcessMessages(rdmoLoginInfo);
        }

        /// <summary>
        /// Takes a data source name and history ID, the same name GetBackupHistory takes, and
        /// returns the Connection array the manager rebuilds.
        /// </summary>
        public Connection[] Restore(string dataSourceName, int historyId)
        {
            return RDMOManager.Restore(dataSourceName, historyId);
        }

        /// <summary>
        /// body defaults to null and is forwarded with the xml text.
        /// </summary>
        public bool SendSchemaMessage(string xml, string body = null)
        {
            return RDMOManager.SendSchemaMessage(xml, body);
        }

        public void ShowSaveResultError(SaveResult result, string details)
        {
            RDMOManager.ShowSaveResultError(result, details);
        }

        /// <summary>
        /// Maps the fully qualified Daldevel.RemoteDesktopManager.SubscriptionProductType to
        /// RDMOSubscriptionType through the manager.
        /// </summary>
        public RDMOSubscriptionType ToRDMOSubscriptionType(Daldevel.RemoteDesktopManager.SubscriptionProductType subscriptionType)
        {
            return RDMOManager.ToRDMOSubscriptionType(subscriptionType);
        }
    }
}
