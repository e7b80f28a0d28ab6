/*
 * Maps the generic accessors onto connection.Ftp for a Native FTP entry, with host and port held
 * in separate fields. When Anonymous is set, the getters report no user name or password. Setting
 * a non-empty user name or password clears Anonymous. PreparePrivateKey resolves a key that is
 * linked to another entry or to the personal private key, and copies that key material into
 * connection.Ftp. GetPrivateKey and SetPrivateKey then read and write that key only for NativeFtp
 * entries. The constructor puts the type in the file/FTP category and enables private keys,
 * session recording and a forced close of the embedded log.
 */
using System;

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class NativeFtpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        #region Constructors

        public NativeFtpConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_FtpNative, ConnectionType.NativeFtp, SvgNames.Ftp)
        {
            SupportEmbedded = true;
            SupportExternal = false;
            SupportPing = true;
            SupportConnectionOverrides = true;
            SupportBuiltIn = true;
            SupportPrivateKey = true;
            ConnectionCategory = ConnectionCategory.File;
            ConnectionSubCategory = ConnectionRemoteConnectionCategory.Ftp;
            SupportLogCloseEmbedded = ConnectionLogCloseMode.ConnectionRdcmanForceClose;
            SupportEmbedded = true;
            SupportSessionRecording = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        #endregion

        public override string[] Keywords => new[] { "Native FTP" };

        #region Overrides of ConnectionTypeDescriptor

        public override string GetHost(Connection connection)
        {
            // The host is read as stored; nothing strips a port from it, because the port lives in
            // Ftp.Port.
            return connection.Ftp.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // An anonymous entry reports a null password even if one is still stored in
            // Ftp.Password.
            if (connection == null || connection.Ftp.Anonymous)
            {
                return null;
            }

            return connection.Ftp.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
            {
                // A null connection gives -1.
                return -1;
            }

            return connection.Ftp.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            // As with the password, the Anonymous flag hides the stored user name.
            if (connection == null || connection.Ftp.Anonymous)
            {
                return null;
            }

            return connection.Ftp.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // The session name is preferred. An empty or null SessionName falls back to Host, so
            // "" and null behave the same.
            if (!string.IsNullOrEmpty(connection.Ftp.SessionName))
            {
                return connection.Ftp.SessionName;
            }
            return connection.Ftp.Host;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Other connection types that share the Ftp section get null rather than a key read
            // from it.
            if (connection.ConnectionType != ConnectionType.NativeFtp)
            {
                return null;
            }

            return connection.Ftp.ToPrivateKey();
        }

        /// <summary>
        /// Replaces a linked private key with the actual key data before use, by copying key fields
        /// into connection.Ftp. If the link type finds no entry and is not the personal key, the
        /// connection is left untouched.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            Connection dataRow = null;

            // Both link kinds look up PrivateKeyConnectionID in DataSourceEngine. If
            // PrivateKeyType is neither of them, dataRow stays null and only the personal-key
            // branch below can apply.
            if (connection.Ftp.PrivateKeyType == PrivateKeyType.LinkWithExternalProfile)
            {
                dataRow = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (connection.Ftp.PrivateKeyType == PrivateKeyType.LinkedPrivateKeyVault)
            {
                dataRow = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (dataRow != null)
            {
                // This branch runs for a dynamic Secret Server entry in private key mode. Its
                // credentials are resolved, and only the user name and password are copied onto
                // the connection; the Ftp private key fields are left as they were.
                if (dataRow.ConnectionType == ConnectionType.SecretServer && dataRow.Credentials.CredentialType == CredentialResolverConnectionType.Dynamic && dataRow.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.PrivateKey) //check for Secret Server Private key.
                {
                    // Overrides are applied to the object returned by Copy rather than to the row
                    // returned by FindConnection.
                    dataRow = dataRow.Copy();
                    ConnectionOverrideManager.ApplyOverride(dataRow, OverrideMode.Resolve);
                    // Resolution is strict. A null result returns at once, leaving the connection
                    // unchanged.
                    var credentialResult = CredentialTypeManager.ResolveCredentials(dataRow, connection, CredentialRepositoryDestination.StandardCredential, CredentialResolveMode.Strict, true);
                    if (credentialResult == null)
                    {
                        return;
                    }

                    // Empty resolved values never overwrite what the connection already holds.
                    if (!String.IsNullOrEmpty(credentialResult.UserName))
                    {
                        connection.HostUserName = credentialResult.UserName;
                    }

                    if (!String.IsNullOrEmpty(credentialResult.Password))
                    {
                        connection.HostPassword = credentialResult.Password;
                    }
                }
                else //Found a connection with a private key, we need to merge everything in the connection.
                {
                    // The same Copy-then-resolve step runs before the key fields are read from the
                    // linked entry's Credentials.
                    dataRow = dataRow.Copy();
                    Kernel.ConnectionOverrideService.ApplyOverride(dataRow, OverrideMode.Resolve);
                    // PrivateKeyType is overwritten with the linked entry's type. After this, the
                    // connection carries the key itself instead of the link, so a later call
                    // follows the new type.
                    connection.Ftp.PrivateKeyType = dataRow.Credentials.PrivateKeyType;
                    connection.Ftp.PrivateKeyData = dataRow.Credentials.PrivateKeyData;
                    connection.Ftp.PrivateKeyFileName = dataRow.Credentials.PrivateKeyFileName;
                    connection.Ftp.PrivateKeyPassPhrase = dataRow.Credentials.PrivateKeyPassPhrase;
                    connection.Ftp.PrivateKeyPromptForPassPhrase = dataRow.Credentials.PrivateKeyPromptForPassPhrase;
                    // The override user name and password replace the SSH credentials only when
                    // they are non-empty. Otherwise the connection keeps its own.
                    if (!string.IsNullOrEmpty(dataRow.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.Ftp.FtpSshUserName = dataRow.Credentials.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(dataRow.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.Ftp.FtpSshPassword = dataRow.Credentials.PrivateKeyOverridePassword;
                    }
                }
            }
            else if (connection.Ftp.PrivateKeyType == PrivateKeyType.LinkedPersonalPrivateKey) //Need to find the Personal private key.
            {
                // The personal key comes from TemplateService, and the same five key fields and
                // the two optional overrides are copied as in the linked case.
                var persoPrivateKey = Kernel.TemplateService.CreateMyPersonalPrivateKey();
                connection.Ftp.PrivateKeyType = persoPrivateKey.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = persoPrivateKey.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = persoPrivateKey.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = persoPrivateKey.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = persoPrivateKey.Credentials.PrivateKeyPromptForPassPhrase;
                if (!string.IsNullOrEmpty(persoPrivateKey.Credentials.PrivateKeyOverrideUsername))
                {
                    connection.Ftp.FtpSshUserName = persoPrivateKey.Credentials.PrivateKeyOverrideUsername;
                }

                if (!string.IsNullOrEmpty(persoPrivateKey.Credentials.PrivateKeyOverridePassword))
                {
                    connection.Ftp.FtpSshPassword = persoPrivateKey.Credentials.PrivateKeyOverridePassword;
                }
            }
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // The host is stored as given, with no port trimming, unlike the Intel AMT and
            // PowerShell descriptors.
            connection.Ftp.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Ftp.Password = password;

            // A non-empty password turns anonymous mode off. An empty or null one leaves the flag
            // as it was, so clearing the password does not turn anonymous back on.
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

            connection.Ftp.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.Ftp.UserName = userName;

            // The same rule applies to the user name: any non-empty value clears Anonymous.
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

            // This matches the check in GetPrivateKey, so keys are written only into NativeFtp
            // entries.
            if (connection.ConnectionType != ConnectionType.NativeFtp)
            {
                return;
            }

            connection.Ftp.SetPrivateKey(dataPrivateKey);
        }

        #endregion
    }
}
