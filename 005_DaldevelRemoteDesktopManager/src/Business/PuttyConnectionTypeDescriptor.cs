/*
 * Describes the Putty connection type to the rest of the program: the features it offers, its
 * sub-modes, and how host, port, user name and password are read from and written to a
 * connection's Putty settings. Every host accessor tests the same condition, UseSession together
 * with sub-mode 0, and then uses the Session* fields instead of the plain ones, so each getter
 * reads the field its setter writes. SendLogin types the login into the open terminal and then
 * calls SendCommands, which types the scripted lines through SendKeyService, pausing by the
 * connection's ScriptingDelay. PreparePrivateKey fills the Putty key settings from a referenced
 * connection or from the personal private key. EncodeJavascript percent-escapes text for the
 * JavaScript terminal.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class PuttyConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_NAME = "Putty";

        public const string KITTY_APPLICATION_FILE_NAME = "kitty.exe";
        public const string PLINK_APPLICATION_FILE_NAME = "plink.exe";
        /// <summary>
        /// GetOpenedConnections uses these process names to find running plink and putty processes.
        /// </summary>
        public const string PLINK_PROCESS_NAME = "plink";
        public const string PUTTY_APPLICATION_FILE_NAME = "putty.exe";
        public const string PUTTY_PROCESS_NAME = "putty";


        public const int SSHDefaultPort = 22;

        private const string TYPE = "native";

        /// <summary>
        /// The four sub-mode indices are the positions of the names returned by GetSubModes. Index
        /// 0 is the only sub-mode in which UseSession switches the accessors to the session fields,
        /// and it has no entry in SubTemplateDescriptors.
        /// </summary>
        public const int SubModePuttyIndex = 0;
        public const int SubModeTelnetIndex = 1;
        public const int SubModeSshShellIndex = 2;
        public const int SubModeSshTunnelIndex = 3;
        public const int TelnetDefaultPort = 23;

        public PuttyConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Putty, ConnectionType.Putty, SvgNames.Putty)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportPreConnect = true;
            this.SupportConnectionOverrides = true;
            this.SupportNoCredentialLogon = true;
            this.SupportLogCloseExternal = ConnectionLogCloseMode.OnlyExtension;
            this.SupportBuiltIn = true;
            this.SupportPrivateKey = true;
            // Three application names are offered, with APPLICATION_NAME first.
            this.SupportedApplications = new[]
            {
                APPLICATION_NAME,
                "PLink",
                "Kitty"
            };

            this.SupportPing = true;
            this.IsDeprecated = true;
            // The repository flag is read once, when the descriptor is constructed.
            this.SupportHostRepository = HostTypeManager.IsRepositorySupported;

            this.RegisterInstallationPaths();
        }

        public override string[] Keywords
        {
            // A new array is built on each read, so a caller that changes the result does not
            // affect later reads.
            get { return new[] { "PUTTY", "PLINK", "PAGEANT", "KITTY", "RLOGIN", "RAW", "TELNET", "SSH" }; }
        }

        public override ConnectionSubTemplateDescriptor[] SubTemplateDescriptors
        {
            get
            {
                // Templates exist only for Telnet, SSH Shell and SSH Tunnel, each created with its
                // sub-mode index. The Putty sub-mode (index 0) has no template.
                var telnet = new ConnectionSubTemplateDescriptor("NativeTelnet", "Telnet (native)", PuttyConnectionTypeDescriptor.SubModeTelnetIndex, true);
                var shell = new ConnectionSubTemplateDescriptor("NativeSSHShell", "SSH Shell (native)", PuttyConnectionTypeDescriptor.SubModeSshShellIndex, true);
                var tunnel = new ConnectionSubTemplateDescriptor("NativeSSH", "SSH Tunnel (native)", PuttyConnectionTypeDescriptor.SubModeSshTunnelIndex, true);

                return new ConnectionSubTemplateDescriptor[] { telnet, shell, tunnel };
            }
        }

        /// <summary>
        /// Encode a string to be sent as text in the javascript VirtualTerminal
        /// </summary>
        public static string EncodeJavascript(string value)
        {
            // Null and empty input are returned unchanged, so null in gives null out.
            if (string.IsNullOrEmpty(value))
                return value;

            try
            {
                int len = value.Length;
                // Twice the length is only the starting capacity. Characters written as %uXXXX
                // take six characters each, so the builder can grow beyond it.
                StringBuilder sb = new StringBuilder(len * 2);
                // The index starts at -1 because the loop condition increments it before each
                // read.
                int i = -1;

                while (++i < len)
                {
                    char c = value[i];
                    int ci = c;

                    // Encode unless char is alphanumeric or connector
                    if (!(((ci >= 'A') && (ci <= 'Z')) || ((ci >= 'a') && (ci <= 'z')) || ((ci >= '0') && (ci <= '9')) || (c == '*') || (c == '@') || (c == '-') || (c == '_') || (c == '+') || (c == '.') || (c == '/')))
                    {
                        // Every character outside the allowed set becomes a percent escape. Codes
                        // below 256 take two hex digits, and higher codes take 'u' plus four
                        // digits. Examples: space (32) gives 32/16 = 2 and 32%16 = 0, so "%20";
                        // 'é' (233) gives "%E9"; the euro sign (0x20AC) gives "%u20AC".
                        sb.Append('%');
                        if (ci < 256)
                        {
                            // Append as ASCII
                            sb.Append("0123456789ABCDEF"[ci / 16]);
                            // The last hex digit is stored in c instead of being appended. The
                            // shared Append(c) below then writes it, and a character that needs no
                            // escape passes through that same line unchanged.
                            c = "0123456789ABCDEF"[ci % 16];
                        }
                        else
                        {
                            sb.Append('u');
                            // Shifting by 12, 8, 4 and 0 and taking %16 extracts the four hex
                            // digits of the 16-bit char, from high to low.
                            sb.Append("0123456789ABCDEF"[(ci >> 12) % 16]);
                            sb.Append("0123456789ABCDEF"[(ci >> 8) % 16]);
                            sb.Append("0123456789ABCDEF"[(ci >> 4) % 16]);
                            c = "0123456789ABCDEF"[ci % 16];
                        }
                    }

                    sb.Append(c);
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any exception is logged and the method returns null. Callers therefore get null
                // both for a failure and for null input.
                LogManager.LogDebug(ex, false, true);
            }
            return null;
        }

        public static void SendCommands(Connection connection)
        {
            if (connection == null)
                return;

            // Nothing is sent when both script lists are empty. A list that is null is treated as
            // empty by IsNullOrEmpty and is skipped below.
            if (connection.Putty.Scripting.IsNullOrEmpty() && connection.Putty.ScriptingMore.IsNullOrEmpty())
                return;

            // ScriptingDelay serves as the pause before typing starts and as both delay arguments
            // passed to SendKeyService.Send.
            int delay = connection.Putty.ScriptingDelay;
            string command = string.Empty;

            // Scripting lines come first, followed by ScriptingMore, each in list order.
            List<string> script = new List<string>();
            if (connection.Putty.Scripting != null)
                script.AddRange(connection.Putty.Scripting);
            if (connection.Putty.ScriptingMore != null)
                script.AddRange(connection.Putty.ScriptingMore);

            foreach (string line in script)
            {
                // Lines that are empty or contain only whitespace are dropped. Other lines keep
                // their own leading and trailing spaces.
                if (!string.IsNullOrEmpty(line) && !string.IsNullOrEmpty(line.Trim()))
                {
                    // Each line is followed by a "{DELAY}" token, and by "{ENTER}" before it when
                    // ScriptingEnterAfterCommand is set. Example: the lines "ls", "  " and "pwd"
                    // with the option on give "ls{ENTER}{DELAY}pwd{ENTER}{DELAY}".
                    command += connection.Putty.ScriptingEnterAfterCommand ?
                        line + "{ENTER}" + "{DELAY}" :
                        line + "{DELAY}";
                }
            }

            // If every line was blank, nothing is sent and no pause is made.
            if (!string.IsNullOrEmpty(command))
            {
                UIService.Sleep(delay);
                // Password variables in the script are allowed only when both the global
                // SecurityManager setting and the connection's AllowPasswordVariable are true.
                SendKeyService.Send(command, delay, delay, connection, SecurityManager.AllowSendKeyPassword && connection.AllowPasswordVariable);
            }
        }

        /// <summary>
        /// Sends login name, password and commands if necessary
        /// </summary>
        public static void SendLogin(Connection connection)
        {
            if (connection == null)
                return;

            // A single delay value spaces out every step of the login sequence.
            int delay = connection.Putty.ScriptingDelay;

            // The login name and password are typed only for the Raw protocol, and only when both
            // are non-empty. In every other case the method goes straight to the scripted
            // commands.
            if (!string.IsNullOrEmpty(connection.Putty.LoginName)
                && !string.IsNullOrEmpty(connection.Putty.Password)
                && connection.Putty.ProtocolType == PuttyProtocolType.Raw)
            {
                // The first wait is three delay units, for example 1500 for a ScriptingDelay of
                // 500, before the login name is typed.
                UIService.Sleep(delay * 3);
                PuttyConnectionTypeDescriptor.SendText(connection.Putty.LoginName);
                UIService.Sleep(delay);
                PuttyConnectionTypeDescriptor.SendEnter();
                UIService.Sleep(delay);
                PuttyConnectionTypeDescriptor.SendText(connection.Putty.Password);
                // Enter follows the password with no pause, unlike after the login name.
                PuttyConnectionTypeDescriptor.SendEnter();
                UIService.Sleep(delay);
            }
            // The scripted commands run after the login step whether or not a login was typed.
            PuttyConnectionTypeDescriptor.SendCommands(connection);
        }

        public override string GetHost(Connection connection)
        {
            // The session fields apply only when UseSession is set and the sub-mode is 0. In the
            // Telnet, SSH Shell and SSH Tunnel sub-modes, UseSession has no effect on which fields
            // are used.
            if (connection.Putty.UseSession && connection.SubMode == PuttyConnectionTypeDescriptor.SubModePuttyIndex)
            {
                if (string.IsNullOrEmpty(connection.Putty.SessionHost))
                {
                    // An empty SessionHost falls back to CachedSessionHost.
                    return connection.Putty.CachedSessionHost;

                }
                return connection.Putty.SessionHost;
            }
            return connection.Putty.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            // Domain has no session variant, so the same field is used in every sub-mode.
            return connection.Putty.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection.Putty.UseSession && connection.SubMode == PuttyConnectionTypeDescriptor.SubModePuttyIndex)
            {
                // Uses the same session test as SetHostPassword, so the password is read from the
                // field it was written to.
                return connection.Putty.SessionPassword;
            }
            return connection.Putty.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            if (connection.Putty.UseSession && connection.SubMode == PuttyConnectionTypeDescriptor.SubModePuttyIndex)
            {
                return connection.Putty.SessionPort;
            }
            return connection.Putty.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection.Putty.UseSession && connection.SubMode == PuttyConnectionTypeDescriptor.SubModePuttyIndex)
            {
                return connection.Putty.SessionLoginName;
            }
            return connection.Putty.LoginName;
        }

        public override string GetHostWithPort(Connection connection)
        {
            // Combines GetHost and GetHostPort, so in session mode it builds from the session host
            // and SessionPort.
            return BusinessManager.HelperService.BuildHost(GetHost(connection), GetHostPort(connection));
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            var result = new List<OpenedConnection>();

            // Running plink connections are listed first, then putty ones. A null or empty result
            // from either lookup is skipped.
            var connections = base.GetOpenedConnectionsFromProcess(PuttyConnectionTypeDescriptor.PLINK_PROCESS_NAME);
            if (!connections.IsNullOrEmpty())
                result.AddRange(connections);

            connections = base.GetOpenedConnectionsFromProcess(PuttyConnectionTypeDescriptor.PUTTY_PROCESS_NAME);
            if (!connections.IsNullOrEmpty())
                result.AddRange(connections);

            return result.ToArray();
        }

        public override string GetParameter(Connection connection)
        {
            var parameter = string.Empty;
            if (connection.Putty.UseSession && connection.SubMode == PuttyConnectionTypeDescriptor.SubModePuttyIndex)
            {
                // The session host is used when stored; otherwise the session name is returned.
                if (string.IsNullOrEmpty(parameter))
                {
                    parameter = connection.Putty.SessionHost;
                }
                if (string.IsNullOrEmpty(parameter))
                {
                    // Unlike GetHost, this path never consults CachedSessionHost. It falls back to
                    // the session name instead.
                    return connection.Putty.SessionName;
                }
            }
            else
            {
                // Outside session mode, meaning UseSession is off or the sub-mode is not 0, the
                // plain Host is the parameter.
                parameter = connection.Putty.Host;
            }
            return parameter;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
                return null;

            // Only connections of type Putty yield a key; all other types get null.
            if (connection.ConnectionType != ConnectionType.Putty)
                return null;

            return connection.Putty.ToPrivateKey();
        }

        public override string[] GetSubModes()
        {
            // The order here defines the sub-mode indices: 0 Putty, 1 Telnet, 2 SSH Shell, 3 SSH
            // Tunnel.
            return new[] 
            { 
                PuttyConnectionTypeDescriptor.APPLICATION_NAME,
                "Telnet (native)",
                "SSH Shell (native)",
                "SSH Tunnel (native)"
            };
        }

        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
                return;

            // Both abstract key types look up the connection referenced by PrivateKeyConnectionID
            // in the same way.
            Connection overrideConnection = null;

            if (connection.Putty.PrivateKeyType == PrivateKeyType.AbstractConnection)
                overrideConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);

            if (connection.Putty.PrivateKeyType == PrivateKeyType.AbstractConnectionCustomInline)
                overrideConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID);

            // If the lookup finds nothing and the key type is not MPSPersonalPrivateKey, the
            // connection is left unchanged.
            if (overrideConnection != null)
            {
                // A device connection that holds a Secret Server username-and-password credential
                // supplies only a user name and password, with no key data.
                if (overrideConnection.ConnectionType == ConnectionType.IntegratedSecurityLogOnDevice && overrideConnection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer && overrideConnection.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.UsernameAndPassword)
                {
                    // The override and the credential resolution act on the object returned by
                    // Copy(), not on the connection returned by the lookup.
                    overrideConnection = overrideConnection.Copy();
                    ConnectionOverrideService.ApplyOverride(overrideConnection, OverrideMode.ResolveCredentialRepository, true);
                    CredentialResolver resolver = CredentialTypeManager.ResolveCredentials(overrideConnection, connection, CredentialRepositoryDestination.Inherit, CredentialResolveMode.Smart, true);
                    // When no resolver is produced, the method stops without changing the
                    // connection.
                    if (resolver == null)
                        return;
                    // Empty values from the resolver do not overwrite the connection's existing
                    // user name or password.
                    if (!string.IsNullOrEmpty(resolver.UserName))
                        connection.HostUserName = resolver.UserName;

                    if (!string.IsNullOrEmpty(resolver.Password))
                        connection.HostPassword = resolver.Password;
                }
                else
                {
                    overrideConnection = overrideConnection.Copy();
                    ConnectionOverrideService.ApplyOverride(overrideConnection, OverrideMode.ResolveCredentialRepository, true);
                    // Assigning PrivateKeyType replaces the abstract reference with the referenced
                    // connection's own key type. Example: an AbstractConnection pointing at a
                    // file-based key becomes that key type, with its file name and passphrase
                    // settings.
                    connection.Putty.PrivateKeyType = overrideConnection.Credentials.PrivateKeyType;
                    connection.Putty.PrivateKeyData = overrideConnection.Credentials.PrivateKeyData;
                    connection.Putty.PrivateKeyFileName = overrideConnection.Credentials.PrivateKeyFileName;
                    connection.Putty.PrivateKeyPassPhrase = overrideConnection.Credentials.PrivateKeyPassPhrase;
                    connection.Putty.PrivateKeyPromptForPassPhrase = overrideConnection.Credentials.PrivateKeyPromptForPassPhrase;

                    // The override user name and password are applied only when non-empty, so
                    // blank values keep the connection's own.
                    if (!string.IsNullOrEmpty(overrideConnection.Credentials.PrivateKeyOverrideUsername))
                        connection.HostUserName = overrideConnection.Credentials.PrivateKeyOverrideUsername;

                    if (!string.IsNullOrEmpty(overrideConnection.Credentials.PrivateKeyOverridePassword))
                        connection.HostPassword = overrideConnection.Credentials.PrivateKeyOverridePassword;
                }
            }
            else if (connection.Putty.PrivateKeyType == PrivateKeyType.MPSPersonalPrivateKey)
            {
                // The personal private key comes from TemplateService, and its fields are copied
                // onto the Putty settings in the same way as for a referenced connection.
                var privateKeyConnection = TemplateService.CreateMyPersonalPrivateKey(false);
                connection.Putty.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                connection.Putty.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                connection.Putty.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;
                connection.Putty.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Putty.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    connection.HostUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;

                if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    connection.HostPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
            }
        }

        public override void SetHost(Connection connection, string host)
        {
            // Any port in the input is stripped here. The port is changed only through
            // SetHostPort.
            host = BusinessManager.HelperService.TrimPort(host);

            if (connection.Putty.UseSession && connection.SubMode == PuttyConnectionTypeDescriptor.SubModePuttyIndex)
            {
                connection.Putty.SessionHost = host;
                return;
            }
            connection.Putty.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.Putty.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // Returns false only for a null connection; otherwise it stores the password and
            // returns true.
            if (connection == null)
                return false;

            if (connection.Putty.UseSession && connection.SubMode == PuttyConnectionTypeDescriptor.SubModePuttyIndex)
            {
                connection.Putty.SessionPassword = password;
            }
            else
            {
                connection.Putty.Password = password;
            }
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
                return;

            // A negative port is ignored and the stored port stays. Zero is accepted.
            if (port < 0)
                return;

            if (connection.Putty.UseSession && connection.SubMode == PuttyConnectionTypeDescriptor.SubModePuttyIndex)
            {
                connection.Putty.SessionPort = port;
                return;
            }
            connection.Putty.Port = port;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            // We remove the port so the value entered by the user will be the good one
            SetHost(connection, host);
            // When ExtractPort yields its -1 fallback, SetHostPort ignores the negative value and
            // the previous port stays.
            SetHostPort(connection, BusinessManager.HelperService.ExtractPort(host, -1));
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
                return;

            if (connection.ConnectionType != ConnectionType.Putty)
                return;

            // Mirrors GetPrivateKey: a connection of any other type is left untouched.
            connection.Putty.SetPrivateKey(dataPrivateKey);
        }

        public override bool SupportEmbeddedInSubMode(int subMode)
        {
            // Embedded mode is allowed for every sub-mode value, including values outside 0–3.
            return true;
        }

        public override bool SupportExternalInSubMode(int subMode)
        {
            // Only SSH Tunnel (3) and unknown indices are refused for external mode.
            switch (subMode)
            {
                case SubModePuttyIndex:
                case SubModeSshShellIndex:
                case SubModeTelnetIndex:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// SendEnter and SendText are single-call wrappers used by SendLogin.
        /// </summary>
        private static void SendEnter()
        {
            SendKeyService.SendEnter();
        }

        private static void SendText(string command)
        {
            SendKeyService.Send(command);
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
