/*
 * Maps the generic credential accessors of the descriptor base onto the connection.Splunk
 * settings, in the miscellaneous category. The type is shown embedded rather than launched
 * externally, and it supports overrides and the credential repository.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class SplunkConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public SplunkConnectionTypeDescriptor() : 
            base(Properties.BusinessResources.ConnectionType_Splunk, ConnectionType.Splunk, Managers.SvgNames.Splunk)
        {
            SupportEmbedded = true;
            SupportExternal = false;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            ConnectionCategory = ConnectionCategory.Misc;
        }

        /// <summary>
        /// The resolving flag is ignored and the stored password is returned unchanged; connection
        /// is dereferenced without a null check.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Splunk.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Splunk.UserName;
        }

        /// <summary>
        /// Always returns true once the value is assigned, because nothing here can reject a
        /// password.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.Splunk.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Splunk.UserName = userName;
        }

    }
}
