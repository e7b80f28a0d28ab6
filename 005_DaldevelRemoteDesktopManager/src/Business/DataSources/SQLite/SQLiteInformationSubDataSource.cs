/*
 * Builds the SQLite part of the data source information page. The general and sessions sections
 * are switched off, and AddDetails writes one header and one table into the given StringBuilder.
 * The table shows the database file name with a version and size string, the data source type,
 * whether a password is required, and whether a backup is configured.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.SQLite
{
    public class SQLiteInformationSubDataSource : InformationSubDataSource
    {
        protected override bool ShowGeneral
        {
            get
            {
                return false;
            }
        }

        protected override bool ShowSessions
        {
            get
            {
                return false;
            }
        }

        protected override void AddDetails(StringBuilder sb, OfflineMode offlineMode, string offlineFilePath, string department)
        {
            SQLiteConnectionDataSource sqliteConnectionDataSource = this.Parent as SQLiteConnectionDataSource;
            // Any other parent type adds nothing to the page.
            if (sqliteConnectionDataSource == null)
            {
                return;
            }
            
            // For a Version of 5 this starts as "v1.5"; for a readable file it becomes "v1.5 - "
            // followed by FormatFileSize's text.
            var version = "v1." + Version;
            var databasePath = sqliteConnectionDataSource.DatabasePathExpanded;
            var size = FileUtils.GetFileSize(databasePath);

            // A size of -1 from GetFileSize is treated as unknown, so only the version is shown.
            if (size != -1)
                version += " - " + FormatManager.FormatFileSize(size);

            DataSourceInformationManager.AddHeader(sb, UIResources.mnuMyDataSourceInfo, "HeaderTitle");
            DataSourceInformationManager.BeginTable(sb, null, "Container", "title", null);
            DataSourceInformationManager.AddRow(sb, UIResources.lblDatabase, System.IO.Path.GetFileName(databasePath), version, databasePath, null);
            DataSourceInformationManager.AddRow(sb, UIResources.gbDataSourceType, LocalizationManager.GetEnumText(ConnectionManager.DataSource.DataSourceType), null, null, null);
            DataSourceInformationManager.AddRow(sb, UIResources.lblRequiresPassword, sqliteConnectionDataSource.RequiresPassword, null);
            // Any nonzero BackupConnectionType counts as a configured backup.
            DataSourceInformationManager.AddRow(sb, UIResources.lblBackupConfigured, (int)ConnectionManager.DataSource.BackupConnectionType != 0, null);
            DataSourceInformationManager.EndTable(sb);
        }
    }
}
