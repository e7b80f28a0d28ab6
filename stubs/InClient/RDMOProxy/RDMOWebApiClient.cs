// Stand-in for Daldevel.RemoteDesktopManager.RDMOProxy, the maker's client of its online service
// (backups, custom installers, user licences, online drive, support messages). It is compiled
// into the program because it takes the program's own types. The service is not here: its users
// are kept in the local "rdmo" data (see Stubs.LocalData: [{ "Email", "Password" }]), a sign-in
// without a password asks for it in the program's login prompt and a wrong one is refused; the
// account is the signed-in e-mail; the online backups ("rdmo-backups") and the support messages
// sent ("rdmo-support") are kept in local data too, the online drive's files by OnlineDriveFiles.
// Every other call fails with the WebException of an unreachable server; nothing is invented, and
// so no licence is ever handed out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Daldevel.Cloud.ApiWrapper;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    public interface ICloudDataSource
    {
        string Server { get; }

        bool RequiresCloudAuthentication { get; }

        void Login();

        void Logoff(bool resetCredentials);
    }

    public interface IRDMOClient
    {
        string Email { get; }

        string BearerToken { get; }

        bool UserCanceled { get; set; }

        string Host { get; }

        string Database { get; }

        RDMOLoginEntity Login(string userName, string password, bool forcePrompt, string source, string applicationPassword = null);

        void PersistHeader(RDMOLoginEntity loginInfo);

        void ResetWebClient();

        void Logout();

        RDMODriveDataSourceInfo[] GetDriveDataSources();

        string GetDriveConnectionsFileUrl(string fileName);

        AccountInfoEntity GetAccountInfo();

        string[] GetBackupDataSources();

        RDMOBackupHistory[] GetBackupHistory(string dataSourceName);

        RDMOCustomInstaller[] GetCustomInstallers();

        RDMOCustomInstallerTemplate[] GetCustomInstallerTemplates();

        RDMOUserLicense[] GetUserLicenses();

        BaseResultEntity AddCustomInstaller(RDMOCustomInstaller customInstaller, byte[] data);

        BaseResultEntity DeleteBackup(string dataSourceName);

        BaseResultEntity DeleteBackupHistory(string dataSourceName, int historyId);

        BaseResultEntity DeleteCustomInstaller(string customInstallerId);

        BaseResultEntity SaveUserLicense(RDMOUserLicense userLicense);

        RDMOSaveBackupResult SaveBackupHistory(RDMOSaveBackupInfo backupInfo, byte[] data);

        byte[] RestoreBackupHistory(string dataSourceName, int historyId);

        RDMOSaveBackupResult SaveBackupHistoryNote(string dataSourceName, int historyId, string note);

        RDMOSaveBackupResult StarBackupHistory(string dataSourceName, int historyId, bool star);

        void SendSupportMessage(string companyName, string email, string subject, string message, string information, string application, List<RDMOEmailAttachment> attachments);

        void SendErrorMessage(string companyName, string email, string message, string details, string productInformation);
    }

    public class RDMOWebApiClient : IRDMOClient
    {
        private readonly ICloudDataSource dataSource;
        private CloudWebClient webClient;

        public RDMOWebApiClient(ICloudDataSource dataSource)
        {
            this.dataSource = dataSource;
        }

        public string InitialUserName { get; set; }

        public string Email { get; private set; }

        public string BearerToken => webClient?.DaldevelLoginCredentials?.BearerToken;

        public bool UserCanceled { get; set; }

        public string Host => dataSource?.Server;

        public string Database { get; private set; }

        public CloudWebClient WebClient => webClient ?? (webClient = new CloudWebClient(dataSource?.Server, null));

        /// <summary>
        /// Signs in a user of the local "rdmo" data; without a password it is asked for.
        /// </summary>
        public RDMOLoginEntity Login(string userName, string password, bool forcePrompt, string source, string applicationPassword = null)
        {
            Email = userName ?? InitialUserName;
            if (password == null)
            {
                var prompt = UIService.ShowRDMOLogin(Email, string.Empty, RDMOLoginMode.Default);
                UserCanceled = prompt.Canceled;
                if (prompt.Canceled)
                {
                    return null;
                }
                Email = prompt.Email;
                password = prompt.Password;
            }
            var user = LocalData.Read("rdmo").OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["Email"], Email, StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user["Password"] != password)
            {
                return new RDMOLoginEntity { Result = RDMOLoginResult.UnknownUsername };
            }
            WebClient.DaldevelLoginCredentials.Email = Email;
            return new RDMOLoginEntity { Result = RDMOLoginResult.Success, DataSourceName = Email };
        }

        public void PersistHeader(RDMOLoginEntity loginInfo)
        {
            Database = loginInfo?.DataSourceName;
        }

        public void ResetWebClient()
        {
            webClient = null;
        }

        public void Logout()
        {
            Email = null;
            Database = null;
        }

        public RDMODriveDataSourceInfo[] GetDriveDataSources()
        {
            var folder = OnlineDriveFiles.Folder(SignedIn());
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(f => new RDMODriveDataSourceInfo { Name = Uri.EscapeDataString(Path.GetFileName(f)) }).ToArray() : new RDMODriveDataSourceInfo[0];
        }

        public string GetDriveConnectionsFileUrl(string fileName) => OnlineDriveFiles.Uri + Uri.EscapeDataString(SignedIn()) + "/" + Uri.EscapeDataString(fileName);

        public AccountInfoEntity GetAccountInfo() => new AccountInfoEntity { Email = Email };

        public string[] GetBackupDataSources() => Backups(null).Select(b => (string)b["DataSourceName"]).Distinct().ToArray();

        public RDMOBackupHistory[] GetBackupHistory(string dataSourceName) => Backups(dataSourceName).Select(b => b.ToObject<RDMOBackupHistory>()).OrderByDescending(b => b.ID).ToArray();

        public RDMOCustomInstaller[] GetCustomInstallers() => throw Unreachable();

        public RDMOCustomInstallerTemplate[] GetCustomInstallerTemplates() => throw Unreachable();

        public RDMOUserLicense[] GetUserLicenses() => throw Unreachable();

        public BaseResultEntity AddCustomInstaller(RDMOCustomInstaller customInstaller, byte[] data) => throw Unreachable();

        public BaseResultEntity DeleteBackup(string dataSourceName) => throw Unreachable();

        public BaseResultEntity DeleteBackupHistory(string dataSourceName, int historyId) => new BaseResultEntity { Result = ChangeBackup(dataSourceName, historyId, b => b.Remove()) ? SaveResult.OK : SaveResult.Error };

        public BaseResultEntity DeleteCustomInstaller(string customInstallerId) => throw Unreachable();

        public BaseResultEntity SaveUserLicense(RDMOUserLicense userLicense) => throw Unreachable();

        public RDMOSaveBackupResult SaveBackupHistory(RDMOSaveBackupInfo backupInfo, byte[] data)
        {
            var backups = LocalData.Read("rdmo-backups");
            var backup = JObject.FromObject(backupInfo);
            backup["Email"] = Email;
            backup["ID"] = backups.Select(b => (int)b["ID"]).DefaultIfEmpty().Max() + 1;
            backup["UtcDate"] = DateTime.UtcNow;
            backup["Data"] = data;
            backups.Add(backup);
            LocalData.Write("rdmo-backups", backups);
            return RDMOSaveBackupResult.Success;
        }

        public byte[] RestoreBackupHistory(string dataSourceName, int historyId) => (byte[])Backups(dataSourceName).FirstOrDefault(b => (int)b["ID"] == historyId)?["Data"];

        public RDMOSaveBackupResult SaveBackupHistoryNote(string dataSourceName, int historyId, string note) => ChangeBackup(dataSourceName, historyId, b => b["Note"] = note) ? RDMOSaveBackupResult.Success : RDMOSaveBackupResult.Error;

        public RDMOSaveBackupResult StarBackupHistory(string dataSourceName, int historyId, bool star) => ChangeBackup(dataSourceName, historyId, b => b["Star"] = star) ? RDMOSaveBackupResult.Success : RDMOSaveBackupResult.Error;

        public void SendSupportMessage(string companyName, string email, string subject, string message, string information, string application, List<RDMOEmailAttachment> attachments)
        {
            var messages = LocalData.Read("rdmo-support");
            messages.Add(JObject.FromObject(new { companyName, email, subject, message, information, application, attachments }));
            LocalData.Write("rdmo-support", messages);
        }

        public void SendErrorMessage(string companyName, string email, string message, string details, string productInformation) => throw Unreachable();

        private IEnumerable<JObject> Backups(string dataSourceName, JArray backups = null)
        {
            return (backups ?? LocalData.Read("rdmo-backups")).OfType<JObject>().Where(b => string.Equals((string)b["Email"], Email, StringComparison.OrdinalIgnoreCase)
                && (dataSourceName == null || (string)b["DataSourceName"] == dataSourceName));
        }

        /// <summary>
        /// Changes one of the account's backups in the local data and keeps it; false when there is no such backup.
        /// </summary>
        private bool ChangeBackup(string dataSourceName, int historyId, Action<JObject> change)
        {
            var backups = LocalData.Read("rdmo-backups");
            var backup = Backups(dataSourceName, backups).FirstOrDefault(b => (int)b["ID"] == historyId);
            if (backup == null)
            {
                return false;
            }
            change(backup);
            LocalData.Write("rdmo-backups", backups);
            return true;
        }

        /// <summary>
        /// The signed-in account; the service refuses the calls of a client that has not signed in.
        /// </summary>
        private string SignedIn()
        {
            return Database ?? throw new WebException("401 Unauthorized", WebExceptionStatus.ProtocolError);
        }

        private WebException Unreachable()
        {
            return new WebException("Unable to connect to the remote server " + dataSource?.Server, WebExceptionStatus.ConnectFailure);
        }
    }
}
