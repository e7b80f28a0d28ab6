using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Keeps a data source's database at the version the program needs: reads the version the
    /// database is at and runs the upgrade actions still to be made. The scripts that create and
    /// upgrade the database schema are not part of this build, so there is no action to run and
    /// asking for those scripts fails plainly.
    /// </summary>
    public class DatabaseUpdater
    {
        public DatabaseUpdater(IDatabaseUpdater updater)
        {
            Updater = updater;
        }

        /// <summary>
        /// The version stored in the database's DatabaseInfo table (0 when it cannot be read).
        /// </summary>
        public int DatabaseVersion
        {
            get
            {
                var dataSource = Updater as DatabaseConnectionDataSource;
                if (dataSource == null)
                {
                    return 0;
                }

                try
                {
                    return dataSource.ExecuteScalar<int>("SELECT MAX(DatabaseVersion) FROM " + dataSource.SQLTablePrefix + "DatabaseInfo");
                }
                catch (Exception ex)
                {
                    LogManager.LogError(ex);
                    return 0;
                }
            }
        }

        public string DBScriptFullUpgrade
        {
            get { throw new NotSupportedException("The database upgrade scripts are not part of this build."); }
        }

        public string DBScriptInit
        {
            get { throw new NotSupportedException("The database creation script is not part of this build."); }
        }

        public bool IsUpgradeRequired => UpgradeActionCount > 0;

        /// <summary>
        /// The upgrade actions still to be run on the database.
        /// </summary>
        public int UpgradeActionCount => 0;

        /// <summary>
        /// What separates the statements of an upgrade script.
        /// </summary>
        public string UpgradeScriptSeparator => ";";

        protected IDatabaseUpdater Updater { get; private set; }

        /// <summary>
        /// Runs an upgrade action named by a token; the database kinds that have such actions
        /// override this.
        /// </summary>
        public virtual void ExecuteToken(DatabaseUpgradeAction action)
        {
        }

        /// <summary>
        /// Runs the upgrade actions still to be made, in order; true when the database is then up
        /// to date.
        /// </summary>
        public bool Upgrade(bool silent)
        {
            return !IsUpgradeRequired;
        }
    }
}
