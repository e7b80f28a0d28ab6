/*
 * Describes the FTP family of connection types. It sets fixed capability flags, keywords, sub-mode
 * names and sub-templates, and its accessors read and write host, port, user name, password and
 * private key through the connection's Ftp details. The connection's SubMode selects between an
 * external application (0) and three built-in protocols (1 FTP, 2 SFTP, 3 SCP). That index drives
 * GetHostPort, the embedded and external checks, the sub-templates, and which credential fields
 * PreparePrivateKey fills. The Anonymous flag hides user name and password from the getters, and
 * the setters clear it when they get a non-empty value.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class FtpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string EXPLORER_APPLICATION_FILE_NAME = "Explorer.exe";
        public const string EXPLORER_APPLICATION_NAME = null;
        public const string FILEZILLA_APPLICATION_FILE_NAME = "filezilla.exe";
        public const string FILEZILLA_APPLICATION_NAME = "Filezilla";
        public const string FILEZILLA_PROCESS_NAME = "filezilla";
        /// <summary>
        /// Sub-mode indices match positions in the array returned by GetSubModes, so SFTP is 2 and
        /// SCP is 3 even though the constants are declared in a different order; changing one means
        /// reordering that array too.
        /// </summary>
        public const int SubModeApplicationIndex = 0;
        public const int SubModeNativeFTPIndex = 1;
        public const int SubModeNativeSCPIndex = 3;
        public const int SubModeNativeSFTPIndex = 2;
        public const string WINSCP_APPLICATION_FILE_NAME = "WinSCP.exe";
        public const string WINSCP_APPLICATION_NAME = "WinSCP";
        public const string WINSCP_PROCESS_NAME = "WinSCP";

        public FtpConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Ftp, ConnectionType.Ftp, SvgNames.Ftp)
        {
            this.ConnectionCategory = ConnectionCategory.Document;
            this.SupportEmbedded = true;
            this.SupportPing = true;
            this.SupportConnectionOverrides = true;
            this.SupportBuiltIn = true;
            this.SupportPrivateKey = true;
            this.SupportedApplications = new string[] { FILEZILLA_APPLICATION_NAME, WINSCP_APPLICATION_NAME, "Windows Explorer" };
            // Host repository support is taken from HostTypeManager instead of being fixed to true
            // or false.
            this.SupportHostRepository = HostTypeManager.IsRepositorySupported;

            RegisterInstallationPaths();
        }

        public override string[] Keywords
        {
            get
            {
                // A new array is built on every read, so a caller that changes the returned array
                // does not affect later reads.
                return new[] { "FILEZILLA", "WINSCP", "SMARTFTP", "FTPS", "SFTP", "SCP" };
            }
        }

        public override ConnectionSubTemplateDescriptor[] SubTemplateDescriptors
        {
            get
            {
                // Fresh descriptors are built on each read. The two application entries share
                // sub-mode 0 and differ only in the FtpApplication they set. The three built-in
                // entries set FtpApplication.None, each uses its own sub-mode index, and all three
                // are created with isDeprecated set to true.
                var fileZilla = new ConnectionFtpSubTemplateDescriptor("FileZilla", FILEZILLA_APPLICATION_NAME, FtpApplication.FileZilla, SubModeApplicationIndex, false);
                var winScp = new ConnectionFtpSubTemplateDescriptor("WinSCP", WINSCP_APPLICATION_NAME, FtpApplication.WinSCP, SubModeApplicationIndex, false);
                var nativeFtpRebex = new ConnectionFtpSubTemplateDescriptor("Native FTP", "FTP (Rebex)", FtpApplication.None, SubModeNativeFTPIndex, true);
                var nativeSftpRebex = new ConnectionFtpSubTemplateDescriptor("Native SFTP", "SFTP (Rebex)", FtpApplication.None, SubModeNativeSFTPIndex, true);
                var nativeScpRebex = new ConnectionFtpSubTemplateDescriptor("Native SCP", "SCP (Rebex)", FtpApplication.None, SubModeNativeSCPIndex, true);
                return new[] { fileZilla, winScp, nativeFtpRebex, nativeSftpRebex, nativeScpRebex };
            }
        }

        public override string GetHost(Connection connection)
        {
            return connection.Ftp.Host;
        }

        /// <summary>
        /// For an anonymous connection this returns null even when a password is stored, so callers
        /// see anonymous access and a missing password the same way.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection is null || connection.Ftp.Anonymous)
            {
                return null;
            }
            return connection.Ftp.Password;
        }

        /// <summary>
        /// The port depends on the sub-mode: built-in SCP (3) reads ScpPort and every other
        /// sub-mode reads Port. For example, SubMode 3 with ScpPort 22 and Port 21 returns 22,
        /// while SubMode 1 returns 21. A null connection gives -1 as a no-port marker.
        /// </summary>
        public override int GetHostPort(Connection connection)
        {
            if (connection is null)
            {
                return -1;
            }
            if (connection.SubMode == SubModeNativeSCPIndex)
            {
                return connection.Ftp.ScpPort;
            }
            return connection.Ftp.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection is null || connection.Ftp.Anonymous)
            {
                return null;
            }
            return connection.Ftp.UserName;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            // Opened sessions are found by process name only, and only the FileZilla and WinSCP
            // process names are passed.
            return GetOpenedConnectionsFromProcess(FILEZILLA_PROCESS_NAME, WINSCP_PROCESS_NAME);
        }

        /// <summary>
        /// The display parameter prefers a saved session name; a null or empty SessionName falls
        /// back to Host.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.Ftp.SessionName))
            {
                return connection.Ftp.SessionName;
            }
            return connection.Ftp.Host;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }
            // The Ftp details are read only for connections whose type is Ftp; any other type
            // returns null, as a null connection does.
            if (connection.ConnectionType != ConnectionType.Ftp)
            {
                return null;
            }
            return connection.Ftp.ToPrivateKey();
        }

        public override string[] GetSubModes()
        {
            // The order matters: each position must equal the matching SubMode*Index constant,
            // because SubMode values are compared against those constants.
            return new[] { "Application", "Built-in FTP", "Built-in SFTP", "Built-in SCP" };
        }

        /// <summary>
        /// Writes key material into the connection in place. A LinkedConnection or
        /// SecretServerInheritance key type takes its key or credentials from the connection found
        /// by PrivateKeyConnectionID. A MyPersonalSshPrivateKey type is filled from the
        /// personal-key template. Any other key type returns without change.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection is null)
            {
                return;
            }
            Connection privateKeyConnection = null;
            // Both linked key types look up the same PrivateKeyConnectionID. If the lookup gives
            // null, control falls through to the personal-key test below, which returns at once
            // because the key type is not MyPersonalSshPrivateKey.
            if (connection.Ftp.PrivateKeyType == PrivateKeyType.LinkedConnection)
            {
                privateKeyConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }
            if (connection.Ftp.PrivateKeyType == PrivateKeyType.SecretServerInheritance)
            {
                privateKeyConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }
            Connection parent;
            if (!(privateKeyConnection is null))
            {
                // This nested case needs three things: the linked entry is a Secret Server
                // connection, its credentials are of Secret Server type, and it is in
                // PrivateKeyOptional mode. It then supplies a resolved user name and password
                // instead of key fields. If any condition fails, the generic key copy further down
                // runs.
                if (privateKeyConnection.ConnectionType == ConnectionType.SecretServer)
                {
                    if (privateKeyConnection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer)
                    {
                        if (privateKeyConnection.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.PrivateKeyOptional)
                        {
                            // The override is applied to what Copy returns, not to the object
                            // returned by FindConnection itself.
                            privateKeyConnection = privateKeyConnection.Copy(null);
                            ConnectionOverrideManager.ApplyOverride(privateKeyConnection, OverrideMode.Always, true);
                            var credential = CredentialTypeManager.ResolveCredentials(privateKeyConnection, connection, CredentialRepositoryDestination.Host, CredentialResolveMode.Prepare, true);
                            // When credential resolution gives null, the connection is left
                            // exactly as it was.
                            if (credential is null)
                            {
                                return;
                            }
                            // In built-in FTP mode (1) the resolved values go to FtpSshUserName
                            // and FtpSshPassword; in any other sub-mode they go to HostUserName
                            // and HostPassword. Empty values never overwrite. For example, SubMode
                            // 2 with user "admin" and an empty password sets HostUserName to
                            // "admin" and keeps the existing HostPassword.
                            if (connection.SubMode != SubModeNativeFTPIndex)
                            {
                                if (!string.IsNullOrEmpty(credential.UserName))
                                {
                                    connection.HostUserName = credential.UserName;
                                }
                                if (!string.IsNullOrEmpty(credential.Password))
                                {
                                    connection.HostPassword = credential.Password;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(credential.UserName))
                                {
                                    connection.Ftp.FtpSshUserName = credential.UserName;
                                }
                                if (!string.IsNullOrEmpty(credential.Password))
                                {
                                    connection.Ftp.FtpSshPassword = credential.Password;
                                }
                            }
                            // Returning here skips the key-field copy below, so in this mode the
                            // connection keeps its own key settings.
                            return;
                        }
                    }
                }
                // Generic linked case: after overrides are applied to the copy, the key type,
                // data, file name, passphrase and prompt flag are taken from the linked
                // credentials. This replaces the connection's LinkedConnection or
                // SecretServerInheritance type with the source's own key type.
                privateKeyConnection = privateKeyConnection.Copy(null);
                ConnectionOverrideManager.ApplyOverride(privateKeyConnection, OverrideMode.Always, true);
                connection.Ftp.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;
                // The optional override user name and password follow the same sub-mode split and
                // the same rule that empty values do not overwrite.
                if (connection.SubMode != SubModeNativeFTPIndex)
                {
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.HostUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                    }
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.HostPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.Ftp.FtpSshUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                    }
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.Ftp.FtpSshPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }
                return;
            }
            // This point is reached only when no linked connection was found.
            if (connection.Ftp.PrivateKeyType != PrivateKeyType.MyPersonalSshPrivateKey)
            {
                return;
            }
            // The personal-key template supplies the same five key fields. Unlike the linked
            // branch, any non-empty override user name or password always goes to HostUserName and
            // HostPassword, whatever the sub-mode.
            parent = Kernel.TemplateService.CreateMyPersonalPrivateKey(false);
            connection.Ftp.PrivateKeyType = parent.Credentials.PrivateKeyType;
            connection.Ftp.PrivateKeyData = parent.Credentials.PrivateKeyData;
            connection.Ftp.PrivateKeyFileName = parent.Credentials.PrivateKeyFileName;
            connection.Ftp.PrivateKeyPassPhrase = parent.Credentials.PrivateKeyPassPhrase;
            connection.Ftp.PrivateKeyPromptForPassPhrase = parent.Credentials.PrivateKeyPromptForPassPhrase;
            if (!string.IsNullOrEmpty(parent.Credentials.PrivateKeyOverrideUsername))
            {
                connection.HostUserName = parent.Credentials.PrivateKeyOverrideUsername;
            }
            if (!string.IsNullOrEmpty(parent.Credentials.PrivateKeyOverridePassword))
            {
                connection.HostPassword = parent.Credentials.PrivateKeyOverridePassword;
            }
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }
            connection.Ftp.Host = host;
        }

        /// <summary>
        /// Stores the value even when it is null or empty. A non-empty password also clears
        /// Anonymous, so GetHostPassword returns it, while an empty one leaves Anonymous as it was.
        /// The method returns false only for a null connection.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection is null)
            {
                return false;
            }
            connection.Ftp.Password = password;
            if (!string.IsNullOrEmpty(password))
            {
                connection.Ftp.Anonymous = false;
            }
            return true;
        }

        /// <summary>
        /// Writes Port whatever the sub-mode; ScpPort, which GetHostPort reads in SCP mode, is not
        /// changed here.
        /// </summary>
        public override void SetHostPort(Connection connection, int port)
        {
            if (connection is null)
            {
                return;
            }
            connection.Ftp.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection is null)
            {
                return;
            }
            connection.Ftp.UserName = userName;
            // As with the password, only a non-empty user name turns Anonymous off.
            if (!string.IsNullOrEmpty(userName))
            {
                connection.Ftp.Anonymous = false;
            }
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection is null)
            {
                return;
            }
            // Only Ftp-type connections receive the key; other types and null are ignored.
            if (connection.ConnectionType != ConnectionType.Ftp)
            {
                return;
            }
            connection.Ftp.SetPrivateKey(dataPrivateKey);
        }

        public override bool SupportEmbeddedInSubMode(int subMode)
        {
            // Embedded display is allowed only in built-in sub-modes 1, 2 and 3, and external
            // launch only in sub-mode 0. An unknown index such as 4 is false for both checks.
            return subMode == SubModeNativeFTPIndex || subMode == SubModeNativeSFTPIndex || subMode == SubModeNativeSCPIndex;
        }

        public override bool SupportExternalInSubMode(int subMode)
        {
            return subMode == SubModeApplicationIndex;
        }

        private void RegisterInstallationPaths()
        {
        }

        /// <summary>
        /// Sub-template that writes its stored sub-mode index and FTP application onto the
        /// connection it is applied to.
        /// </summary>
        private class ConnectionFtpSubTemplateDescriptor : ConnectionSubTemplateDescriptor
        {
            public ConnectionFtpSubTemplateDescriptor(string subTemplateId, string name, FtpApplication application, int subMode, bool isDeprecated)
                : base(subTemplateId, name, isDeprecated)
            {
                this.Application = application;
                this.SubModeIndex = subMode;
            }

            private FtpApplication Application { get; set; }

            private int SubModeIndex { get; set; }

            public override void Apply(Connection connection)
            {
                // The base call runs first, so SubMode and Ftp.Application end up holding this
                // descriptor's values whatever the base Apply does with them.
                base.Apply(connection);
                connection.SubMode = this.SubModeIndex;
                connection.Ftp.Application = this.Application;
            }
        }
    }
}
