/*
 * Describes the Custom VPN type, an Open-category descriptor whose credentials live on the
 * connection's VPN section. Host maps to the VPN's Name, and domain, user name and password map to
 * the matching VPN fields. Every getter returns null and every setter does nothing when the
 * connection is null, and the opened-connection list is always empty.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class CustomVPNTypeDescriptor : VPNTypeDescriptor
    {
        public CustomVPNTypeDescriptor() : base(BusinessResources.VPNApplication_Custom, SvgNames.CustomVPN)
        {
            Category = VPNTypeCategory.Open;
            // Host repository support copies HostTypeManager's setting when the descriptor is
            // constructed.
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override VPNApplication Application => VPNApplication.Custom;

        public override bool SupportCredentials => true;

        public override string GetDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VPN.Domain;
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // The VPN's Name serves as the host, and SetHost writes back to the same field.
            return connection.VPN.Name;
        }

        /// <summary>
        /// Returns a new empty array, never null, so nothing is reported as opened.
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
    }
}
