/*
 * Maps the generic accessors for a Native TFTP entry onto the same connection.Ftp section used by
 * Native FTP. Host and port are separate fields, and an Anonymous flag hides the user name and
 * password. Setting a non-empty user name or password clears that flag. PreparePrivateKey follows
 * a link to an external profile, a private vault entry or the personal private key, and copies the
 * key fields into connection.Ftp. GetPrivateKey and SetPrivateKey then work from there. The
 * constructor enables ping, built-in and embedded use, connection overrides and private keys, and
 * disables external launch.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class NativeTftpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        #region Constructors

        public NativeTftpConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_TFtp, ConnectionType.NativeTFtp, SvgNames.TFTP)
        {
            SupportExternal = false;
            SupportPing = true;
            SupportConnectionOverrides = true;
            SupportBuiltIn = true;
            SupportPrivateKey = true;
            SupportLogCloseEmbedded = ConnectionLogCloseMode.ConnectionRdcmanForceClose;
            SupportEmbedded = true;
            // Host repository support is taken from HostTypeManager when the descriptor is
            // constructed.
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        #endregion

        public override string[] Keywords => new[] { "Native TFTP" };

        #region Overrides of ConnectionTypeDescriptor

        public override string GetHost(Connection connection)
        {
            // There is no null guard here, unlike GetHostPort, so a null connection throws.
            return connection.Ftp.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // When Anonymous is set, null is returned whatever Password holds.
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
                // -1 marks that there was no connection to read a port from.
                return -1;
            }

            return connection.Ftp.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.Ftp.Anonymous)
            {
                return null;
            }

            return connection.Ftp.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // SessionName wins when it is non-empty; otherwise the host is used as the parameter.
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

            // Only NativeTFtp entries pass this check.
            if (connection.ConnectionType != ConnectionType.NativeTFtp)
            {
                return null;
            }

            // The key is built from the Ftp section, which PreparePrivateKey may have filled from
            // a linked source.
            return connection.Ftp.ToPrivateKey();
        }

        /// <summary>
        /// Turns a linked key reference into concrete key data on this connection. Callers need
        /// this before GetPrivateKey if the entry only links to its key.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            Connection dataRow = null;

            // An external-profile link is looked up in the shared data source by
            // PrivateKeyConnectionID.
            if (connection.Ftp.PrivateKeyType == PrivateKeyType.LinkWithExternalProfile)
            {
                dataRow = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            // A vault link is looked up in PrivateVaultEngine instead. Because this check comes
            // second, it alone decides dataRow when the type is LinkedPrivateKeyVault.
            if (connection.Ftp.PrivateKeyType == PrivateKeyType.LinkedPrivateKeyVault)
            {
                dataRow = EngineCurrencyManager.PrivateVaultEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (dataRow != null) //Found a connection with a private key, we need to merge everything in the connection.
            {
                // Overrides are resolved on the object returned by Copy, not on the row returned
                // by FindConnection.
                dataRow = dataRow.Copy();
                Kernel.ConnectionOverrideService.ApplyOverride(dataRow, OverrideMode.Resolve);
                // Overwriting PrivateKeyType drops the link, so the connection now describes the
                // key directly.
                connection.Ftp.PrivateKeyType = dataRow.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = dataRow.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = dataRow.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = dataRow.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = dataRow.Credentials.PrivateKeyPromptForPassPhrase;
                // The optional SSH user name and password overrides are applied only when
                // non-empty. Empty ones keep the connection's existing values.
                if (!string.IsNullOrEmpty(dataRow.Credentials.PrivateKeyOverrideUsername))
                {
                    connection.Ftp.FtpSshUserName = dataRow.Credentials.PrivateKeyOverrideUsername;
                }

                if (!string.IsNullOrEmpty(dataRow.Credentials.PrivateKeyOverridePassword))
                {
                    connection.Ftp.FtpSshPassword = dataRow.Credentials.PrivateKeyOverridePassword;
                }
            }
            else if (connection.Ftp.PrivateKeyType == PrivateKeyType.LinkedPersonalPrivateKey) //Need to find the Personal private key.
            {
                // The personal key entry comes from TemplateService, and its credentials are
                // copied field by field, as in the linked case.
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

            // The host is stored as given, and Ftp.Port is not changed.
            connection.Ftp.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Ftp.Password = password;

            // Only a non-empty password leaves anonymous mode. Storing an empty one keeps the
            // current flag.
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

            // Only a non-empty user name turns Anonymous off. Clearing the name does not turn it
            // back on.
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

            // The same NativeTFtp check applies here.
            if (connection.ConnectionType != ConnectionType.NativeTFtp)
            {
                return;
            }

            // The key is written into the Ftp section that GetPrivateKey reads.
            connection.Ftp.SetPrivateKey(dataPrivateKey);
        }

        #endregion
    }
}
