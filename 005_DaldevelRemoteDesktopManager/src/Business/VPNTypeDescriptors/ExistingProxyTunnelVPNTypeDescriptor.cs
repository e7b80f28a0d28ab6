/*
 * Describes the embedded-only existing proxy tunnel type, which keeps no credentials. Every getter
 * returns null and every setter discards its value, whatever the connection is, including null.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class ExistingProxyTunnelVPNTypeDescriptor : VPNTypeDescriptor
    {
        public ExistingProxyTunnelVPNTypeDescriptor() : base(BusinessResources.VPNApplication_ExistingProxyTunnel, SvgNames.ProxyTunnel)
        {
            Category = VPNTypeCategory.Open;
            IsEmbeddedOnly = true;
        }

        public override VPNApplication Application => VPNApplication.ExistingProxyTunnel;

        /// <summary>
        /// Flags the type as Existing, as every embedded-only descriptor shown here does.
        /// </summary>
        public override bool Existing => true;

        public override string GetDomain(Connection connection)
        {
            return null;
        }

        public override string GetPassword(Connection connection)
        {
            return null;
        }

        public override string GetUserName(Connection connection)
        {
            return null;
        }

        /// <summary>
        /// Left empty, so any domain passed in is dropped and GetDomain still returns null.
        /// </summary>
        public override void SetDomain(Connection connection, string domain)
        {

        }

        public override void SetPassword(Connection connection, string password)
        {

        }

        public override void SetUserName(Connection connection, string userName)
        {

        }
    }
}
