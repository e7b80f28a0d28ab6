/*
 * Security features of a hub data source, mostly a fixed set of capability flags, with
 * repositories, users and transfers fetched through DaldevelHubDataSourceManager using the
 * parent's ID. Groups are not supported, so the group and user-group queries return empty arrays.
 * Calls needing the server return early when the parent is offline or not logged in, falling back
 * to offline repositories or returning null. Hub ApiException errors go to the parent when it
 * implements IHubApiExceptionHandler and are otherwise swallowed, leaving null as the result.
 * Administration pages are reached through web URLs built from the hub host.
 */
using System;
using System.Linq;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubSecuritySubDataSource : SecuritySubDataSource
    {
        public override bool IsConnectionUserOverrideSupported
        {
            get { return true; }
        }

        public override bool IsCustomRoleSupported
        {
            get { return true; }
        }

        public override bool IsPrivateVaultDatabaseSupported
        {
            get { return true; }
        }

        public override bool IsPrivateVaultSupported
        {
            get { return true; }
        }

        public override bool IsRepositoryAccessServerSide
        {
            get { return true; }
        }

        public override bool IsRepositorySupported
        {
            get { return true; }
        }

        public override bool IsRepositorySwitchSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Matches the empty group lists returned further down.
        /// </summary>
        public override bool IsSecurityGroupSupported
        {
            get { return false; }
        }

        public override bool IsSupported
        {
            get { return true; }
        }

        public override bool IsTransferRepositorySupported
        {
            get { return true; }
        }

        public override bool IsTransferRepositoryRemote
        {
            get { return true; }
        }

        public override bool IsUserSupported
        {
            get { return true; }
        }

        public override string GetConnectionOverrides()
        {
            // Serializes the parent's current overrides as an encrypted string.
            return ConnectionOverrideSaver.ToStringEncrypted(Parent.ConnectionOverride.GetConnectionOverrides().ToList());
        }

        public override string GetConnectionOverridesHash()
        {
            // A new random GUID on each call, so two successive calls give different values.
            return Guid.NewGuid().ToString();
        }

        public override GroupInfoEntity[] GetGroupInfos()
        {
            return Array.Empty<GroupInfoEntity>();
        }

        public override GroupInfoEntity[] GetGroupInfos(Guid userInfoId)
        {
            return Array.Empty<GroupInfoEntity>();
        }

        public override void TransferConnectionsRemotely(Connection[] connectionsToTransfer, Guid sourceRepositoryID, Guid destinationRepositoryID)
        {
            // Transfers need the server, so nothing happens while offline.
            if (Parent.IsOffline)
            {
                return;
            }

            try
            {
                DaldevelHubDataSourceManager.TransferConnectionsRemotely(Parent.ID, connectionsToTransfer, sourceRepositoryID, destinationRepositoryID);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        public override RepositoryEntity[] GetRepositories(bool includeDefault = false)
        {
            // Without a login the server cannot be asked, so repositories come from the offline
            // store.
            if (!Parent.IsLogged)
            {
                return OfflineManager.GetOfflineRepositories();
            }

            try
            {
                return DaldevelHubDataSourceManager.GetActiveSharedVaults(Parent.ID);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public override UserEntity GetUser()
        {
            // Checks IsOffline, whereas GetUsers checks IsLogged.
            if (Parent.IsOffline)
            {
                return null;
            }

            try
            {
                return DaldevelHubDataSourceManager.GetCurrentUser(Parent.ID);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public override Guid[] GetUserGroupInfos(Guid userInfoID)
        {
            return Array.Empty<Guid>();
        }

        public override Guid[] GetUserGroupInfos()
        {
            return Array.Empty<Guid>();
        }

        public override UserEntity[] GetUsers()
        {
            if (!Parent.IsLogged)
            {
                return null;
            }

            try
            {
                return DaldevelHubDataSourceManager.GetUsers(Parent.ID).ToArray();
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        /// <summary>
        /// Returns null for a parent of another type or for any mode besides Repository, User and
        /// Group.
        /// </summary>
        protected override string GetWebUIUrl(SecurityManagementOpenMode mode)
        {
            if (!(Parent is HubConnectionDataSource hubConnectionDataSource))
            {
                return null;
            }

            string url = hubConnectionDataSource.HubHost;
            // Adds a slash only when the host lacks one, so host "H" and host "H/" both give
            // "H/administration/"; mode User then yields "H/administration/users".
            url += hubConnectionDataSource.HubHost.EndsWith("/") ? string.Empty : "/";
            url += "administration/";
            switch (mode)
            {
                case SecurityManagementOpenMode.Repository:
                    return url + "vaults";
                case SecurityManagementOpenMode.User:
                    return url + "users";
                case SecurityManagementOpenMode.Group:
                    return url + "groups";
                default:
                    return null;
            }
        }

        private void HandleApiException(ApiException e)
        {
            if (Parent is IHubApiExceptionHandler handler)
            {
                handler.HandleApiException(e);
            }
        }
    }
}
