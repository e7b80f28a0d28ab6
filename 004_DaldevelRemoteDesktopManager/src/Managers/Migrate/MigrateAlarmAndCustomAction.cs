/*
 * Moves a credential entry's alarm and custom values out of their legacy data blobs into the typed
 * Alarms and Others collections. It returns true only when at least one blob held data.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers.Migrate
{
    public class MigrateAlarmAndCustomAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            // Only credential entries carry these blobs, so every other connection type reports no
            // change.
            if (connection.ConnectionType != ConnectionType.CredentialEntry) return false;

            var alarm = connection.DataEntry.Find(DataEntryConnectionType.Alarms);
            var custom = connection.DataEntry.Find(DataEntryConnectionType.Other);

            var migrate = false;

            if (alarm != null && !string.IsNullOrEmpty(alarm.SafeData))
            {
                connection.DataEntry.Alarms = connection.DataEntry.GetDataEntryAlarmValues();
                // Clearing the blob after copying means a later run finds it empty and skips it.
                alarm.SafeData = string.Empty;
                migrate = true;
            }

            if (custom != null && !string.IsNullOrEmpty(custom.SafeData))
            {
                connection.DataEntry.Others = connection.DataEntry.GetDataEntryOtherValues();
                custom.SafeData = string.Empty;
                migrate = true;
            }

            return migrate;
        }
    }
}
