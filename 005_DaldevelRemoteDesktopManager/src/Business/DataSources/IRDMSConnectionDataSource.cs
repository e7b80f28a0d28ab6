/*
 * Describes what a server-backed data source offers: a read-only web API client and server info,
 * settable connection values (server, user name, password, repository id, and Azure AD or Windows
 * authentication flags), an offline display flag, and lookups for settings by repository id and
 * for credential entry details by connection Guid.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public interface IRDMSConnectionDataSource
    {

	    RDMSWebApiClient Client { get; }

	    WebServerInfo ServerInfo { get; }

		string Server { get; set; }

        string UserName { get; set; }

        string Password { get; set; }

        string RepositoryID { get; set; }

        bool UseAzureADAuthentication { get; set; }

        bool UseWindowsAuthentication { get; set; }

        bool CanShowOffline { get; set; }

        DataSourceSettings GetDataSourceSettings(string repositoryID);

	    CredentialEntryDetails GetCredentialEntryDetails(Guid connectionId);
    }
}
