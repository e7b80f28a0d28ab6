/*
 * Defines a base for connection state operations (check-in and check-out, edit locks, running and
 * closed markers) in which every member is virtual and returns a neutral result: false, an empty
 * array, null, or nothing. A data source that supports state tracking overrides these members, and
 * callers can check IsSupported first, which is false here.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.Results;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class StateSubDataSource : SubDataSource
    {
        public virtual bool IsSupported => false;

        /// <summary>
        /// Unlike the other flags, this one defaults to true, so a subclass that does not override
        /// it reports support for check-in override.
        /// </summary>
        public virtual bool IsSupportedCheckInOverride => true;

        public virtual bool IsSupportedMarkAsClosedRunnings => false;

        public virtual bool CheckIn(Guid connectionID)
        {
            return false;
        }

        public virtual bool CheckOut(Connection connection, string comment, DateTime? expirationDate)
        {
            return false;
        }

        public virtual bool DeleteAllStatesFromConnection(Guid connectionID)
        {
            return false;
        }

        /// <summary>
        /// This returns an empty array, while GetAllConnectionStates and the detail getters below
        /// return null, so callers must handle both results.
        /// </summary>
        public virtual string[] GetRunningConnections()
        {
            return new string[0];
        }

        public virtual ConnectionStateInformation[] GetAllConnectionStates()
        {
            return null;
        }

        public virtual ConnectionStateInformationDetail GetCheckOut(string connectionID, bool canRetry = true)
        {
            return null;
        }

        public virtual ConnectionStateInformationDetail GetLockEdit(string connectionID)
        {
            return null;
        }

        public virtual bool LockEdit(Connection connection)
        {
            return false;
        }

        public virtual bool MarkAsClosed(Guid connectionID)
        {
            return false;
        }

        public virtual bool MarkAsClosedRunnings(Guid connectionID)
        {
            return false;
        }

        public virtual void MarkAsRunnning(Guid connectionID)
        {
        }

        public virtual bool ReleaseLockEdit(Guid connectionID)
        {
            return false;
        }
    }
}
