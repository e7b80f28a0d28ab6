/*
 * Marks a credential entry's secure note as RTF when its text contains an RTF header but its type
 * says otherwise.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers.Migrate
{
    public class MigrateRtfSecureNoteAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            bool isMigrate = false;

            if (connection.ConnectionType == ConnectionType.CredentialEntry && connection.DataEntry.SecureNoteRtf != null && connection.DataEntry.SecureNoteRtf.Contains("{\\rtf"))
            {
                // This is computed before the assignment, so an entry already typed RTF reports no
                // change.
                isMigrate = connection.DataEntry.SecureNoteType != SecureNoteType.RTF;
                connection.DataEntry.SecureNoteType = SecureNoteType.RTF;
            }
            return isMigrate;
        }
    }
}
