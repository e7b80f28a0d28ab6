/*
 * Describes the VPN link type in the Open category. It overrides only the credential setters,
 * which write user name and password onto the connection's VPN section and ignore a null
 * connection.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class VPNLinkTypeDescriptor : VPNTypeDescriptor
    {
        public VPNLinkTypeDescriptor() : base(BusinessResources.VPNApplication_VPNLink, SvgNames.CustomVPN)
        {
            Category = VPNTypeCategory.Open;
        }

        public override VPNApplication Application => VPNApplication.VPNLink;

        /// <summary>
        /// Stores the password in the generic VPN Password field. It does nothing when the
        /// connection is null.
        /// </summary>
        public override void SetPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return;
            }

            connection.VPN.Password = password;
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.VPN.UserName = userName;
        }
    }
}
