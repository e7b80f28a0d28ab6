/*
 * Maps the generic credential accessors of the descriptor base onto the connection.Spiceworks
 * settings, so shared code that reads or writes a user name or password reaches those fields. The
 * type is shown embedded and is not launched externally.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class SpiceworksConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public SpiceworksConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_Spiceworks, ConnectionType.Spiceworks, Managers.SvgNames.Spiceworks)
        {
            SupportEmbedded = true;
            SupportExternal = false;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            ConnectionCategory = ConnectionCategory.Net;
        }

        /// <summary>
        /// The resolving flag is ignored and the stored password is returned as is; connection must
        /// be non-null, since it is dereferenced directly.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Spiceworks.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Spiceworks.UserName;
        }

        /// <summary>
        /// Always reports success, because the assignment has no failure path here.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.Spiceworks.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Spiceworks.UserName = userName;
        }

    }
}
