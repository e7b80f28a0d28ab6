/*
 * Reads and writes per-user connection overrides through the Hub API for the vault identified by
 * Parent.ID. While Parent is offline, adding and removing do nothing and reading falls back to the
 * base implementation. Each API call catches ApiException and hands it to Parent when Parent
 * implements IHubApiExceptionHandler, so API errors do not reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubConnectionOverrideSubDataSource : ConnectionOverrideSubDataSource
    {
        /// <summary>
        /// Reports that overrides are saved one at a time, which matches the single-override Add
        /// and Remove calls below.
        /// </summary>
        public override bool AreSavedIndividually => true;
        public override bool IsImportSupported => false;

        public override void AddConnectionOverride(BaseConnectionOverride connectionOverride)
        {
            if (Parent.IsOffline)
                return;
            var vaultId = Parent.ID;
            // The user vault GUID comes from the globally current data source rather than from
            // Parent. A malformed RepositoryID makes Guid.Parse throw FormatException before the
            // try block, so this method does not catch it.
            var userVaultId = Guid.Parse(DataSourceManager.GetCurrentDataSource().RepositoryID);
            try
            {
                DaldevelHubDataSourceManager.AddUserConnectionOverride(vaultId, userVaultId, connectionOverride);

            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        public override List<BaseConnectionOverride> GetConnectionOverrides()
        {
            if (Parent.IsOffline)
                return base.GetConnectionOverrides();
            var vaultId = Parent.ID;
            try
            {
                return DaldevelHubDataSourceManager.GetUserConnectionOverrides(vaultId).ToList();
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                // On an API error the caller still gets the base list instead of null.
                return base.GetConnectionOverrides();
            }
        }

        public override void RemoveConnectionOverride(BaseConnectionOverride connectionOverride)
        {
            if (Parent.IsOffline)
                return;
            var vaultId = Parent.ID;
            var userVaultId = Guid.Parse(DataSourceManager.GetCurrentDataSource().RepositoryID);
            try
            {
                // Only the override's ConnectionID identifies what to delete.
                DaldevelHubDataSourceManager.DeleteUserConnectionOverride(vaultId, userVaultId, connectionOverride.ConnectionID);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        private void HandleApiException(ApiException e)
        {
            var handler = Parent as IHubApiExceptionHandler;
            handler?.HandleApiException(e);
        }
    }
}
