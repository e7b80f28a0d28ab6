/*
 * Describes the Google Drive connection type: document category, embedded only, with credential
 * and session recording support. Only the user name is mapped, through the connection's
 * GoogleDrive details, and the Anonymous flag there makes the getter return null.
 */
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoogleDriveConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoogleDriveConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_GoogleDrive, ConnectionType.GoogleDrive, Managers.SvgNames.GoogleDrive)
        {
            this.SupportExternal = false;
            this.ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Document;
            this.SupportLogCloseEmbedded = ConnectionLogCloseMode.LogOnEmbeddedDisplayConnectionFailure;
            this.SupportEmbedded = true;
            this.SupportCredentials = true;
            this.SupportSessionRecording = true;
        }

        public override string GetHostUserName(Connection connection)
        {
            // An anonymous connection reports no user name even if one is stored.
            if (connection is null || connection.GoogleDrive.Anonymous)
            {
                return null;
            }

            return connection.GoogleDrive.UserName;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection is null)
            {
                return;
            }

            connection.GoogleDrive.UserName = userName;

            // Only a non-empty user name clears Anonymous. A null or empty one is stored but
            // leaves the flag as it was, so GetHostUserName may still return null afterwards.
            if (!string.IsNullOrEmpty(userName))
            {
                connection.GoogleDrive.Anonymous = false;
            }
        }
    }
}
