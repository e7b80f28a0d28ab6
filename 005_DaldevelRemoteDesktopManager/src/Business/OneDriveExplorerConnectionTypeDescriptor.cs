/*
 * Maps the generic accessors for a OneDrive explorer entry onto connection.SkyDrive.LiveID, which
 * serves as both the user name and the launch parameter. No password is ever exposed or stored:
 * GetHostPassword returns an empty string, and SetHostPassword reports success without writing
 * anything. SetHostUserName will not let an empty value erase a LiveID that is already set. The
 * constructor places the type in the file category with embedded, built-in and credential support.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class OneDriveExplorerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        #region Constructors

        public OneDriveExplorerConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_SkyDrive, ConnectionType.OneDriveExplorer, SvgNames.OneDrive)
        {
            ConnectionCategory = ConnectionCategory.File;
            SupportConnectionOverrides = false;
            SupportEmbedded = true;
            SupportExternal = false;
            SupportBuiltIn = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
        }

        #endregion

        #region Overrides of ConnectionTypeDescriptor

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // An empty string, not null, is always returned.
            return string.Empty;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.SkyDrive.LiveID;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.SkyDrive.LiveID;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            //do not change...
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            // An empty user name is ignored while a LiveID is set. For example, with LiveID "a@b",
            // SetHostUserName(c, "") leaves "a@b" in place, whereas a null or empty LiveID is
            // overwritten even by "".
            if (string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(connection.SkyDrive.LiveID))
            {
                return;
            }

            connection.SkyDrive.LiveID = userName;
        }

        #endregion


    }
}
