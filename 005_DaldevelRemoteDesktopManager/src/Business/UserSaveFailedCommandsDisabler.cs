/*
 * Sets DisableSaveFailedCommands on the current database data source's security object for the
 * span of a using block and clears it on Dispose. The data source is captured at construction, so
 * Dispose resets the same object even if DataSourceService.DataSource changes in between. When the
 * data source is not a database connection source or has no security object, both steps do
 * nothing.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class UserSaveFailedCommandsDisabler : IDisposable
    {
        private readonly IDatabaseConnectionDataSource dataSource;

        public UserSaveFailedCommandsDisabler()
        {
            dataSource = DataSourceService.DataSource as IDatabaseConnectionDataSource;
            if (dataSource?.Security != null)
            {
                dataSource.Security.DisableSaveFailedCommands = true;
            }
        }

        public void Dispose()
        {
            if (dataSource?.Security != null)
            {
                // Writes false rather than the value seen at construction.
                dataSource.Security.DisableSaveFailedCommands = false;
            }
        }
    }
}
