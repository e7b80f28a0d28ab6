/*
 * Describes the SonicWall tunnel VPN type, whose user name and password are kept in
 * SonicWall-specific fields on the connection's VPN section. No domain is kept: the getter always
 * returns null and the setter stores nothing.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class SonicWallVPNTypeDescriptor : VPNTypeDescriptor
    {
        public const string APPLICATION_NAME = "SonicWALL Mobile Connect";

        public SonicWallVPNTypeDescriptor() : base(BusinessResources.VPNApplication_SonicWall, SvgNames.SonicWall)
        {
            Category = VPNTypeCategory.Tunnel;
        }

        public override VPNApplication Application => VPNApplication.SonicWall;

        public override bool SupportCredentials => true;

        /// <summary>
        /// Returns null whatever the connection is, which matches SetDomain storing nothing.
        /// </summary>
        public override string GetDomain(Connection connection)
        {                        
            return null;
        }

        public override string GetPassword(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Reads SonicPassword rather than the generic Password field, so credentials saved for
            // other types are not picked up.
            return connection.VPN.SonicPassword;
        }

        public override string GetUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VPN.SonicUserName;
        }

        public override void SetDomain(Connection connection, string domain)
        {
            // no domain here
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return;
            }

            // Writes to the same SonicWall-specific field that GetPassword reads.
            connection.VPN.SonicPassword = password;
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.VPN.SonicUserName = userName;
        }
    }
}
