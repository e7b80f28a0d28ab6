/*
 * Describes the port-forward connection type. The constructor declares which features the type
 * supports, and the overrides map the generic host, port, credential and private-key accessors
 * onto the connection's Terminal settings. GetHostWithPort and SetHostWithPort join and split host
 * and port. PreparePrivateKey turns an indirect key reference on Terminal into concrete key
 * fields. It takes them from a predefined entry found by PrivateKeyConnectionID, or from the
 * personal private key template, so that a later GetPrivateKey reads real key data. GetPrivateKey
 * and SetPrivateKey act only on PortForward connections.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class NativePortForwardConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// The standard SSH port number, 22.
        /// </summary>
        public const int SSHDefaultPort = 22;

        /// <summary>
        /// Capability flags are set once per instance here. Embedded and pre-connect are on and
        /// external launching is off. Private keys and logons without credentials are allowed, and
        /// the type is filed under the SSH category.
        /// </summary>
        public NativePortForwardConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_PortForward, ConnectionType.PortForward, SvgNames.PortForward)
        {
            SupportEmbedded = true;
            SupportPreConnect = true;
            SupportLogCloseExternal = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.CaptureSimple;
            SupportPrivateKey = true;
            SupportExternal = false;
            SupportNoCredentialLogon = true;
            ConnectionCategory = ConnectionCategory.SSH;
            ConnectionSubCategory = ConnectionRemoteConnectionCategory.Network;
            IsGeneral = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        /// <summary>
        /// The expression body builds a new array on every read, so a caller changing it does not
        /// affect other readers.
        /// </summary>
        public override string[] Keywords => new string[] { "PUTTY", "PORTFORWARD", "PORT FORWARD" };

        /// <summary>
        /// Each host getter reads straight from connection.Terminal, and the matching setters below
        /// write back to the same fields.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return connection.Terminal.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Terminal.Domain;
        }

        /// <summary>
        /// The resolving flag is not consulted; the stored Terminal password is returned as is.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Terminal.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.Terminal.HostPort;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Terminal.Username;
        }

        public override string GetHostWithPort(Connection connection)
        {
            int port = GetHostPort(connection);
            // The port is appended only when it is positive. Host "srv" with port 2222 gives
            // "srv:2222", while port 0 gives just "srv".
            string extra = port > 0 ? ":" + port : string.Empty;
            return GetHost(connection) + extra;
        }

        /// <summary>
        /// For this type the parameter is the host with its port, as built by GetHostWithPort.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return GetHostWithPort(connection);
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Any connection whose type is not PortForward gets null, so Terminal is read as a key
            // source only for this type.
            if (connection.ConnectionType != ConnectionType.PortForward)
            {
                return null;
            }

            return connection.Terminal.ToPrivateKey();
        }

        /// <summary>
        /// A predefined entry, when found, takes precedence and ends the method. Otherwise only the
        /// MyPersonalPrivateKey type is expanded, and any other key type leaves Terminal untouched.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            Connection pkConnection = null;

            // Both predefined kinds look up the same PrivateKeyConnectionID. If FindConnection
            // returns null, pkConnection stays null, and since the key type is not
            // MyPersonalPrivateKey, nothing on the connection changes.
            if (connection.Terminal.PrivateKeyType == PrivateKeyType.PreDefinedConnection)
            {
                pkConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (connection.Terminal.PrivateKeyType == PrivateKeyType.PreDefinedCredential)
            {
                pkConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            #region Predefined connections

            if (pkConnection != null)
            {
                // ***Secret Server - Private Key***

                if (pkConnection.ConnectionType == ConnectionType.SS && pkConnection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer && pkConnection.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.WindowsAuthentication)
                {
                    // An SS entry using the SecretServer credential type in WindowsAuthentication
                    // mode copies no key fields. Instead it resolves credentials and fills in only
                    // the host user name and password. Overrides are applied to the result of
                    // Copy() rather than to the entry FindConnection returned.
                    pkConnection = pkConnection.Copy();

                    Kernel.ConnectionOverrideService.ApplyOverride(pkConnection, OverrideMode.All);

                    // Resolution uses the cache and no repository destination. A null resolver
                    // ends the method with the connection unchanged.
                    var credentialResolver = CredentialTypeManager.ResolveCredentials(pkConnection, connection, CredentialRepositoryDestination.No, CredentialResolveMode.Cache, true);

                    if (credentialResolver == null)
                    {
                        return;
                    }

                    // Empty resolved values do not overwrite host credentials already on the
                    // connection.
                    if (!string.IsNullOrEmpty(credentialResolver.UserName))
                    {
                        connection.HostUserName = credentialResolver.UserName;
                    }

                    if (!string.IsNullOrEmpty(credentialResolver.Password))
                    {
                        connection.HostPassword = credentialResolver.Password;
                    }
                }
                else
                {
                    // Any other predefined entry supplies its key fields after overrides are
                    // applied. PrivateKeyType is copied too, so Terminal ends up holding the
                    // entry's concrete key type instead of the predefined reference.
                    pkConnection = pkConnection.Copy();

                    Kernel.ConnectionOverrideService.ApplyOverride(pkConnection, OverrideMode.All);

                    connection.Terminal.PrivateKeyType = pkConnection.Credentials.PrivateKeyType;
                    connection.Terminal.PrivateKeyData = pkConnection.Credentials.PrivateKeyData;
                    connection.Terminal.PrivateKeyFileName = pkConnection.Credentials.PrivateKeyFileName;
                    connection.Terminal.PrivateKeyPassPhrase = pkConnection.Credentials.PrivateKeyPassPhrase;
                    connection.Terminal.PrivateKeyPromptForPassPhrase = pkConnection.Credentials.PrivateKeyPromptForPassPhrase;

                    // The override user name and password are applied only when non-empty, so an
                    // entry without them keeps the connection's own host credentials.
                    if (!string.IsNullOrEmpty(pkConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.HostUserName = pkConnection.Credentials.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(pkConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.HostPassword = pkConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }

                // Returning here stops the personal-key branch from also running after a
                // predefined entry has been applied.
                return;
            }

            #endregion

            #region My Personal Private Key

            if (connection.Terminal.PrivateKeyType == PrivateKeyType.MyPersonalPrivateKey)
            {
                // A personal key template is created on every call. Its fields, including
                // PrivateKeyType, are copied onto Terminal the same way as for a predefined entry,
                // again skipping empty override credentials.
                var personalKeyConnection = Kernel.TemplateService.CreateMyPersonalPrivateKey();

                connection.Terminal.PrivateKeyType = personalKeyConnection.Credentials.PrivateKeyType;
                connection.Terminal.PrivateKeyData = personalKeyConnection.Credentials.PrivateKeyData;
                connection.Terminal.PrivateKeyFileName = personalKeyConnection.Credentials.PrivateKeyFileName;
                connection.Terminal.PrivateKeyPassPhrase = personalKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Terminal.PrivateKeyPromptForPassPhrase = personalKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                if (!string.IsNullOrEmpty(personalKeyConnection.Credentials.PrivateKeyOverrideUsername))
                {
                    connection.HostUserName = personalKeyConnection.Credentials.PrivateKeyOverrideUsername;
                }

                if (!string.IsNullOrEmpty(personalKeyConnection.Credentials.PrivateKeyOverridePassword))
                {
                    connection.HostPassword = personalKeyConnection.Credentials.PrivateKeyOverridePassword;
                }
            }

            #endregion
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.Terminal.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.Terminal.Domain = domain;
        }

        /// <summary>
        /// A null connection is reported with false; otherwise the password is stored and the
        /// result is true.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Terminal.Password = password;

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }

            // Negative ports are ignored and the stored port stays. Port 0 is accepted, and
            // GetHostWithPort then omits the port.
            if (port < 0)
            {
                return;
            }

            connection.Terminal.HostPort = port;
        }

        public override void SetHostUserName(Connection connection, string username)
        {
            if (connection == null)
            {
                return;
            }

            connection.Terminal.Username = username;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            // The host is stored without its port part, then the port is extracted with -1 as the
            // fallback. Because SetHostPort rejects negatives, a result of -1 leaves the stored
            // port unchanged.
            SetHost(connection, Managers.BusinessManager.HelperService.TrimPort(host));
            SetHostPort(connection, Managers.BusinessManager.HelperService.ExtractPort(host, -1));
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
            {
                return;
            }

            // Writes only to PortForward connections, mirroring the type check in GetPrivateKey.
            if (connection.ConnectionType != ConnectionType.PortForward)
            {
                return;
            }

            connection.Terminal.SetPrivateKey(dataPrivateKey);
        }
    }
}
