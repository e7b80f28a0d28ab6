/*
 * Describes the embedded-only Daldevel Gateway type, which is flagged as existing. It stores user
 * name and password on the connection itself rather than on its VPN section.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class DaldevelGatewayVPNTypeDescriptor : VPNTypeDescriptor
    {
        public DaldevelGatewayVPNTypeDescriptor() : base(BusinessResources.VPNApplication_DaldevelGateway, SvgNames.DaldevelGateway)
        {
            Category = VPNTypeCategory.Open;
            IsEmbeddedOnly = true;
        }

        public override VPNApplication Application => VPNApplication.DaldevelGateway;

        public override bool Existing => true;

        /// <summary>
        /// Hands the password to the connection's own SetPassword. There is no null check here, so
        /// the connection must not be null.
        /// </summary>
        public override void SetPassword(Connection connection, string password)
        {
            connection.SetPassword(password);
        }

        public override void SetUserName(Connection connection, string userName)
        {
            connection.SetUserName(userName);
        }
    }
}
