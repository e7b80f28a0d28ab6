/*
 * Describes the deprecated GoToAssist connection type. The generic host user name maps to the
 * Email field of the connection's GotoAssist details, and the host password maps to its Password
 * field. There is no host, domain or parameter mapping in this descriptor.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoToAssistConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoToAssistConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_GoToAssist, ConnectionType.GotoAssist, Managers.SvgNames.GoToAssist)
        {
            this.ConnectionCategory = ConnectionCategory.Location;
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.IsDeprecated = true;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.GotoAssist.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.GotoAssist.Email;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection is null)
            {
                return false;
            }

            // True is returned once the password is stored; false only for a null connection.
            connection.GotoAssist.Password = password;
            return true;
        }

        /// <summary>
        /// The parameter is named email because the generic user name is stored in the Email field.
        /// </summary>
        public override void SetHostUserName(Connection connection, string email)
        {
            connection.GotoAssist.Email = email;
        }
    }
}
