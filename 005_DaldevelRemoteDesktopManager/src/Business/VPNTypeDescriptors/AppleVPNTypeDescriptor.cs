/*
 * Describes the Apple VPN type, an Open-category descriptor that keeps its credentials directly on
 * the connection's VPN section. Host maps to the VPN's Name, and domain, user name and password
 * map to the matching VPN fields. Nothing is reported as opened: the opened-connection list is
 * empty and IsOpened returns false.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class AppleVPNTypeDescriptor : VPNTypeDescriptor
    {
        public AppleVPNTypeDescriptor() : base(BusinessResources.VPNApplication_Apple, SvgNames.AppleVPN)
        {
            Category = VPNTypeCategory.Open;
            // Host repository support copies HostTypeManager's setting when the descriptor is
            // constructed.
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override VPNApplication Application => VPNApplication.Apple;

        public override bool SupportCredentials => true;

        public override string GetDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            var vpn = connection.VPN;
            // Returns null when the connection has no VPN section.
            if (vpn == null)
            {
                return null;
            }

            return vpn.Domain;
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // The VPN's Name serves as its host, and SetHost writes to the same field.
            return connection.VPN.Name;
        }

        /// <summary>
        /// Returns a new empty array rather than null, so callers can enumerate the result without
        /// a null check.
        /// </summary>
        public override OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[0];
        }

        public override string GetPassword(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VPN.Password;
        }

        public override string GetUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VPN.UserName;
        }

        public override void SetDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.VPN.Domain = domain;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.VPN.Name = host;
        }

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

        /// <summary>
        /// Always false, so this type is never treated as already open.
        /// </summary>
        protected override bool IsOpened(VPNConnection vpn)
        {
            return false;
        }
    }
}
