/*
 * Turns off resilient database connection handling in SQLServerConnectionDataSource for the span
 * of a using block. It raises a shared counter on construction and lowers it on Dispose, so nested
 * disablers stack on that counter.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ResilientDatabaseConnectionHandlingDisabler : IDisposable
    {
        public ResilientDatabaseConnectionHandlingDisabler()
        {
            SQLServerConnectionDataSource.DisableResilientDatabaseConnectionHandling++;
        }

        public void Dispose()
        {
            SQLServerConnectionDataSource.DisableResilientDatabaseConnectionHandling -= 1;
            // Clamped at zero, so an extra Dispose cannot leave the counter negative.
            if (SQLServerConnectionDataSource.DisableResilientDatabaseConnectionHandling < 0)
            {
                SQLServerConnectionDataSource.DisableResilientDatabaseConnectionHandling = 0;
            }
        }
    }
}
