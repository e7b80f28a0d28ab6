/*
 * Writes the details section of the data source information view into a StringBuilder as table
 * rows. It first reads name and description from the server through the client. It then adds rows
 * for identity and version data, followed by the offline mode and its policy, data source and user
 * settings, and finally vault rows. Nothing is written if Parent is not an
 * RDMSConnectionDataSource. BeginTable and EndTable bracket every row, so any new row must go
 * between them.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Globalization;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class RDMSInformationSubDataSource : InformationSubDataSource
    {
        protected override void AddDetails(StringBuilder sb, OfflineMode offlineMode, string offlineFilePath, string department)
        {
            if (!(Parent is RDMSConnectionDataSource dataSource))
            {
                return;
            }

            // This makes one server round trip each time the details are built.
            DataSourceInfoEntity info = dataSource.Client.GetDataSourceInfo();

            DataSourceInformationManager.AddHeader(sb, UIResources.mnuMyDataSourceInfo, "HeaderTitle");
            DataSourceInformationManager.BeginTable(sb, null, "Container", "title");
            DataSourceInformationManager.AddRow(sb, UIResources.lblName, info.Name);
            DataSourceInformationManager.AddRow(sb, UIResources.lblDescription, info.Description);
            DataSourceInformationManager.AddRow(sb, UIResources.lblServerUrl, dataSource.Server);
            DataSourceInformationManager.AddRow(sb, UIResources.gbDataSourceType, ConnectionManager.DataSource.DataSourceType.GetEnumText());

            // Both IDs are upper-cased with the invariant culture, so they display the same way
            // whatever the user's locale.
            DataSourceInformationManager.AddRow(sb, UIResources.lblDataSourceID, dataSource.ID.ToString().ToUpperInvariant(), null, null, null);
            DataSourceInformationManager.AddRow(sb, UIResources.lblDatabaseID, dataSource.DBID.ToUpperInvariant(), null, null, null);

            DataSourceInformationManager.AddRow(sb, UIResources.lblServiceType, "WebApi");
            // The server and database version rows appear only after a login has filled LoginInfo.
            if (dataSource.LoginInfo != null)
            {
                DataSourceInformationManager.AddRow(sb, UIResources.lblServer, dataSource.LoginInfo.ServerVersion);
                // The database version is shown with a fixed "v1." prefix; for example, a
                // DatabaseVersion of 5 shows as "v1.5".
                DataSourceInformationManager.AddRow(sb, UIResources.lblDatabase, "v1." + dataSource.LoginInfo.DatabaseVersion.ToString(CultureInfo.InvariantCulture));
            }

            if (dataSource.LoginInfo?.User != null)
            {
                DataSourceInformationManager.AddRow(sb, UIResources.lblLoginType, dataSource.LoginInfo.User.UserSecurity.ServerUserTypeString);
            }

            // Besides the mode text, this row carries the formatted size of the offline file and
            // its path.
            DataSourceInformationManager.AddRow(sb, UIResources.lblOfflineMode, offlineMode.GetEnumText(), FormatManager.FormatFileSize(OfflineManager.OfflineFileSize(Parent)), offlineFilePath);

            // Four HTML non-breaking spaces indent the following rows in both columns, so they
            // read as sub-items of the offline mode row.
            var strPad = "&nbsp;&nbsp;&nbsp;&nbsp;";
            DataSourceInformationManager.AddRow(sb, strPad + UIResources.lblGroupPolicySettings, strPad + PolicyManager.Policy.OfflineMode.GetEnumText());
            DataSourceInformationManager.AddRow(sb, strPad + UIResources.lblDataSourceSettings, strPad + Parent.Engine.DataSourceSettings.OfflineMode.GetEnumText());
            DataSourceInformationManager.AddRow(sb, strPad + UIResources.lblUserSettings, strPad + SecurityManager.CustomSecurity.OfflineMode.GetEnumText());

            // When offline mode is enabled, the config row shows how sessions are cached;
            // otherwise it repeats the offline mode, for example Disabled.
            if (Parent.OfflineMode == OfflineMode.Enabled || Parent.OfflineMode == OfflineMode.EnabledWithUserSettings)
            {
                DataSourceInformationManager.AddRow(sb, strPad + UIResources.lblDataSourceConfig, strPad + Parent.SessionCachingType.GetEnumText());
            }
            else
            {
                DataSourceInformationManager.AddRow(sb, strPad + UIResources.lblDataSourceConfig, strPad + Parent.OfflineMode.GetEnumText());
            }

            // A missing repository counts as allowing offline use; only a repository whose
            // IsAllowedOffline is false shows the disabled text.
            var saveAllowedOffline = ConnectionManager.DataSource.Repository == null || ConnectionManager.DataSource.Repository.IsAllowedOffline ? UIResources.lblAllowOffline : BusinessResources.OfflineMode_Disabled;

            DataSourceInformationManager.AddRow(sb, strPad + UIResources.lblVault, strPad + saveAllowedOffline);
            DataSourceInformationManager.AddRow(sb, UIResources.lblVault, RepositoryManager.RepositoryName);

            DataSourceInformationManager.EndTable(sb);
        }
    }
}
