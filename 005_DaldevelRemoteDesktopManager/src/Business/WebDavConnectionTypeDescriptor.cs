/*
 * Describes the WebDAV connection type. It maps host, port, user name, password and private key
 * onto connection.WebDav, and anonymous mode hides the credentials. PreparePrivateKey fills in the
 * key details before use. It looks up another connection by PrivateKeyConnectionID, or for the
 * universal-settings key type it creates one through TemplateService. It works on a copy with
 * credential overrides applied and copies the key fields, or the resolved credentials, onto the
 * connection.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class WebDavConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// The connection can be embedded and recorded but not run externally. Logging on close of
        /// an embedded session is disabled.
        /// </summary>
        public WebDavConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_WebDav, ConnectionType.WebDav, SvgNames.WebDav)
        {
            SupportExternal = false;
            SupportPrivateKey = true;
            ConnectionCategory = ConnectionCategory.Remoting;
            ConnectionSubCategory= ConnectionRemoteConnectionCategory.Web;
            SupportLogCloseEmbedded = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.Disabled;
            SupportEmbedded = true;
            SupportSessionRecording = true;

            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override string GetHost(Connection connection)
        {
            return connection.WebDav.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // An anonymous connection reports no password even when one is stored. GetHostUserName
            // follows the same rule.
            if (connection == null || connection.WebDav.Anonymous)
                return null;

            return connection.WebDav.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            // A null connection gives -1 instead of a port.
            if (connection == null)
                return -1;

            return connection.WebDav.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.WebDav.Anonymous)
                return null;

            return connection.WebDav.UserName;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if(connection == null)
                return null;

            // The key is read from the WebDav part only for WebDav connections. Any other type
            // gives null.
            if (connection.ConnectionType != ConnectionType.WebDav)
                return null;

            return connection.WebDav.ToPrivateKey();
        }

        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
                return;

            // This is filled only for the Custom and ExistingConnection key types. Both look up
            // PrivateKeyConnectionID the same way. Other types leave it null.
            Connection privateKeyConnection = null;

            if (connection.WebDav.PrivateKeyType == PrivateKeyType.Custom)
            {
                privateKeyConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);    
            }
            
            if (connection.WebDav.PrivateKeyType == PrivateKeyType.ExistingConnection)
            {
                privateKeyConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            // If the lookup finds nothing, the Custom and ExistingConnection types fall to the
            // else branch. That branch acts only on UniversalSettings, so in that case the
            // connection is left unchanged.
            if (privateKeyConnection != null)
            {
                if ((privateKeyConnection.ConnectionType == ConnectionType.RDPConfigured) && (privateKeyConnection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer)
                    && (privateKeyConnection.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.DesktopButton))
                {
                    // The found connection is copied before its credential override is applied, so
                    // the override changes the copy and not the instance returned by
                    // FindConnection. A Secret Server desktop-button source provides resolved
                    // credentials and no key fields.
                    privateKeyConnection = privateKeyConnection.Copy();
                    ConnectionOverrideManager.ApplyOverride(privateKeyConnection, OverrideMode.Credential, true);

                    var resolver = CredentialTypeManager.ResolveCredentials(privateKeyConnection, connection);

                    // If the credentials cannot be resolved, the method stops and both
                    // HostUserName and HostPassword are left as they were.
                    if (resolver == null)
                        return;

                    if (!string.IsNullOrEmpty(resolver.UserName))
                        connection.HostUserName = resolver.UserName;

                    if (!string.IsNullOrEmpty(resolver.Password))
                        connection.HostPassword = resolver.Password;
                }
                else
                {
                    privateKeyConnection = privateKeyConnection.Copy();
                    ConnectionOverrideManager.ApplyOverride(privateKeyConnection, OverrideMode.Credential, true);

                    // PrivateKeyType is overwritten with the source's own type. After this call
                    // the connection no longer refers to Custom or ExistingConnection, unless the
                    // source itself has that type.
                    connection.WebDav.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                    connection.WebDav.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                    connection.WebDav.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;

                    connection.WebDav.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                    connection.WebDav.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                    // The override user name and password replace the SSH values only when they
                    // are non-empty. An empty override keeps what the connection already had.
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                        connection.WebDav.SshUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;

                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                        connection.WebDav.SshPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
                }
            }
            else
            {
                // The key comes from a new personal private-key connection made by
                // TemplateService, and the same fields are copied as in the branch above.
                if (connection.WebDav.PrivateKeyType == PrivateKeyType.UniversalSettings)
                {
                    Connection connectionPrivateKey = TemplateService.CreateMyPersonalPrivateKey(false);

                    connection.WebDav.PrivateKeyType = connectionPrivateKey.Credentials.PrivateKeyType;
                    connection.WebDav.PrivateKeyData = connectionPrivateKey.Credentials.PrivateKeyData;
                    connection.WebDav.PrivateKeyFileName = connectionPrivateKey.Credentials.PrivateKeyFileName;

                    connection.WebDav.PrivateKeyPassPhrase = connectionPrivateKey.Credentials.PrivateKeyPassPhrase;
                    connection.WebDav.PrivateKeyPromptForPassPhrase = connectionPrivateKey.Credentials.PrivateKeyPromptForPassPhrase;

                    if (!string.IsNullOrEmpty(connectionPrivateKey.Credentials.PrivateKeyOverrideUsername))
                        connection.WebDav.SshUserName = connectionPrivateKey.Credentials.PrivateKeyOverrideUsername;

                    if (!string.IsNullOrEmpty(connectionPrivateKey.Credentials.PrivateKeyOverridePassword))
                        connection.WebDav.SshPassword = connectionPrivateKey.Credentials.PrivateKeyOverridePassword;
                }
            }
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
                return;

            connection.WebDav.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
                return false;

            connection.WebDav.Password = password;

            // Setting a non-empty password turns anonymous mode off. An empty or null password
            // leaves Anonymous unchanged, and SetHostUserName follows the same rule.
            if (!string.IsNullOrEmpty(password))
                connection.WebDav.Anonymous = false;

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
                return;

            connection.WebDav.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
                return;

            connection.WebDav.UserName = userName;

            if (!string.IsNullOrEmpty(userName))
                connection.WebDav.Anonymous = false;
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey) 
        {
            if (connection == null)
                return;

            // Non-WebDav connections are ignored, so their key data is never written into the
            // WebDav part.
            if (connection.ConnectionType != ConnectionType.WebDav)
                return;

            connection.WebDav.SetPrivateKey(dataPrivateKey);
        }
    }
}
