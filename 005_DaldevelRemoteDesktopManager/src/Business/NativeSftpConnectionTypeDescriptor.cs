/*
 * Describes the SFTP connection type. The constructor declares its capabilities, and the overrides
 * map host, port, credential and private-key accessors onto the connection's Ftp settings. The
 * Anonymous flag on Ftp hides the stored user name and password from the getters, and storing a
 * non-empty user name or password turns that flag off. PreparePrivateKey turns a predefined or
 * personal key reference on Ftp into concrete key fields, which GetPrivateKey then reads.
 * GetPrivateKey and SetPrivateKey act only on SFTP connections.
 */
using Core;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class NativeSftpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// Connection overrides, private keys, embedded sessions with session recording and simple
        /// log capture on close are on. External launching is off, and the type is grouped under
        /// file transfer.
        /// </summary>
        public NativeSftpConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Sftp, ConnectionType.SFTP, SvgNames.SFtp)
        {
            SupportExternal = false;
            SupportConnectionOverrides = true;
            SupportPrivateKey = true;
            ConnectionCategory = ConnectionCategory.FileTransfer;
            ConnectionSubCategory = ConnectionRemoteConnectionCategory.Network;
            SupportLogCloseEmbedded = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.CaptureSimple;
            SupportEmbedded = true;
            SupportSessionRecording = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        /// <summary>
        /// This type keeps its host settings in connection.Ftp, and the setters below write back to
        /// the same object.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return connection.Ftp.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            // An anonymous connection reports no password, regardless of Ftp.Password.
            if (connection.Ftp.Anonymous)
            {
                return null;
            }

            return connection.Ftp.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
            {
                // A null connection yields -1 as the port.
                return -1;
            }

            return connection.Ftp.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Anonymous also hides the stored user name, so the getter returns null.
            if (connection.Ftp.Anonymous)
            {
                return null;
            }

            return connection.Ftp.UserName;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Only SFTP connections expose their Ftp key; every other type gets null.
            if (connection.ConnectionType != ConnectionType.SFTP)
            {
                return null;
            }

            return connection.Ftp.ToPrivateKey();
        }

        /// <summary>
        /// A predefined entry found by PrivateKeyConnectionID takes precedence and ends the method.
        /// Otherwise only MyPersonalPrivateKey is expanded, and other key types leave Ftp as it is.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            Connection pkConnection = null;

            // Both predefined kinds use the same ID. A failed lookup leaves pkConnection null, and
            // since the type is not MyPersonalPrivateKey, nothing changes.
            if (connection.Ftp.PrivateKeyType == PrivateKeyType.PreDefinedConnection)
            {
                pkConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (connection.Ftp.PrivateKeyType == PrivateKeyType.PreDefinedCredential)
            {
                pkConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            #region Predefined connections

            if (pkConnection != null)
            {
                // ***Secret Server - Private Key***

                if (pkConnection.ConnectionType == ConnectionType.SS && pkConnection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer && pkConnection.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.WindowsAuthentication)
                {
                    // The SS entry in SecretServer WindowsAuthentication mode supplies only host
                    // credentials and no key fields. Overrides are applied to the result of
                    // Copy().
                    pkConnection = pkConnection.Copy();

                    // This branch applies overrides through ConnectionOverrideManager, while the
                    // key-copy branch below uses Kernel.ConnectionOverrideService. Both use
                    // OverrideMode.All.
                    ConnectionOverrideManager.ApplyOverride(pkConnection, OverrideMode.All);

                    // Cached resolution with no repository destination. A null result ends the
                    // method with the connection unchanged.
                    var credentialResolver = CredentialTypeManager.ResolveCredentials(pkConnection, connection, CredentialRepositoryDestination.No, CredentialResolveMode.Cache, true);

                    if (credentialResolver == null)
                    {
                        return;
                    }

                    // Empty resolved values leave the existing host user name and password in
                    // place.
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
                    pkConnection = pkConnection.Copy();

                    Kernel.ConnectionOverrideService.ApplyOverride(pkConnection, OverrideMode.All);

                    // PrivateKeyType is overwritten too, so Ftp now carries the entry's concrete
                    // key type instead of the predefined reference.
                    connection.Ftp.PrivateKeyType = pkConnection.Credentials.PrivateKeyType;
                    connection.Ftp.PrivateKeyData = pkConnection.Credentials.PrivateKeyData;
                    connection.Ftp.PrivateKeyFileName = pkConnection.Credentials.PrivateKeyFileName;
                    connection.Ftp.PrivateKeyPassPhrase = pkConnection.Credentials.PrivateKeyPassPhrase;
                    connection.Ftp.PrivateKeyPromptForPassPhrase = pkConnection.Credentials.PrivateKeyPromptForPassPhrase;

                    // Override credentials are applied only when non-empty.
                    if (!string.IsNullOrEmpty(pkConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.HostUserName = pkConnection.Credentials.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(pkConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.HostPassword = pkConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }

                // Returning here keeps the personal-key branch from running after a predefined
                // entry was applied.
                return;
            }

            #endregion

            #region My Personal Private Key

            if (connection.Ftp.PrivateKeyType == PrivateKeyType.MyPersonalPrivateKey)
            {
                // A personal key template is created on each call and copied onto Ftp like a
                // predefined entry.
                var personalKeyConnection = Kernel.TemplateService.CreateMyPersonalPrivateKey();

                connection.Ftp.PrivateKeyType = personalKeyConnection.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = personalKeyConnection.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = personalKeyConnection.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = personalKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = personalKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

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

            connection.Ftp.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Ftp.Password = password;

            // A non-empty password clears Anonymous so the getters return it. An empty or null
            // password leaves the flag as it was.
            if (!string.IsNullOrEmpty(password))
            {
                connection.Ftp.Anonymous = false;
            }
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }

            // Any port, negatives included, is stored as given.
            connection.Ftp.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.Ftp.UserName = userName;

            // A non-empty user name clears Anonymous; an empty one leaves it unchanged.
            if (!string.IsNullOrEmpty(userName))
            {
                connection.Ftp.Anonymous = false;
            }
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
            {
                return;
            }

            // Writes only to SFTP connections, matching the check in GetPrivateKey.
            if (connection.ConnectionType != ConnectionType.SFTP)
            {
                return;
            }

            connection.Ftp.SetPrivateKey(dataPrivateKey);
        }
    }
}
