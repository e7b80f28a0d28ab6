/*
 * Describes the Cisco tunnel VPN type, whose user name and password are kept in Cisco-specific
 * fields on the connection's VPN section rather than in the generic UserName and Password. No
 * domain is stored, so SetDomain ignores its input.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class CiscoVPNTypeDescriptor : VPNTypeDescriptor
    {
        public CiscoVPNTypeDescriptor() : base(BusinessResources.VPNApplication_Cisco, SvgNames.Cisco)
        {
            Category = VPNTypeCategory.Tunnel;
        }

        public override VPNApplication Application => VPNApplication.Cisco;

        public override bool SupportCredentials => true;


        /// <summary>
        /// Returns null for a null connection. Otherwise it reads CiscoPassword, so a value stored
        /// in the generic Password field is not seen here.
        /// </summary>
        public override string GetPassword(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VPN.CiscoPassword;
        }

        public override string GetUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VPN.CiscoUserName;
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

            connection.VPN.CiscoPassword = password;
        }

        /// <summary>
        /// Writes to CiscoUserName, the same field that GetUserName reads.
        /// </summary>
        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.VPN.CiscoUserName = userName;
        }
    }
}
