/*
 * Presents the current user's private vault as a data source of its own, while passing nearly
 * everything to a parent HubConnectionDataSource. Most properties, login and every password and
 * sensitive-value resolver forward to the parent. ID is the parent's ID, and RepositoryID is the
 * parent's UserVaultId. Connections are read, saved and deleted through
 * DaldevelHubDataSourceManager using the vault ID together with UserVaultId. It implements
 * IHubApiExceptionHandler by forwarding to the parent, and the Hub sub data sources it creates
 * send their ApiExceptions to any Parent that implements that interface.
 */
using System;
using System.Linq;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPrivateConnectionDataSource : BaseConnectionDataSource, IHubApiExceptionHandler
    {
        public HubPrivateConnectionDataSource(HubConnectionDataSource parent)
        {
            // parent must be assigned first, because SetPrivateVaultMode receives UserVaultId,
            // which reads parent.UserVaultId.
            this.parent = parent;
            this.SetPrivateVaultMode(parent, UserVaultId);
        }

        public override bool CachingEnabled => parent.CachingEnabled;
        public override DataSourceCategory DataSourceCategory => parent.DataSourceCategory;
        public override DataSourceType DataSourceType => parent.DataSourceType;
        public override DataSourceUsage DataSourceUsage => parent.DataSourceUsage;

        public override bool ForceSecureFieldsWhenAvailable => parent.ForceSecureFieldsWhenAvailable;

        public override Guid ID
        {
            // The value set through the setter is returned only when parent is null. With a parent
            // present, setting ID does not change what the getter returns.
            get => parent?.ID ?? internalID;
            set => internalID = value;
        }

        public override bool IsCustomOffline => parent.IsCustomOffline;
        /// <summary>
        /// Reports the parent's custom offline mode availability.
        /// </summary>
        public override bool IsCustomOfflineModeAvailable => parent.IsCustomOfflineModeAvailable;

        public override bool IsLogged => parent.IsLogged;

        public override bool MustResolveSensitiveProperties => parent.MustResolveSensitiveProperties;
        /// <summary>
        /// Exposes the user vault GUID as a string, so anything parsing this RepositoryID gets
        /// UserVaultId back.
        /// </summary>
        public override string RepositoryID => UserVaultId.ToString();
        public override bool SupportOfflineMode => parent.SupportOfflineMode;
        public override string SvgName => parent.SvgName;
        public override string TypeName => parent.TypeName;

        public Guid UserVaultId => parent.UserVaultId;

        protected override OfflineMode OfflineModeOverride => parent.OfflineMode;

        public override bool DeleteConnection(Connection connection)
        {
            try
            {
                // Ordinary entries are deleted from the user vault. For a shared template,
                // DeleteTemplate runs first, and because || short-circuits, DeleteConnection runs
                // only if DeleteTemplate returns false. ID here equals parent.ID whenever parent
                // is set.
                if (!connection.SharedTemplate) return DaldevelHubDataSourceManager.DeleteConnection(parent.ID, UserVaultId, connection.ID);
                return DaldevelHubDataSourceManager.DeleteTemplate(ID, connection.ID) || DaldevelHubDataSourceManager.DeleteConnection(ID, UserVaultId, connection.ID);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return false;
            }
        }

        public override Connection[] GetConnections()
        {
            // Logs in through the parent before the request whenever the parent reports it is not
            // logged in.
            if (!IsLogged) 
                Login();
            try 
            {
                // On an API error this returns null, not an empty array.
                return DaldevelHubDataSourceManager.GetConnections(parent.ID, UserVaultId).Where(c => !c.SharedTemplate).ToArray(); // Shared templates are not supported in private mode
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public void HandleApiException(ApiException e) => parent.HandleApiException(e);

        /// <summary>
        /// Both always report a change, so any check based on them never treats security or the
        /// session as unchanged.
        /// </summary>
        public override bool HasSecurityChanged() => true;
        public override bool HasSessionChanged() => true;

        public override void Login() => parent.Login();

        public override string ResolvePassword(string password)
        {
            return parent.ResolvePassword(password);
        }

        public override void ResolvePasswords(Connection connection)
        {
            parent.ResolvePasswords(connection);
        }

        public override void ResolvePasswords(Connection connection, AttachmentItem attachmentItem)
        {
            parent.ResolvePasswords(connection, attachmentItem);
        }

        public override string ResolveSensitive(string sensitiveValue)
        {
            return parent.ResolveSensitive(sensitiveValue);
        }

        public override string ResolveSensitiveOrPassword(string value)
        {
            return parent.ResolveSensitiveOrPassword(value);
        }

        public override string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            return parent.ResolveSensitiveOrPassword(connection, value);
        }

        public override string ResolveSensitiveOrPassword(Connection connection, PasswordHistory passwordHistory)
        {
            return parent.ResolveSensitiveOrPassword(connection, passwordHistory);
        }

        public override void ResolveSensitives(Connection connection)
        {
            parent.ResolveSensitives(connection);
        }

        public override Nullable<bool> SaveConnection(Connection connection)
        {
            try
            {
                // The Hub's result is passed through unchanged, and an API error yields false
                // rather than null.
                return DaldevelHubDataSourceManager.SaveConnection(parent.ID, UserVaultId, connection);
            }
            catch (ApiException e)
            {
                parent.HandleApiException(e);
                return false;
            }
        }
        
        public bool IsSupportedSince(string version)
        {
            return parent.IsSupportedSince(version);
        }

        /// <summary>
        /// Set once in the constructor and read by every delegating member.
        /// </summary>
        private readonly HubConnectionDataSource parent;
        /// <summary>
        /// Backing value that ID returns only when parent is null.
        /// </summary>
        private Guid internalID;
        /// <summary>
        /// The copy wraps the same parent, so it resolves to the same vault ID and UserVaultId.
        /// </summary>
        protected override BaseConnectionDataSource Create()
        {
            return new HubPrivateConnectionDataSource(parent);
        }

        /// <summary>
        /// Each factory returns a new instance of the Hub-specific sub data source.
        /// </summary>
        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new HubAttachmentSubDataSource();
        }

        protected override ConnectionOverrideSubDataSource CreateConnectionOverrideSubDataSource()
        {
            return new HubConnectionOverrideSubDataSource();
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new HubHandbookSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new HubLogSubDataSource();
        }

        protected override MRUSubDataSource CreateMRUSubDataSource()
        {
            return new HubMRUSubDataSource();
        }

        protected override OfflineSubDataSource CreateOfflineSubDataSource()
        {
            return new HubOfflineSubDataSource();
        }

        protected override PasswordHistorySubDataSource CreatePasswordHistorySubDataSource()
        {
            return new HubPasswordHistorySubDataSource();
        }

        /// <summary>
        /// Security is the one difference from the shared vault: the private variant grants
        /// administrator rights in GetUser.
        /// </summary>
        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new HubPrivateSecuritySubDataSource();
        }
    }
}
