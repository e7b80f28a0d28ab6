/*
 * Describes several connection types (SSH shell, SSH tunnel, Telnet, a remote PowerShell console,
 * RD Commander and a TeamViewer console) to the shared base classes. Each type descriptor's
 * constructor sets capability flags. Its overrides map the base class's generic host, port and
 * credential accessors onto one type-specific sub-object of a Connection: Terminal, PowerShell or
 * TeamViewerConsole. The connector descriptors decide, from the connection and the requested open
 * mode, whether the factory is asked for an embedded connector, and for the Putty connector which
 * sub-mode index to pass. The SSH descriptors' PreparePrivateKey writes key material from a linked
 * or personal key entry into the passed connection's Terminal and may replace its host user name
 * and password, so it changes the caller's object in place.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Every host, port and credential accessor here reads or writes connection.Terminal; the
    /// constructor only sets capability flags on the base descriptor.
    /// </summary>
    public class NativeSshShellConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// The base constructor receives the display name resource, the ConnectionType.SSHShell
        /// value and the icon name; the flags below then override the base defaults for this type.
        /// </summary>
        public NativeSshShellConnectionTypeDescriptor() 
            : base(BusinessResources.ConnectionType_SSHShell, ConnectionType.SSHShell, SvgNames.SshTerminal)
        {
            SupportEmbedded = true;
            SupportPreConnect = true;
            SupportLogCloseExternal = ConnectionLogCloseMode.LogCloseAfterWaitExit;
            SupportPrivateKey = true;
            SupportPing = true;
            SupportNoCredentialLogon = true;
            SupportNetworkScan = true;
            ConnectionCategory = ConnectionCategory.Remote;
            ConnectionSubCategory = ConnectionRemoteConnectionCategory.ConsoleLike;
            SupportReconnectEmbedded = true;
            IsGeneral = true;
            SupportSessionRecording = true;
            SupportPAMCredential = true;
            // The value of HostTypeManager.IsRepositorySupported is read once, when this
            // descriptor is constructed, and stored in the flag.
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
            SupportExternal = false;
        }

        /// <summary>
        /// The getter builds a new array on each call, so a caller that changes its copy does not
        /// change what later callers receive.
        /// </summary>
        public override string[] Keywords => new[] { "PUTTY", "SSH" , "SHELL" };

        /// <summary>
        /// The connection argument is ignored, so every SSH shell entry reports SSHDefaultPort (22)
        /// whatever its stored HostPort is.
        /// </summary>
        public override int GetDefaultPort(Connection connection)
        {
            return SSHDefaultPort;
        }

        /// <summary>
        /// The getters dereference connection.Terminal without a null check, so callers must pass a
        /// non-null connection; the setters below return silently on null instead.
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
        /// Returns the password stored on Terminal as it is, whatever value resolving has.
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

        /// <summary>
        /// Builds "host:port" only for positive ports: Host "srv01" with HostPort 2222 gives
        /// "srv01:2222", while HostPort 0 or a negative value gives just "srv01".
        /// </summary>
        public override string GetHostWithPort(Connection connection)
        {
            var port = GetHostPort(connection);
            var portString = port > 0 ? ":" + port : string.Empty;

            return GetHost(connection) + portString;
        }

        /// <summary>
        /// The parameter string for this type is the same host-with-port text that GetHostWithPort
        /// produces.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return GetHostWithPort(connection);
        }

        /// <summary>
        /// Returns null for a null connection or for any connection whose type is not SSHShell, so
        /// key data is read from Terminal only for shell entries.
        /// </summary>
        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection != null && connection.ConnectionType == ConnectionType.SSHShell)
            {
                return connection.Terminal.ToPrivateKey();
            }

            return null;
        }

        /// <summary>
        /// Resolves where the key comes from. A SharedKey or SharedCredentialEntry type follows
        /// PrivateKeyConnectionID to another entry, and MyPersonalKeyEntry builds the personal key
        /// entry. The result is written into the Terminal key fields or, for the
        /// CredentialResolverConnectionType.SecretServer private-key case, only into the host user
        /// name and password.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection is null)
            {
                return;
            }

            Connection privateKeyConnection = null;

            // Only the two linked-entry key types look up PrivateKeyConnectionID; for every other
            // type privateKeyConnection stays null, and only MyPersonalKeyEntry is handled further
            // down.
            switch (connection.Terminal.PrivateKeyType)
            {
                case PrivateKeyType.SharedKey:
                    // If FindConnection returns null, the code reaches the MyPersonalKeyEntry
                    // check, which fails for a SharedKey type, so the connection is left
                    // unchanged.
                    privateKeyConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
                    break;

                case PrivateKeyType.SharedCredentialEntry:
                    privateKeyConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
                    break;
            }
            
            if (privateKeyConnection != null)
            {
                // Check for SCE
                if (privateKeyConnection.ConnectionType == ConnectionType.Credential && privateKeyConnection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer && privateKeyConnection.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.PrivateKey)
                {
                    // ApplyOverride with OverrideMode.DataSource is applied to the object returned
                    // by Copy(), not to the instance that FindConnection returned.
                    privateKeyConnection = privateKeyConnection.Copy();
                    ConnectionOverrideService.ApplyOverride(privateKeyConnection, OverrideMode.DataSource, true);
                    // In this branch the Terminal key fields are not touched; only the user name
                    // and password that the resolver returns for this target connection are
                    // carried over.
                    var resolver = CredentialTypeManager.ResolveCredentials(privateKeyConnection, connection, CredentialRepositoryDestination.None, CredentialResolveMode.Standard);

                    // A null resolver ends the method with the connection exactly as it was passed
                    // in.
                    if (resolver is null)
                    {
                        return;
                    }

                    // An empty or null resolved value never replaces the existing host user name
                    // or password; each of the two is applied independently.
                    if (!string.IsNullOrEmpty(resolver.UserName))
                    {
                        connection.HostUserName = resolver.UserName;
                    }

                    if (!string.IsNullOrEmpty(resolver.Password))
                    {
                        connection.HostPassword = resolver.Password;
                    }
                }
                else
                {
                    // For a linked entry of any other kind, its credential key settings are
                    // copied, after the same data-source override, onto the connection's Terminal.
                    privateKeyConnection = privateKeyConnection.Copy();
                    ConnectionOverrideService.ApplyOverride(privateKeyConnection, OverrideMode.DataSource, true);

                    // PrivateKeyType is overwritten with the linked entry's own type. A second
                    // call therefore repeats the lookup only if that copied type is itself
                    // SharedKey or SharedCredentialEntry; otherwise it does nothing further.
                    connection.Terminal.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                    connection.Terminal.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                    connection.Terminal.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;
                    connection.Terminal.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                    connection.Terminal.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;
  
                    // The override user name and password replace the host values only when
                    // non-empty, so an entry that holds just a key keeps the connection's own
                    // credentials.
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.HostUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.HostPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }
            }
            else if (connection.Terminal.PrivateKeyType == PrivateKeyType.MyPersonalKeyEntry)
            {
                // The false argument is passed to TemplateService.CreateMyPersonalPrivateKey as
                // is, and the returned entry's credential key fields are copied the same way as a
                // linked entry's.
                var standardConnection = TemplateService.CreateMyPersonalPrivateKey(false);

                // After this, Terminal.PrivateKeyType holds the personal entry's type, so a later
                // call rebuilds the personal key only if that type is still MyPersonalKeyEntry.
                connection.Terminal.PrivateKeyType = standardConnection.Credentials.PrivateKeyType;
                connection.Terminal.PrivateKeyData = standardConnection.Credentials.PrivateKeyData;
                connection.Terminal.PrivateKeyFileName = standardConnection.Credentials.PrivateKeyFileName;
                connection.Terminal.PrivateKeyPassPhrase = standardConnection.Credentials.PrivateKeyPassPhrase;
                connection.Terminal.PrivateKeyPromptForPassPhrase = standardConnection.Credentials.PrivateKeyPromptForPassPhrase;

                if (!string.IsNullOrEmpty(standardConnection.Credentials.PrivateKeyOverrideUsername))
                {
                    connection.HostUserName = standardConnection.Credentials.PrivateKeyOverrideUsername;
                }

                if (!string.IsNullOrEmpty(standardConnection.Credentials.PrivateKeyOverridePassword))
                {
                    connection.HostPassword = standardConnection.Credentials.PrivateKeyOverridePassword;
                }
            }
        }


        /// <summary>
        /// Each setter returns without effect for a null connection rather than throwing.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }

            connection.Terminal.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection is null)
            {
                return;
            }

            connection.Terminal.Domain = domain;
        }

        /// <summary>
        /// Returns false only when the connection is null; any other call stores the password, null
        /// included, and returns true.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection is null)
            {
                return false;
            }

            connection.Terminal.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection is null)
            {
                return;
            }

            // A negative port is ignored and the previous HostPort is kept; 0 is accepted and
            // stored, and GetHostWithPort then prints no port suffix.
            if (port < 0)
            {
                return;
            }

            connection.Terminal.HostPort = port;
        }

        public override void SetHostUserName(Connection connection, string username)
        {
            if (connection is null)
            {
                return;
            }

            connection.Terminal.Username = username;
        }

        /// <summary>
        /// The host text is passed to the helper twice: TrimPort's result goes to Host and
        /// ExtractPort's result to the port. If ExtractPort yields a negative number, SetHostPort
        /// keeps the old port while the host is still replaced.
        /// </summary>
        public override void SetHostWithPort(Connection connection, string host)
        {
            SetHost(connection, BusinessManager.HelperService.TrimPort(host));
            SetHostPort(connection, BusinessManager.HelperService.ExtractPort(host));
        }

        /// <summary>
        /// Writes key data only for a non-null SSHShell connection; for any other type the call
        /// returns with nothing stored.
        /// </summary>
        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection is null)
            {
                return;
            }

            if (connection.ConnectionType != ConnectionType.SSHShell)
            {
                return;
            }

            connection.Terminal.SetPrivateKey(dataPrivateKey);
        }


        /// <summary>
        /// Being a const, its value is compiled into any assembly that reads it, so a change takes
        /// effect there only after those assemblies are rebuilt.
        /// </summary>
        public const int SSHDefaultPort = 22;
    }

    /// <summary>
    /// Requests an embedded connector from the factory on every open.
    /// </summary>
    public class NativeSshTunnelConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // The connection and openConnectionMode arguments are ignored, so even an OpenExternal
            // request passes true for the embedded argument.
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true);
        }

    }

    /// <summary>
    /// Follows the SSH shell descriptor's accessor mapping onto connection.Terminal. It is
    /// categorised as Standard rather than Remote, and its constructor does not set the ping,
    /// network scan, session recording, external or IsGeneral flags, so those keep their base
    /// values.
    /// </summary>
    public class NativeSshTunnelConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeSshTunnelConnectionTypeDescriptor() 
            : base(BusinessResources.ConnectionType_SSHTunnel, ConnectionType.SSHTunnel, SvgNames.SshTunnel)
        {
            SupportEmbedded = true;
            SupportPreConnect = true;
            SupportLogCloseExternal = ConnectionLogCloseMode.LogCloseAfterWaitExit;
            SupportPrivateKey = true;
            SupportNoCredentialLogon = true;
            ConnectionCategory = ConnectionCategory.Standard;
            ConnectionSubCategory = ConnectionRemoteConnectionCategory.ConsoleLike;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        /// <summary>
        /// A new array is returned on each read.
        /// </summary>
        public override string[] Keywords => new[] { "PUTTY", "SSH", "TUNNEL" };

        /// <summary>
        /// Ignores the connection and returns SSHDefaultPort (22) for every tunnel entry.
        /// </summary>
        public override int GetDefaultPort(Connection connection)
        {
            return SSHDefaultPort;
        }

        /// <summary>
        /// Like the shell descriptor, the getters need a non-null connection because Terminal is
        /// dereferenced directly.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return connection.Terminal.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Terminal.Domain;
        }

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

        /// <summary>
        /// Same rule as the shell type: Host "gw" with HostPort 2200 gives "gw:2200", and a port of
        /// 0 or less leaves the host alone.
        /// </summary>
        public override string GetHostWithPort(Connection connection)
        {
            var port = GetHostPort(connection);
            var portString = port > 0 ? ":" + port : string.Empty;

            return GetHost(connection) + portString;
        }

        public override string GetParameter(Connection connection)
        {
            return GetHostWithPort(connection);
        }

        /// <summary>
        /// Returns null for a null connection or a type other than SSHTunnel.
        /// </summary>
        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            if (connection.ConnectionType != ConnectionType.SSHTunnel)
            {
                return null;
            }

            // Picks which terminal settings hold the key: UseUnifiedVPN false with VPN.Mode On
            // reads TerminalMac, while UseUnifiedVPN true, or any Mode other than On, reads
            // Terminal.
            var terminal = !connection.VPN.UseUnifiedVPN && connection.VPN.Mode == VPNMode.On ? connection.TerminalMac : connection.Terminal;
            return terminal.ToPrivateKey();
        }

        /// <summary>
        /// Same resolution rules as the SSH shell descriptor: linked entries by
        /// PrivateKeyConnectionID, the CredentialResolverConnectionType.SecretServer private-key
        /// case that only sets host credentials, and the personal key entry. All writes go to
        /// connection.Terminal.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection is null)
            {
                return;
            }

            Connection privateKeyConnection = null;

            // The two separate checks give the same result as a switch, since a single
            // PrivateKeyType value can match at most one of them.
            if (connection.Terminal.PrivateKeyType == PrivateKeyType.SharedKey)
            {
                privateKeyConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (connection.Terminal.PrivateKeyType == PrivateKeyType.SharedCredentialEntry)
            {
                privateKeyConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (privateKeyConnection != null)
            {
                // Check for SCE
                if (privateKeyConnection.ConnectionType == ConnectionType.Credential && privateKeyConnection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer && privateKeyConnection.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.PrivateKey)
                {
                    // The data-source override is applied to the object returned by Copy(), then
                    // credentials are resolved against this tunnel connection.
                    privateKeyConnection = privateKeyConnection.Copy();
                    ConnectionOverrideService.ApplyOverride(privateKeyConnection, OverrideMode.DataSource, true);
                    var resolver = CredentialTypeManager.ResolveCredentials(privateKeyConnection, connection, CredentialRepositoryDestination.None, CredentialResolveMode.Standard);

                    // No resolver means nothing is changed.
                    if (resolver is null)
                    {
                        return;
                    }

                    if (!string.IsNullOrEmpty(resolver.UserName))
                    {
                        connection.HostUserName = resolver.UserName;
                    }

                    if (!string.IsNullOrEmpty(resolver.Password))
                    {
                        connection.HostPassword = resolver.Password;
                    }
                }
                else
                {
                    // Key fields from the linked entry replace the Terminal's, including
                    // PrivateKeyType, so the link is not followed again unless the copied type is
                    // itself a linked type.
                    privateKeyConnection = privateKeyConnection.Copy();
                    ConnectionOverrideService.ApplyOverride(privateKeyConnection, OverrideMode.DataSource, true);

                    connection.Terminal.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                    connection.Terminal.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                    connection.Terminal.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;
                    connection.Terminal.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                    connection.Terminal.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                    // Host credentials change only where the linked entry carries non-empty
                    // override values.
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.HostUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.HostPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }
            }
            else if(connection.Terminal.PrivateKeyType == PrivateKeyType.MyPersonalKeyEntry)
            {
                // The personal key entry is built and its key fields copied exactly as for the
                // shell type.
                var standardConnection = TemplateService.CreateMyPersonalPrivateKey(false);

                connection.Terminal.PrivateKeyType = standardConnection.Credentials.PrivateKeyType;
                connection.Terminal.PrivateKeyData = standardConnection.Credentials.PrivateKeyData;
                connection.Terminal.PrivateKeyFileName = standardConnection.Credentials.PrivateKeyFileName;
                connection.Terminal.PrivateKeyPassPhrase = standardConnection.Credentials.PrivateKeyPassPhrase;
                connection.Terminal.PrivateKeyPromptForPassPhrase = standardConnection.Credentials.PrivateKeyPromptForPassPhrase;

                if (!string.IsNullOrEmpty(standardConnection.Credentials.PrivateKeyOverrideUsername))
                {
                    connection.HostUserName = standardConnection.Credentials.PrivateKeyOverrideUsername;
                }

                if (!string.IsNullOrEmpty(standardConnection.Credentials.PrivateKeyOverridePassword))
                {
                    connection.HostPassword = standardConnection.Credentials.PrivateKeyOverridePassword;
                }
            }
        }


        /// <summary>
        /// Setters return silently for a null connection.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }

            connection.Terminal.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection is null)
            {
                return;
            }

            connection.Terminal.Domain = domain;
        }

        /// <summary>
        /// Returns false only for a null connection.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection is null)
            {
                return false;
            }

            connection.Terminal.Password = password;
            return true;
        }

        /// <summary>
        /// Negative ports are dropped and the old value kept; 0 is stored.
        /// </summary>
        public override void SetHostPort(Connection connection, int port)
        {
            if (connection is null)
            {
                return;
            }

            if (port < 0)
            {
                return;
            }

            connection.Terminal.HostPort = port;
        }

        public override void SetHostUserName(Connection connection, string username)
        {
            if (connection is null)
            {
                return;
            }

            connection.Terminal.Username = username;
        }

        /// <summary>
        /// Host and port are set by separate calls that each check for null, so a rejected negative
        /// port still leaves the new host in place.
        /// </summary>
        public override void SetHostWithPort(Connection connection, string host)
        {
            SetHost(connection, BusinessManager.HelperService.TrimPort(host));
            SetHostPort(connection, BusinessManager.HelperService.ExtractPort(host));
        }

        /// <summary>
        /// Stores key data only on SSHTunnel connections; other types are left untouched.
        /// </summary>
        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection is null)
            {
                return;
            }

            if (connection.ConnectionType != ConnectionType.SSHTunnel)
            {
                return;
            }

            connection.Terminal.SetPrivateKey(dataPrivateKey);
        }

        /// <summary>
        /// Constant used by GetDefaultPort.
        /// </summary>
        public const int SSHDefaultPort = 22;

    }

    /// <summary>
    /// Like the tunnel connector, always passes true for the embedded argument, whatever the open
    /// mode or the connection settings.
    /// </summary>
    public class NativeTelnetConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true);
        }
    }

    /// <summary>
    /// Maps host, port and credentials onto connection.Terminal like the SSH types, but overrides
    /// none of the private key members and reports TelnetDefaultPort as its default port.
    /// </summary>
    public class NativeTelnetConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeTelnetConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_Telnet, ConnectionType.Telnet, SvgNames.Telnet)
        {
            SupportEmbedded = true;
            SupportPreConnect = true;
            SupportLogCloseExternal = ConnectionLogCloseMode.LogCloseAfterWaitExit;
            SupportPing = true;
            SupportNoCredentialLogon = true;
            SupportNetworkScan = true;
            ConnectionCategory = ConnectionCategory.Remote;
            ConnectionSubCategory = ConnectionRemoteConnectionCategory.ConsoleLike;
            SupportExternal = false;
            IsGeneral = true;
            SupportSessionRecording = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        /// <summary>
        /// Returns a fresh array on each read.
        /// </summary>
        public override string[] Keywords => new[] { "PUTTY", "TELNET" };

        /// <summary>
        /// The connection is ignored; every Telnet entry reports port 23.
        /// </summary>
        public override int GetDefaultPort(Connection connection)
        {
            return TelnetDefaultPort;
        }

        /// <summary>
        /// The getters require a non-null connection, since Terminal is read without a check.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return connection.Terminal.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Terminal.Domain;
        }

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

        /// <summary>
        /// Host "sw1" with HostPort 2323 gives "sw1:2323"; a HostPort of 0 gives "sw1".
        /// </summary>
        public override string GetHostWithPort(Connection connection)
        {
            var port = GetHostPort(connection);
            var portString = port > 0 ? ":" + port : string.Empty;

            return GetHost(connection) + portString;
        }

        public override string GetParameter(Connection connection)
        {
            return GetHostWithPort(connection);
        }

        /// <summary>
        /// Setters ignore a null connection.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }

            connection.Terminal.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection is null)
            {
                return;
            }

            connection.Terminal.Domain = domain;
        }

        /// <summary>
        /// Returns true for any non-null connection, false otherwise.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection is null)
            {
                return false;
            }

            connection.Terminal.Password = password;
            return true;
        }

        /// <summary>
        /// Negative values are ignored; 0 and positive values are stored as given.
        /// </summary>
        public override void SetHostPort(Connection connection, int port)
        {
            if (connection is null)
            {
                return;
            }

            if (port < 0)
            {
                return;
            }

            connection.Terminal.HostPort = port;
        }

        public override void SetHostUserName(Connection connection, string username)
        {
            if (connection is null)
            {
                return;
            }

            connection.Terminal.Username = username;
        }

        /// <summary>
        /// Splits the text with the helper's TrimPort and ExtractPort; the host is stored even if
        /// the extracted port is rejected as negative.
        /// </summary>
        public override void SetHostWithPort(Connection connection, string host)
        {
            SetHost(connection, BusinessManager.HelperService.TrimPort(host));
            SetHostPort(connection, BusinessManager.HelperService.ExtractPort(host));
        }

        /// <summary>
        /// Const value, compiled into callers in other assemblies.
        /// </summary>
        public const int TelnetDefaultPort = 23;
    }

    /// <summary>
    /// Declares no members, so every connector behaviour comes from ConnectionConnectorDescriptor;
    /// the empty classes that follow work the same way.
    /// </summary>
    public class NativeTftpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    { 
    }

    public class OneDriveExplorerConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class PCAnywhereConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class PlayListConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class PowerShellConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class PowerShellRemoteConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    /// <summary>
    /// Stores host, port and credentials on connection.PowerShell. Besides embedded and external
    /// opening, it enables credential repository, built-in, connection override and run-as support.
    /// </summary>
    public class PowerShellRemoteConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public PowerShellRemoteConsoleConnectionTypeDescriptor() : 
            base(BusinessResources.ConnectionType_PowerShellRemoteConsole, ConnectionType.PowerShellRemoteConsole, SvgNames.PowerShellRemoteConsole)
        {
            SupportPreConnect = true;
            SupportExternal = true;
            SupportEmbedded = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportBuiltIn = true;
            SupportConnectionOverrides = true;
            SupportRunAs = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        /// <summary>
        /// The getters read connection.PowerShell directly and need a non-null connection.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return connection.PowerShell.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.PowerShell.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.PowerShell.Password;
        }

        /// <summary>
        /// Returns the stored PowerShell port; this descriptor does not override GetDefaultPort.
        /// </summary>
        public override int GetHostPort(Connection connection)
        {
            return connection.PowerShell.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.PowerShell.UserName;
        }

        /// <summary>
        /// Removes any port from the host text with TrimPort before storing it; the port itself is
        /// not extracted here, so "host:5986" sets only the host.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }

            connection.PowerShell.Host = BusinessManager.HelperService.TrimPort(host);
        }

        /// <summary>
        /// Unlike SetHost, the remaining setters do not check for null, so they need a non-null
        /// connection.
        /// </summary>
        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.PowerShell.Domain = domain;
        }

        /// <summary>
        /// Always returns true after storing the password.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.PowerShell.Password = password;
            return true;
        }

        /// <summary>
        /// Any integer is stored as given, including 0 and negative values, with no range check.
        /// </summary>
        public override void SetHostPort(Connection connection, int port)
        {
            connection.PowerShell.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.PowerShell.UserName = userName;
        }
    }

    public class ProxyTunnelConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    /// <summary>
    /// Picks a connector from connection.SubMode, and for some sub-modes decides between embedded
    /// and external from the open mode.
    /// </summary>
    public class PuttyConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // The flag becomes true only when the mode is not OpenExternal and either
            // connection.OpenEmbedded is set or the mode is OpenEmbedded, so OpenExternal always
            // wins.
            var shouldUseEmbeddedPanel = false;

            if (openConnectionMode != OpenConnectionMode.OpenExternal)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.OpenEmbedded)
                {
                    shouldUseEmbeddedPanel = true;
                }
            }

            // The SubModePuttyIndex and SubModeSshTunnelIndex branches always pass true and ignore
            // the computed flag. The Telnet and SSH shell branches use it, so SubModeTelnetIndex
            // with OpenExternal and OpenEmbedded true passes false and 1.
            if (connection.SubMode == PuttyConnectionTypeDescriptor.SubModePuttyIndex)
            {
                // The third argument passed is 0, 1, 2 or 3, following the order in which the
                // sub-modes are checked here.
                return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true, 0);
            }
            else if (connection.SubMode == PuttyConnectionTypeDescriptor.SubModeTelnetIndex)
            {
                return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, shouldUseEmbeddedPanel, 1);
            }
            else if (connection.SubMode == PuttyConnectionTypeDescriptor.SubModeSshShellIndex)
            {
                return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, shouldUseEmbeddedPanel, 2);
            }
            else if (connection.SubMode == PuttyConnectionTypeDescriptor.SubModeSshTunnelIndex)
            {
                return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true, 3);
            }
            else
            {
                // Any other SubMode value gets a non-embedded connector, with no sub-mode
                // argument.
                return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, false);
            }
        }
    }

    public class RadminConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class RDCommanderConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    /// <summary>
    /// Opens externally or as built-in but not embedded, with connection overrides switched off;
    /// host and credential accessors are left to the base class.
    /// </summary>
    public class RDCommanderConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public RDCommanderConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_RDCommander, ConnectionType.RDCommander, SvgNames.RDCommander)
        {
            SupportExternal = true;
            SupportEmbedded = false;
            SupportBuiltIn = true;
            SupportConnectionOverrides = false;
        }
    }

    /// <summary>
    /// Builds an RDP connector whose embedded choice depends on the RDP type, the open mode, the
    /// connection's own flag and whether any file name is set.
    /// </summary>
    public class RDPConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // Each later step can overwrite an earlier one, so the order below decides the result,
            // and the final check can only turn embedding off.
            var shouldUseEmbeddedPanel = false;

            // True when either RDPFileName or DataFileName holds text; either one alone forces a
            // non-embedded connector at the end.
            var shouldIgnoreRDPFile = !string.IsNullOrEmpty(connection.RDPFileName) || !string.IsNullOrEmpty(connection.DataFileName);

            if (connection.RDP.RDPType == RDPType.RDCEmbedded)
            {
                shouldUseEmbeddedPanel = true;
            }

            // An OpenEmbedded request counts only when neither file name is set.
            if (openConnectionMode == OpenConnectionMode.OpenEmbedded && !shouldIgnoreRDPFile)
            {
                shouldUseEmbeddedPanel = true;
            }

            if (connection.OpenEmbedded)
            {
                shouldUseEmbeddedPanel = true;
            }

            // RDCEmbedded with RDPFileName "x.rdp" ends false because this check runs last.
            // OpenEmbedded with no file names and OpenEmbedded false on the connection ends true.
            if (openConnectionMode == OpenConnectionMode.OpenExternal || shouldIgnoreRDPFile)
            {
                shouldUseEmbeddedPanel = false;
            }

            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, shouldUseEmbeddedPanel);
        }

        /// <summary>
        /// Adds a console row to the HTML export only when Console is true; false writes nothing,
        /// so GetYesNo is only ever called with true here.
        /// </summary>
        protected override void ExportToHtmlCustom(Connection connection, HtmlExportParameters parameters, System.Text.StringBuilder div)
        {
            if (!connection.Console)
            {
                return;
            }

            // Writes a row keyed "console" with the localized yes/no text into the div builder
            // passed in.
            HtmlExportService.WriteRow("console", UIResources.lblConsoleAdmin, LocalizationService.GetYesNo(connection.Console), div);
        }
    }

    /// <summary>
    /// No members; behaviour comes from the base connector descriptor.
    /// </summary>
    public class RemoteAssistanceConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class RepositoryConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class RootConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class S3ConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ScreenConnectConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SessionToolConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    /// <summary>
    /// Empty like its neighbours, inheriting all connector behaviour.
    /// </summary>
    public class SmartFolderConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SNMPReportConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SpiceworksConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SplunkConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class TeamViewerConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class TeamViewerConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    /// <summary>
    /// Maps only the user name and password, onto connection.TeamViewerConsole; host and port
    /// accessors keep the base class behaviour. It opens embedded only and is categorised as
    /// Standard.
    /// </summary>
    public class TeamViewerConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public TeamViewerConsoleConnectionTypeDescriptor() : 
            base(BusinessResources.ConnectionType_TeamViewerConsole, ConnectionType.TeamViewerConsole, SvgNames.TeamViewerConsole)
        {
            SupportEmbedded = true;
            SupportExternal = false;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            ConnectionCategory = ConnectionCategory.Standard;
        }

        /// <summary>
        /// Reads TeamViewerConsole directly, so the connection must not be null.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.TeamViewerConsole.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.TeamViewerConsole.UserName;
        }

        /// <summary>
        /// No null check; the password is stored and true is always returned.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.TeamViewerConsole.Password = password;
            return true;
        }

        /// <summary>
        /// Stores the user name on TeamViewerConsole, with no null check.
        /// </summary>
        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.TeamViewerConsole.UserName = userName;
        }
    }

    public class TerminalConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class VirtualBoxConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class VirtualPCConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    /// <summary>
    /// Declares no members, so it relies entirely on ConnectionConnectorDescriptor.
    /// </summary>
    public class VMwareConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
