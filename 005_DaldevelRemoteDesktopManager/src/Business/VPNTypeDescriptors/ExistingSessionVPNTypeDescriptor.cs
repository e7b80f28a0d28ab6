/*
 * Describes the embedded-only existing-session type, which supports credentials. It reads and
 * writes domain, user name and password on the connection's VPN section. A null connection makes
 * the getters return null and the setters do nothing.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class ExistingSessionVPNTypeDescriptor : VPNTypeDescriptor
    {
        public ExistingSessionVPNTypeDescriptor() : base(BusinessResources.VPNApplication_ExistingSession, SvgNames.Existing)
        {
            Category = VPNTypeCategory.Open;
            IsEmbeddedOnly = true;
        }

        public override VPNApplication Application => VPNApplication.ExistingSession;

        public override bool Existing => true;

        /// <summary>
        /// Credentials are supported, so the getters and setters below map to the generic Domain,
        /// UserName and Password fields of the VPN section.
        /// </summary>
        public override bool SupportCredentials => true;


        public override string GetDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VPN.Domain;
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

        /// <summary>
        /// Writes the field that GetDomain reads, so a value that is set can be read back directly.
        /// </summary>
        public override void SetDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.VPN.Domain = domain;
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
