/*
 * Forwards connection-state operations (check-out and check-in, edit locks, closed marks) to the
 * parent data source's Client. Each method first runs the same guards: IsSupported, the engine's
 * AllowConnectionStates setting, a non-empty connection id where one is taken, and the offline
 * flag. Any failed guard returns false or null without contacting the client.
 * DeleteAllStatesFromConnection chains three of the other methods, so their guards run again for
 * each call.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using Results;
    using System;

    public class RDMSStateSubDataSource : StateSubDataSource
    {
        #region Properties

        public override bool IsSupported => true;
        public override bool IsSupportedCheckInOverride => true;
        /// <summary>
        /// Unlike the two constant flags, this one depends on the capability the server reports,
        /// and MarkAsClosedRunnings checks it as an extra guard.
        /// </summary>
        public override bool IsSupportedMarkAsClosedRunnings => this.DataSource.ServerInfo.SupportsMarkAsClosedRunnings;

        /// <summary>
        /// Parent cast with as, so a parent of another type yields null instead of the cast itself
        /// throwing.
        /// </summary>
        protected RDMSConnectionDataSource DataSource => this.Parent as RDMSConnectionDataSource;
          
        #endregion

        /// <summary>
        /// Among the write methods, only this one reads the server reply: it returns true just when
        /// the result equals SaveResult.Save, so a refused check-in reports false.
        /// </summary>
        public override bool CheckIn(Guid connectionID)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (connectionID == Guid.Empty)
                return false;

            if (Managers.OfflineManager.IsOffline)
                return false;

            return this.DataSource.Client.CheckIn(connectionID).Result == SaveResult.Save;
            
        }

        public override bool CheckOut(Connection connection, string comment, DateTime? expirationDate)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (connection.ID == Guid.Empty)
                return false;

            if (Managers.OfflineManager.IsOffline)
                return false;

            // The client call's outcome is not inspected, so true means the guards passed and the
            // request was issued without throwing. LockEdit, MarkAsClosed, MarkAsClosedRunnings
            // and ReleaseLockEdit follow the same pattern.
            this.DataSource.Client.CheckOut(connection.ID, comment, expirationDate);

            return true;
        }

        /// <summary>
        /// Clears every kind of state for one connection by chaining three calls. Their results are
        /// ignored, so true only means these guards passed.
        /// </summary>
        public override bool DeleteAllStatesFromConnection(Guid connectionID)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (Managers.OfflineManager.IsOffline)
                return false;

            if (connectionID == Guid.Empty)
                return false;

            if (this.DataSource == null)
                return false;

            // Order is check-in, then closing running sessions, then releasing the edit lock.
            // MarkAsClosedRunnings returns false without acting when the server lacks that
            // capability, and each call re-checks the settings and the offline flag.
            this.CheckIn(connectionID);
            this.MarkAsClosedRunnings(connectionID);
            this.ReleaseLockEdit(connectionID);

            return true;
        }

        /// <summary>
        /// Returns null, not an empty array, when states are unsupported, disabled or offline, so
        /// callers must tell "no data" apart from "no states".
        /// </summary>
        public override ConnectionStateInformation[] GetAllConnectionStates()
        {
            if (!this.IsSupported)
                return null;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return null;


            if (Managers.OfflineManager.IsOffline)
                return null;

            return this.DataSource.Client.GetAllConnectionStates();
        }

        /// <summary>
        /// The id arrives as a string. A non-empty value that is not a valid GUID makes Guid.Parse
        /// throw FormatException instead of returning null, and GetLockEdit handles its id the same
        /// way.
        /// </summary>
        public override ConnectionStateInformationDetail GetCheckOut(string connectionID, bool canRetry = true)
        {
            if (!this.IsSupported)
                return null;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return null;

            if (string.IsNullOrEmpty(connectionID))
                return null;

            if (Managers.OfflineManager.IsOffline)
                return null;

            return this.DataSource.Client.GetCheckOut(Guid.Parse(connectionID));
        }

        public override ConnectionStateInformationDetail GetLockEdit(string connectionID)
        {
            if (!this.IsSupported)
                return null;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return null;

            if (string.IsNullOrEmpty(connectionID))
                return null;

            if (Managers.OfflineManager.IsOffline)
                return null;

            return this.DataSource.Client.GetLockEdit(Guid.Parse(connectionID));
        }

        public override bool LockEdit(Connection connection)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (connection.ID == Guid.Empty)
                return false;

            if (Managers.OfflineManager.IsOffline)
                return false;

            this.DataSource.Client.LockEdit(connection.ID);

            return true;
        }

        public override bool MarkAsClosed(Guid connectionID)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (connectionID == Guid.Empty)
                return false;

            if (Managers.OfflineManager.IsOffline)
                return false;

            this.DataSource.Client.MarkAsClosed(connectionID);

            return true;
        }

        public override bool MarkAsClosedRunnings(Guid connectionID)
        {
            if (!this.IsSupported)
                return false;

            // This guard makes the method return false on servers that don't report support,
            // before any setting or id check runs.
            if (!this.IsSupportedMarkAsClosedRunnings)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (connectionID == Guid.Empty)
                return false;

            if (Managers.OfflineManager.IsOffline)
                return false;

            this.DataSource.Client.MarkAsClosedRunnings(connectionID);

            return true;
        }

        public override bool ReleaseLockEdit(Guid connectionID)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (connectionID == Guid.Empty)
                return false;

            if (Managers.OfflineManager.IsOffline)
                return false;

            this.DataSource.Client.ReleaseLockEdit(connectionID);

            return true;
        }
    }
}
