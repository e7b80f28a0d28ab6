/*
 * Converts stored connection settings into configuration for embedded SSH and Telnet terminal
 * controls, and translates terminal settings to and from the putty and ITerm connection models.
 * SetupSshTerminal and SetupTelnetTerminal copy host, credential, proxy and forwarding values onto
 * a terminal object, then finish in SetupTerminalControl. SetupTerminalControl applies display and
 * keyboard behaviour through small private mappers, many of which fall back to
 * OptionManager.Options when the connection value is Auto or Default. FromPuttyConnection and
 * ToPuttyConnection are inverse mappings that swap paired sentinel values, so a change on one side
 * needs the matching change on the other. ExecuteTerminalScript sends text to an already-open
 * embedded terminal on a background worker.
 */
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
	using Daldevel.RemoteDesktopManager.Kernel;
	/// <summary>
	/// Daldevel Terminal Manager
	/// </summary>
	public static class DaldevelTerminalManager
    {
        #region Methods

        /// <summary>
        /// Returns true as soon as the background worker has been started, not when the commands
        /// have been sent. A false result means no open embedded terminal was found for connection,
        /// or setup threw. Sending happens on the worker, so the caller gets no per-command success
        /// signal.
        /// </summary>
        public static bool ExecuteTerminalScript(Business.Connection connection, string[] commands,
            int delay)
        {
            try
            {
                // Only an already-open embedded terminal is used; this method never opens one, so
                // it must run after the session's terminal exists.
                SshTerminal terminalControl =
                    ServicesManager.TerminalScriptService.GetOpenedEmbeddedTerminal(connection);

                if (terminalControl == null)
                {
                    return false;
                }
                
                List<string> delayedCommands = new List<string>();
                // Each command string is split on the {Delay} token, ignoring case, and the pieces
                // are flattened in order, so every piece gets its own pause. Example: commands
                // ["cd /tmp{Delay}ls"] becomes ["cd /tmp", "ls"]; with delay 500 the worker sends
                // "cd /tmp", waits 500, sends "ls", then waits 500.
                commands.ForEach(c => Regex.Split(c, "{Delay}", RegexOptions.IgnoreCase).ForEach(s => delayedCommands.Add(s)));
                // The reassignment must happen before the worker lambda runs, because the lambda
                // reads the captured commands variable, not the original array.
                commands = delayedCommands.ToArray();

                // BackgroundWorker runs DoWork on a thread-pool thread, so the Sleep calls between
                // sends do not block the caller's thread.
                System.ComponentModel.BackgroundWorker w = new System.ComponentModel.BackgroundWorker();
                w.DoWork += (sender, e) =>
                {
                    foreach (var cc in commands)
                    {
                        // Variables are expanded before the {Enter} replacement, so an {Enter}
                        // produced by expansion is also turned into a carriage return.
                        var c = VariableManager.ExpandVariables(cc);
                        // {Enter} becomes a bare carriage return rather than CR LF. Example:
                        // "pwd{Enter}" is sent as "pwd" followed by a single \r.
                        c = Regex.Replace(c, "{Enter}", "\r", RegexOptions.IgnoreCase);
                        // Whitespace-only pieces, such as the empty piece left by a trailing
                        // {Delay}, are not sent, but the loop still sleeps for them. Example:
                        // "a{Delay}{Delay}b" pauses twice between a and b.
                        if (!string.IsNullOrWhiteSpace(c))
                        {
                            try
                            {
                                terminalControl.Send(c);
                            }
                            catch (Exception ex)
                            {
                                // A failed send is logged and the loop continues with the next
                                // piece, so one error does not abort the rest of the script.
                                LogManager.LogSilentError(ex, true);
                            }
                        }

                        // The pause follows every piece, including the last one, so the worker
                        // finishes one delay after the final send.
                        Kernel.UIService.Sleep(delay);
                    }
                };
                w.RunWorkerAsync();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception while finding the terminal or splitting the commands is logged and
                // reported as false; exceptions thrown inside the worker never reach this catch.
                LogManager.LogSilentError(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Create TerminalConnection using ITerm Connection
        /// </summary>
        /// <param name="iTermConnection">ITerm Connection</param>
        /// <returns>TerminalConnection mapped from ITerm connection</returns>
        public static Business.TerminalConnection FromITermConnection(Business.Connection iTermConnection)
        {
            Business.TerminalConnection tc = new Business.TerminalConnection();

            tc.SafePassword = iTermConnection.ITerm.SafePassword;
            tc.Password = iTermConnection.ITerm.Password;

            tc.Username = iTermConnection.ITerm.UserName;
            tc.Host = iTermConnection.Host;
            tc.HostPort = iTermConnection.HostPort;
            tc.ShowLogs = iTermConnection.ITerm.LogSessions;
            tc.CloseOnDisconnect = iTermConnection.ITerm.CloseWindowOnDisconnect;

            tc.LogPath = iTermConnection.ITerm.LogDirectory;
            tc.OverrideTerminalName = iTermConnection.ITerm.TerminalName;

            tc.Font = iTermConnection.ITerm.FontName;
            tc.FontSize = iTermConnection.ITerm.FontSize;

            tc.PrivateKeyType = iTermConnection.ITerm.PrivateKeyType;
            tc.PrivateKeyFileName = iTermConnection.ITerm.PrivateKeyFileName;
            tc.PrivateKeyPassPhrase = iTermConnection.ITerm.PrivateKeyPassPhrase;
            // The passphrase delay is a fixed 1000 for every ITerm conversion and is not read from
            // the source settings.
            tc.PrivateKeyPassPhraseDelay = 1000;

            System.Collections.Generic.List<Business.PortForward> portForwards = new System.Collections.Generic.List<Business.PortForward>();
            // Starts as Any and is overwritten by every forwarding entry, so the last entry
            // decides the protocol for the whole connection; with no entries it stays Any.
            InternetProtocol inetProtocol = InternetProtocol.Any;
            foreach (string pf in iTermConnection.ITerm.PortForwardings)
            {
                Business.PortForward newPortForward = new Business.PortForward();
                // Each entry is read as a prefix, an optional '=' and a destination: the first
                // prefix character is the protocol flag, the second is the mode letter, and the
                // rest is the source. Example: "4L8080=db:5432" gives V4, mode Local, Source
                // "8080", SourcePort 8080, Destination "db:5432" and DestinationPort 0.
                var split = pf.Split('=');
                // Any first character other than '4' selects V6.
                inetProtocol = split[0][0] == '4' ? InternetProtocol.V4 : InternetProtocol.V6;
                newPortForward.Source = split[0].Substring(2);
                int localPort;
                // SourcePort is parsed from the same text as Source, so it is nonzero only when
                // that text is purely a number; otherwise it is 0.
                newPortForward.SourcePort = int.TryParse(split[0].Substring(2), out localPort) ? localPort : 0;
                // Without an '=' the entry becomes Dynamic whatever its mode letter, and
                // Destination and DestinationPort stay unset.
                if (split.Length > 1)
                {
                    var mode = split[0][1];
                    // Only 'L' and 'R' are recognised; any other letter is treated as Dynamic.
                    switch (mode)
                    {
                        case 'L':
                            newPortForward.Mode = PortForwardMode.Local;
                            break;
                        case 'R':
                            newPortForward.Mode = PortForwardMode.Remote;
                            break;
                        default:
                            newPortForward.Mode = PortForwardMode.Dynamic;
                            break;
                    }

                    newPortForward.Destination = split[1];
                    int remotePort;
                    // DestinationPort is nonzero only when the whole destination text is a number.
                    // A host:port destination leaves it at 0 here, and ResolvePortForwards later
                    // passes that text through ExtractPort.
                    newPortForward.DestinationPort = int.TryParse(split[1], out remotePort) ? remotePort : 0;
                }
                else
                {
                    newPortForward.Mode = PortForwardMode.Dynamic;
                }

                portForwards.Add(newPortForward);
            }

            // Set after the loop so the value reflects the last parsed entry.
            tc.InternetProtocol = inetProtocol;
            tc.PortForwards = portForwards.ToArray();

            return tc;
        }

        /// <summary>
        /// Builds a TerminalConnection from a putty connection, preferring the directly entered
        /// host, port, password and login name and falling back to the Session values when those
        /// are empty or not positive. Several values are paired with ToPuttyConnection: proxy port
        /// 3128 ↔ 0, history 256 ↔ 2000, and keep-alive ×60 ↔ ÷60.
        /// </summary>
        public static Business.TerminalConnection FromPuttyConnection(Business.PuttyConnection puttyConnection)
        {
            var tc = new Business.TerminalConnection();
            // An empty Host falls back to SessionHost, and a Port of 0 or less falls back to
            // SessionPort.
            tc.Host = !string.IsNullOrEmpty(puttyConnection.Host) ? puttyConnection.Host : puttyConnection.SessionHost;
            tc.HostPort = puttyConnection.Port > 0 ? puttyConnection.Port : puttyConnection.SessionPort;
            tc.InternetProtocol = puttyConnection.InternetProtocol;
            tc.Password = !string.IsNullOrEmpty(puttyConnection.Password) ? puttyConnection.Password : puttyConnection.SessionPassword;
            tc.AlwaysAskForPassword = puttyConnection.AlwaysAskForPassword;

            // When the array is null or empty, PortForwards keeps the new object's initial value
            // rather than being set to an empty array.
            if (puttyConnection.PortFowardingArray.IsNullOrEmpty() == false)
            {
                var portForwards = new List<Business.PortForward>();
                foreach (var portForward in puttyConnection.PortFowardingArray)
                {
                    var pf = new Business.PortForward();
                    // The field count decides the layout: 2 parts is dest:port, 3 parts is
                    // srcport:dest:port, and 4 parts is src:srcport:dest:port. Example:
                    // "8080:web:80" gives SourcePort 8080, Destination "web" and DestinationPort
                    // 80, with Source unset.
                    var portForwardSplit = portForward.Split(':');
                    // Entries with fewer than two parts are dropped. Entries with more than four
                    // pass this check but match no layout, so a PortForward holding only default
                    // values is added.
                    if (portForwardSplit.Length >= 2)
                    {
                        if (portForwardSplit.Length == 2)
                        {
                            pf.Destination = portForwardSplit[0];
                            // Convert.ToInt32 throws FormatException for non-numeric text, and
                            // that exception propagates out of this method.
                            pf.DestinationPort = Convert.ToInt32(portForwardSplit[1]);
                        }

                        if (portForwardSplit.Length == 3)
                        {
                            pf.SourcePort = Convert.ToInt32(portForwardSplit[0]);
                            pf.Destination = portForwardSplit[1];
                            pf.DestinationPort = Convert.ToInt32(portForwardSplit[2]);
                        }

                        if (portForwardSplit.Length == 4)
                        {
                            pf.Source = portForwardSplit[0];
                            pf.SourcePort = Convert.ToInt32(portForwardSplit[1]);
                            pf.Destination = portForwardSplit[2];
                            pf.DestinationPort = Convert.ToInt32(portForwardSplit[3]);
                        }

                        portForwards.Add(pf);
                    }
                }

                tc.PortForwards = portForwards.ToArray();
            }

            tc.SetPrivateKey(puttyConnection.ToPrivateKey());
            // Prompting is kept only when no passphrase is stored; a stored passphrase turns the
            // prompt off.
            tc.PrivateKeyPromptForPassPhrase = string.IsNullOrEmpty(puttyConnection.PrivateKeyPassPhrase) && puttyConnection.PrivateKeyPromptForPassPhrase;

            tc.ProxyHost = puttyConnection.ProxyUrl;
            // A proxy port of exactly 3128 is stored as 0, and ToPuttyConnection turns 0 back into
            // 3128, so the value survives a round trip. Any other port, including 0, is copied as
            // is.
            tc.ProxyHostPort = (puttyConnection.ProxyPort == 3128) ? 0 : puttyConnection.ProxyPort;
            tc.ProxyPassword = puttyConnection.ProxyPassword;
            // ProxyType is mapped only when UseProxy is set; otherwise it keeps the new
            // TerminalConnection's initial value. Shell maps to Disabled, so a putty shell proxy
            // produces no terminal proxy.
            if (puttyConnection.UseProxy)
            {
                switch (puttyConnection.ProxyType)
                {
                    case TelnetProxyType.Shell:
                        tc.ProxyType = TelnetTerminalProxyType.Disabled;
                        break;
                    case TelnetProxyType.Http:
                        tc.ProxyType = TelnetTerminalProxyType.Http;
                        break;
                    case TelnetProxyType.Socks5:
                        tc.ProxyType = TelnetTerminalProxyType.Socks5;
                        break;
                    case TelnetProxyType.Telnet:
                        tc.ProxyType = TelnetTerminalProxyType.Telnet;
                        break;
                }
            }

            tc.ProxyUsername = puttyConnection.ProxyUserName;
            tc.Username = !string.IsNullOrEmpty(puttyConnection.LoginName) ? puttyConnection.LoginName : puttyConnection.SessionLoginName;
            // The boolean Verbose flag becomes level 2 or 0; ToPuttyConnection treats any level
            // above 0 as true.
            tc.VerboseLevel = puttyConnection.Verbose ? 2 : 0;
            tc.Font = puttyConnection.FontName;
            tc.FontSize = Convert.ToInt32(puttyConnection.FontSize);
            tc.AfterConnectMacros = puttyConnection.Scripting;
            tc.AfterConnectMacrosMore = puttyConnection.ScriptingMore;
            tc.AfterConnectMacroDelay = puttyConnection.ScriptingDelay;
            tc.AfterConnectMacroEnterAfterCommand = puttyConnection.ScriptingEnterAfterCommand;
            tc.OverrideTerminalName = puttyConnection.TerminalName;

            // Only encodings whose name contains utf-8, in any case, are mapped; other names leave
            // Encoding at its initial value.
            if (puttyConnection.TelnetEncoding.ToLowerInvariant().Contains("utf-8"))
            {
                tc.Encoding = TerminalEncoding.Utf8;
            }

            // Only Line maps to On; every other putty wrap mode becomes Off.
            tc.AutoWrap = puttyConnection.AutoWrap == TelnetAutoWrapMode.Line ? TerminalAutoWrap.On : TerminalAutoWrap.Off;
            // The putty flag has no automatic state, so LocalEcho becomes Force or Remove, never
            // Auto.
            tc.LocalEcho = puttyConnection.LocalEcho ? TerminalLocalEcho.Force : TerminalLocalEcho.Remove;
            tc.ForceNonDestructiveBackspace = puttyConnection.ForceNonDestructiveBackspace;
            tc.ImplicitCRinLF = puttyConnection.ImplicitCarriageReturnInLineFeed;
            // A history of exactly 256 becomes 2000 scrollback lines, and ToPuttyConnection maps
            // 2000 back to 256. Example: 500 stays 500 in both directions.
            tc.MaxScrollbackLines = (puttyConnection.HistoryMaxLength == 256) ? 2000 : puttyConnection.HistoryMaxLength;
            tc.CursorKeyMode = puttyConnection.CursorKeyMode == TelnetCursorKeyMode.Application ? TerminalCursorKeyMode.Application : TerminalCursorKeyMode.Normal;
            tc.BackspaceKeyMode = puttyConnection.BackspaceSequence == TelnetBackspaceSequence.ControlH ? TerminalBackspaceKeyMode.ControlH : TerminalBackspaceKeyMode.Backspace;
            tc.HomeEndKeyMode = puttyConnection.HomeEndKeysMode == TelnetHomeEndKeysMode.StandardLinux ? TerminalHomeEndKeyMode.StandardLinuxXterm : TerminalHomeEndKeyMode.RxvtEmulation;
            // Modes not listed leave FunctionKeysMode at its initial value.
            switch (puttyConnection.FunctionKeysMode)
            {
                case TelnetFunctionKeysMode.Linux:
                    tc.FunctionKeysMode = TerminalFunctionKeysMode.Linux;
                    break;
                case TelnetFunctionKeysMode.VT400:
                    tc.FunctionKeysMode = TerminalFunctionKeysMode.VT400;
                    break;
                case TelnetFunctionKeysMode.VT100:
                    tc.FunctionKeysMode = TerminalFunctionKeysMode.VT100;
                    break;
                case TelnetFunctionKeysMode.XTerm:
                    tc.FunctionKeysMode = TerminalFunctionKeysMode.XTerm;
                    break;
                case TelnetFunctionKeysMode.VT400WithXTermFunctionKeys:
                    tc.FunctionKeysMode = TerminalFunctionKeysMode.VT400WithXTermKeys;
                    break;
            }

            // Any font other than Courier New switches FontMode to UseConnectionSetting, so
            // SetTerminalFont uses this connection's font instead of the global option. Font and
            // FontSize are assigned again with the same values read above.
            if (puttyConnection.FontName != "Courier New")
            {
                tc.FontMode = TerminalFontMode.UseConnectionSetting;
                tc.Font = puttyConnection.FontName;
                tc.FontSize = Convert.ToInt32(puttyConnection.FontSize);
            }

            // A positive interval enables keep-alives with the interval multiplied by 60, and
            // ToPuttyConnection divides by 60. Example: 5 becomes 300 and converts back to 5.
            if (puttyConnection.KeepAliveInterval > 0)
            {
                tc.EnableTCPKeepalives = true;
                tc.TCPKeepaliveInterval = puttyConnection.KeepAliveInterval * 60;
            }

            // Both ASCII and binary recording become file logging at the recording path with a
            // manual path type. ToPuttyConnection always writes BinaryOutput, so ASCII recording
            // comes back as binary.
            if (puttyConnection.RecordingMode == TelnetRecordingMode.AsciiOutput ||
                puttyConnection.RecordingMode == TelnetRecordingMode.BinaryOutput)
            {
                tc.EnableLogging = true;
                tc.LogMode = TerminalLogMode.File;
                tc.LogPath = puttyConnection.RecordingFileName;
                tc.LogPathType = TerminalLogPathType.ManualPath;
            }

            return tc;
        }

        /// <summary>
        /// Picks a resource message for the event code, using an unknown-error message for any code
        /// not listed, then appends a blank line and lastLogMessage. Example:
        /// PasswordAuthenticationDenied with the log "auth failed" gives the denied message, then
        /// "\r\n\r\n", then "auth failed".
        /// </summary>
        public static string GetTerminalErrorMessage(SshTerminalConnectionEventCode e, string lastLogMessage)
        {
            string msg;
            switch (e)
            {
                case SshTerminalConnectionEventCode.FatalError:
                    msg = Properties.MsgResources.FatalErrorPleaseMakeSureYourConnectionSettingsAreValid;
                    break;
                case SshTerminalConnectionEventCode.TunnelError:
                    msg = Properties.MsgResources.ErrorUnableToEstablishTheTunnelConnectionPleaseMakeSureYourConnectionSettingsAreValid;
                    break;
                case SshTerminalConnectionEventCode.ConnectionError:
                    msg = Properties.MsgResources.ErrorUnableToEstablishTheConnectionPleaseMakeSureYourConnectionSettingsAreValid;
                    break;
                case SshTerminalConnectionEventCode.PasswordAuthenticationDenied:
                    msg = Properties.MsgResources.ErrorPasswordAuthenticationDenied;
                    break;
                case SshTerminalConnectionEventCode.KeyFileNotFoundOrDenied:
                    msg = Properties.MsgResources.ErrorKeyFileNotFoundOrDenied;
                    break;
                default:
                    msg = Properties.MsgResources.ErrorAnUnknownErrorHasOccuredWithTheDaldevelTerminal;
                    break;
            }

            msg = msg + "\r\n\r\n" + lastLogMessage;

            return msg;
        }

        /// <summary>
        /// Returns false for a null connection. Terminal connections qualify only when SubMode
        /// equals the SSHv2 mode, so other terminal sub-modes are excluded from scripting.
        /// </summary>
        public static bool IsTerminalScriptSupported(Business.Connection connection)
        {
            return connection != null && (connection.ConnectionType == ConnectionType.PuTTY ||
                                          connection.ConnectionType == ConnectionType.SSHShell ||
                                          connection.ConnectionType == ConnectionType.ITerm ||
                                          (connection.ConnectionType == ConnectionType.Terminal && connection.SubMode == (int)TerminalConnectionMode.SSHv2));
        }

        /// <summary>
        /// Copies a connection's terminal settings onto an SSH terminal before it connects, then
        /// calls SetupTerminalControl for display and keyboard options. Order matters: the main key
        /// is applied first, the gateway credentials and key are resolved and applied next, and
        /// forwarding, proxy and X11 follow. Does nothing if either argument is null.
        /// </summary>
        public static void SetupSshTerminal(SshTerminal terminal, Business.Connection entry)
        {
            if (terminal == null || entry == null)
            {
                return;
            }

            // ConnectionType.SecureCRT with neither the unified VPN nor a VPN mode reads the
            // TerminalMac settings; every other case, including SecureCRT behind a VPN, reads
            // Terminal.
            Business.TerminalConnection terminalConnection = entry.ConnectionType == ConnectionType.SecureCRT && entry.VPN.UseUnifiedVPN == false && entry.VPN.Mode == VPNMode.Disabled ?
                entry.TerminalMac : entry.Terminal;

            // CopyAsPlainText is set through the class, not this instance, so it applies to every
            // VT100Terminal and reflects the global option at the time of the most recent setup.
            VT100Terminal.CopyAsPlainText = OptionManager.Options.TerminalCopyMode == TerminalCopyMode.UnformattedText;

            terminal.Host = terminalConnection.Host;
            terminal.Port = GetSshTerminalPort(terminalConnection);
            // Username and Password are only written when non-empty, so an empty value leaves
            // whatever the terminal already holds.
            if (!String.IsNullOrEmpty(terminalConnection.Username))
                terminal.User = terminalConnection.Username;
            if (!String.IsNullOrEmpty(terminalConnection.Password))
                terminal.Password = SecretStringUtils.FromString(terminalConnection.Password);
            terminal.ExpectedPasswordPrompt = terminalConnection.ExpectedPasswordPrompt;
            // Applies the main-host key; when TryAgent is set, this only enables the agent and
            // applies no key data or file.
            SetSshTerminalPrivateKey(terminal, terminalConnection, false);

            if (terminalConnection.UseSSHGateway)
            {
                terminal.JumpHost = terminalConnection.SSHGatewayHost;
                // A gateway port of 0 or less falls back to 22.
                terminal.JumpPort = terminalConnection.SSHGatewayPort > 0 ? terminalConnection.SSHGatewayPort : 22;

                // The credential user name and password are applied only when non-empty. The key's
                // override username or password below can replace them.
                var credential = ResolveSSHGatewayCredentials(entry, terminalConnection);
                if (!string.IsNullOrEmpty(credential.UserName))
                {
                    terminal.JumpUser = credential.UserName;
                }

                if (!string.IsNullOrEmpty(credential.Password))
                {
                    terminal.JumpPassword = SecretStringUtils.FromString(credential.Password);
                }

                Business.Connection externalConnection = null;
                // A gateway key stored in another connection is looked up in the data source for
                // PasswordList, or in the private vault for PrivateVault. Any other type leaves
                // externalConnection null and skips the block.
                if (terminalConnection.SSHGatewayPrivateKeyType == Business.PrivateKeyType.PasswordList)
                {
                    externalConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(terminalConnection.SSHGatewayPrivateKeyConnectionID);
                }

                if (terminalConnection.SSHGatewayPrivateKeyType == Business.PrivateKeyType.PrivateVault)
                {
                    externalConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(terminalConnection.SSHGatewayPrivateKeyConnectionID);
                }

                if (externalConnection != null)
                {
                    var privateKey = PrivateKeyManager.ResolvePrivateKey(externalConnection);

                    // The resolved key is written into terminalConnection's gateway fields,
                    // replacing the connection reference and its type. This lets the
                    // SetSshTerminalPrivateKey call at the end read the actual key data or file.
                    terminalConnection.SSHGatewayPrivateKeyConnectionID = string.Empty;
                    terminalConnection.SSHGatewayPrivateKeyType = privateKey.PrivateKeyType;
                    // Only the file name gets variable expansion here; the data and passphrase are
                    // copied as returned.
                    terminalConnection.SSHGatewayPrivateKeyFileName = VariableManager.ExpandVariables(privateKey.PrivateKeyFileName);
                    terminalConnection.SSHGatewayPrivateKeyData = privateKey.PrivateKeyData;
                    terminalConnection.SSHGatewayPrivateKeyPassPhrase = privateKey.PrivateKeyPassPhrase;
                    terminalConnection.SSHGatewayPrivateKeyPromptForPassPhrase = privateKey.PrivateKeyPromptForPassPhrase;

                    // The override username and password from the key connection take precedence
                    // over the gateway credentials set above.
                    if (!string.IsNullOrEmpty(privateKey.PrivateKeyOverrideUsername))
                    {
                        terminal.JumpUser = privateKey.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(privateKey.PrivateKeyOverridePassword))
                    {
                        terminal.JumpPassword = SecretStringUtils.FromString(privateKey.PrivateKeyOverridePassword);
                    }
                }

                // Checked after the external lookup, so a key resolved from another connection
                // whose type is MyPersonalPrivateKey is also expanded here.
                if (terminalConnection.SSHGatewayPrivateKeyType == Business.PrivateKeyType.MyPersonalPrivateKey)
                {
                    // CreateMyPersonalPrivateKey is called with false, and its key fields replace
                    // the gateway key fields in the same way as the external key above.
                    Business.Connection myPersonal = TemplateManager.CreateMyPersonalPrivateKey(false);
                    terminalConnection.SSHGatewayPrivateKeyType = myPersonal.Credentials.PrivateKeyType;
                    terminalConnection.SSHGatewayPrivateKeyData = myPersonal.Credentials.PrivateKeyData;
                    terminalConnection.SSHGatewayPrivateKeyFileName = myPersonal.Credentials.PrivateKeyFileName;
                    terminalConnection.SSHGatewayPrivateKeyPassPhrase = myPersonal.Credentials.PrivateKeyPassPhrase;
                    terminalConnection.SSHGatewayPrivateKeyPromptForPassPhrase = myPersonal.Credentials.PrivateKeyPromptForPassPhrase;
                    if (!string.IsNullOrEmpty(myPersonal.Credentials.PrivateKeyOverrideUsername))
                    {
                        terminal.JumpUser = myPersonal.Credentials.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(myPersonal.Credentials.PrivateKeyOverridePassword))
                    {
                        terminal.JumpPassword = SecretStringUtils.FromString(myPersonal.Credentials.PrivateKeyOverridePassword);
                    }
                }

                // Must run after the gateway key fields are filled in, since it reads them through
                // ToSSHGatewayPrivateKey. It also sets UseAgent and AgentForwarding again from the
                // same connection values.
                SetSshTerminalPrivateKey(terminal, terminalConnection, true);
            }

            // SetPortforwards clears all existing tunnels first and also replaces
            // terminalConnection.PortForwards with the resolved, filtered list.
            SetPortforwards(terminal, terminalConnection);
            terminal.InternetProtocol = GetNetworkFamilyHint(terminalConnection);

            // A level of 0 or less leaves the terminal's own verbose setting unchanged.
            if (terminalConnection.VerboseLevel > 0)
            {
                terminal.VerboseLevel = (short)terminalConnection.VerboseLevel;
            }

            // Either the global session-logging option or this connection's own logging turns off
            // logging to the terminal; otherwise LogToTerminal keeps its existing value.
            if (OptionManager.Options.EnableSessionLogging || terminalConnection.EnableLogging)
            {
                terminal.LogToTerminal = false;
            }

            terminal.TcpKeepAlive = terminalConnection.EnableTCPKeepalives;
            terminal.GssapiAuthentication = terminalConnection.GssApiAuthentication;
            terminal.GssapiDelegation = terminalConnection.GssApiCredentialDelegation;
            terminal.RemoteCommand = terminalConnection.RemoteCommand;
            terminal.InteractiveAuthOnTerminal = GetInteractiveAuthOnTerminal(terminalConnection);

            // Entered when either a proxy type or a proxy mode is set, but only the
            // GlobalProfileSetting and SpecificProxySetting modes configure anything.
            // ProxyMode.None with a proxy type set changes nothing.
            if (terminalConnection.ProxyType != TelnetTerminalProxyType.Disabled || terminalConnection.ProxyMode != ProxyMode.None)
            {
                switch (terminalConnection.ProxyMode)
                {
                    case ProxyMode.GlobalProfileSetting:
                        // The global profile mode reads all proxy values from the linked
                        // connection's ProxyTunnel; if the linked connection or its tunnel is
                        // missing, no proxy is configured.
                        var proxyTunnelConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(terminalConnection.LinkedProxyID);
                        if (proxyTunnelConnection?.ProxyTunnel != null)
                        {
                            var proxyTunnel = proxyTunnelConnection.ProxyTunnel;

                            // Tunnel types not listed leave terminal.ProxyType unchanged, while
                            // host, port and user are still copied.
                            switch (proxyTunnel.ProxyType)
                            {
                                case ProxyTunnelType.Custom:
                                    terminal.ProxyType = ProxyType.Command;
                                    break;
                                case ProxyTunnelType.Socks4:
                                // SOCKS4 and SOCKS5 both map to the single Socks proxy type.
                                case ProxyTunnelType.Socks5:
                                    terminal.ProxyType = ProxyType.Socks;
                                    break;
                                case ProxyTunnelType.Http:
                                    terminal.ProxyType = ProxyType.Http;
                                    break;
                            }

                            terminal.ProxyHost = proxyTunnel.ProxyHost;
                            terminal.ProxyPort = proxyTunnel.ProxyPort;
                            terminal.ProxyUser = proxyTunnel.Username;
                            if (!string.IsNullOrEmpty(proxyTunnel.Password))
                            {
                                terminal.ProxyPassword = SecretStringUtils.FromString(proxyTunnel.Password);
                            }
                        }

                        break;

                    case ProxyMode.SpecificProxySetting:
                        // Telnet proxies run as a Command proxy; Disabled and Command leave the
                        // terminal's proxy type unchanged.
                        switch (terminalConnection.ProxyType)
                        {
                            case TelnetTerminalProxyType.Telnet:
                                terminal.ProxyType = ProxyType.Command;
                                break;
                            case TelnetTerminalProxyType.Http:
                                terminal.ProxyType = ProxyType.Http;
                                break;
                            case TelnetTerminalProxyType.Socks5:
                                terminal.ProxyType = ProxyType.Socks;
                                break;
                        }

                        terminal.ProxyHost = terminalConnection.ProxyHost;
                        // A proxy port of 0 or less falls back to 80.
                        terminal.ProxyPort = terminalConnection.ProxyHostPort > 0 ? terminalConnection.ProxyHostPort : 80;
                        terminal.ProxyResolveHint = GetProxyDns(terminalConnection);

                        // A linked credential connection takes precedence over the inline username
                        // and password. If it resolves to null, no proxy user or password is set
                        // at all.
                        if (!string.IsNullOrEmpty(terminalConnection.ProxyCredentialConnectionID))
                        {
                            CredentialInfo credential =
                                BusinessManager.ConnectionService.GetCredentialResolved(entry, terminalConnection.ProxyCredentialConnectionID, CredentialRepositoryDestination.TerminalProxy);
                            if(credential != null)
                            {
                                terminal.ProxyUser = credential.UserName;
                                if (!string.IsNullOrEmpty(credential.Password))
                                {
                                    terminal.ProxyPassword = SecretStringUtils.FromString(credential.Password);
                                }
                            }
                        }
                        else
                        {
                            terminal.ProxyUser = terminalConnection.ProxyUsername;
                            if (!string.IsNullOrEmpty(terminalConnection.ProxyPassword))
                            {
                                terminal.ProxyPassword = SecretStringUtils.FromString(terminalConnection.ProxyPassword);
                            }
                        }

                        break;
                }
            }

            // The authority file is copied as is, the authentication type and display only when
            // non-empty, and X11Forwarding is enabled last.
            if (terminalConnection.UseX11Forwarding)
            {
                terminal.X11AuthorityFile = terminalConnection.X11AuthorityFilePath;
                string x11AuthenticationType = GetX11AuthType(terminalConnection.X11Protocol);
                if (!string.IsNullOrEmpty(x11AuthenticationType))
                {
                    terminal.X11Authentication = x11AuthenticationType;
                }

                if (!string.IsNullOrEmpty(terminalConnection.X11DisplayLocation))
                {
                    terminal.X11Display = terminalConnection.X11DisplayLocation;
                }

                terminal.X11Forwarding = true;
            }

            // Display and keyboard settings are applied to the embedded control using the same
            // TerminalConnection selected above.
            SetupTerminalControl(terminal.TerminalControl, entry, terminalConnection);
        }

        /// <summary>
        /// Telnet counterpart of SetupSshTerminal: always reads entry.Terminal, uses port 23 when
        /// none is set, and copies proxy settings directly without profile or credential lookups.
        /// Does nothing if either argument is null.
        /// </summary>
        public static void SetupTelnetTerminal(TelnetTerminal terminal, Business.Connection entry)
        {
            if (terminal == null || entry == null)
            {
                return;
            }

            Business.TerminalConnection terminalConnection = entry.Terminal;

            VT100Terminal.CopyAsPlainText = OptionManager.Options.TerminalCopyMode == TerminalCopyMode.UnformattedText;

            terminal.Host = terminalConnection.Host;
            terminal.Port = GetTelnetTerminalPort(terminalConnection);
            if (!String.IsNullOrEmpty(terminalConnection.Username))
                terminal.User = terminalConnection.Username;
            if (!String.IsNullOrEmpty(terminalConnection.Password))
                terminal.Password = SecretStringUtils.FromString(terminalConnection.Password);
            terminal.InternetProtocol = GetNetworkFamilyHint(terminalConnection);
            // The proxy type is passed as its underlying integer, so reordering the
            // TelnetTerminalProxyType values changes what the terminal receives.
            terminal.ProxyType = (int)terminalConnection.ProxyType;

            // Proxy host, port and credentials are copied only when a proxy type is set. Unlike
            // the SSH path, a port of 0 is passed unchanged here.
            if (terminalConnection.ProxyType != TelnetTerminalProxyType.Disabled)
            {
                terminal.ProxyHost = terminalConnection.ProxyHost;
                terminal.ProxyPort = terminalConnection.ProxyHostPort;
                terminal.ProxyUser = terminalConnection.ProxyUsername;
                terminal.ProxyPassword = terminalConnection.ProxyPassword.ToSecretString();
                terminal.ProxyExclusion = terminalConnection.ProxyExcludedHosts;
                terminal.ProxyIncludeLocal = terminalConnection.ProxyLocalHostConnections;
                terminal.ProxyResolveHint = GetProxyDns(terminalConnection);
                terminal.ProxyConnectCommand =  terminalConnection.ProxyTelnetCommand;
            }

            // Expected prompts are copied even when empty.
            terminal.ExpectedUserPrompt = terminalConnection.ExpectedUserPrompt;
            terminal.ExpectedPasswordPrompt = terminalConnection.ExpectedPasswordPrompt;

            if (terminalConnection.VerboseLevel > 0)
            {
                terminal.VerboseLevel = (short)terminalConnection.VerboseLevel;
            }

            // Only the global option turns off terminal logging here; the connection's own
            // EnableLogging is not checked, unlike in SetupSshTerminal.
            if (OptionManager.Options.EnableSessionLogging)
            {
                terminal.LogToTerminal = false;
            }

            SetupTerminalControl(terminal.TerminalControl, entry, terminalConnection);
        }

        /// <summary>
        /// Inverse of FromPuttyConnection: writes the terminal settings into a new putty connection
        /// with UseSession false, so the direct Host and Port are used rather than a saved session.
        /// Sentinel values are swapped back: proxy port 0 → 3128, history 2000 → 256, and
        /// keep-alive ÷60.
        /// </summary>
        public static Business.PuttyConnection ToPuttyConnection(Business.TerminalConnection terminalConnection)
        {
            var puttyConnection = new Business.PuttyConnection();
            puttyConnection.UseSession = false;
            puttyConnection.Host = terminalConnection.Host;
            puttyConnection.Port = terminalConnection.HostPort;
            // Both Port and SessionPort get the host port, so FromPuttyConnection finds the same
            // port from either field.
            puttyConnection.SessionPort = terminalConnection.HostPort;
            puttyConnection.InternetProtocol = terminalConnection.InternetProtocol;
            puttyConnection.Password = terminalConnection.Password;
            puttyConnection.AlwaysAskForPassword = terminalConnection.AlwaysAskForPassword;

            if (terminalConnection.PortForwards.IsNullOrEmpty() == false)
            {
                var portForwards = new List<string>();
                foreach (var portForward in terminalConnection.PortForwards)
                {
                    // Each forward is written with PortForward.ToString. For a round trip, that
                    // format has to fit the 2-, 3- or 4-part colon layouts that
                    // FromPuttyConnection parses.
                    portForwards.Add(portForward.ToString());
                }

                puttyConnection.PortFowardingArray = portForwards.ToArray();
            }

            puttyConnection.SetPrivateKey(terminalConnection.ToPrivateKey());
            // Prompting survives only when no passphrase is stored, matching the rule in
            // FromPuttyConnection.
            puttyConnection.PrivateKeyPromptForPassPhrase = terminalConnection.PrivateKeyPromptForPassPhrase && string.IsNullOrEmpty(terminalConnection.PrivateKeyPassPhrase);

            puttyConnection.ProxyUrl = terminalConnection.ProxyHost;
            // Port 0 becomes 3128, the reverse of FromPuttyConnection. Example: 8080 stays 8080 in
            // both directions.
            puttyConnection.ProxyPort = (terminalConnection.ProxyHostPort == 0) ? 3128 : terminalConnection.ProxyHostPort;
            puttyConnection.ProxyPassword = terminalConnection.ProxyPassword;

            // Command has no putty equivalent and leaves ProxyType at the new object's initial
            // value, but UseProxy is still set true below.
            switch (terminalConnection.ProxyType)
            {
                case TelnetTerminalProxyType.Disabled:
                    puttyConnection.ProxyType = TelnetProxyType.Shell;
                    break;
                case TelnetTerminalProxyType.Telnet:
                    puttyConnection.ProxyType = TelnetProxyType.Telnet;
                    break;
                case TelnetTerminalProxyType.Http:
                    puttyConnection.ProxyType = TelnetProxyType.Http;
                    break;
                case TelnetTerminalProxyType.Socks5:
                    puttyConnection.ProxyType = TelnetProxyType.Socks5;
                    break;
                case TelnetTerminalProxyType.Command:
                    break;
            }

            // Disabled first maps to Shell and is then overwritten with Http and UseProxy false.
            // Example: a putty Shell proxy with UseProxy true becomes Disabled in
            // FromPuttyConnection and returns here as Http with UseProxy false.
            if (terminalConnection.ProxyType == TelnetTerminalProxyType.Disabled)
            {
                puttyConnection.UseProxy = false;
                puttyConnection.ProxyType = TelnetProxyType.Http;
            }
            else
            {
                puttyConnection.UseProxy = true;
            }

            puttyConnection.ProxyUserName = terminalConnection.ProxyUsername;
            puttyConnection.LoginName = terminalConnection.Username;
            // Any level above 0 becomes true, and FromPuttyConnection maps true back to 2, so
            // levels 1 and 3 both come back as 2.
            puttyConnection.Verbose = terminalConnection.VerboseLevel > 0;
            puttyConnection.FontName = terminalConnection.Font;
            puttyConnection.FontSize = terminalConnection.FontSize;
            puttyConnection.Scripting = terminalConnection.AfterConnectMacros;
            puttyConnection.ScriptingMore = terminalConnection.AfterConnectMacrosMore;
            puttyConnection.ScriptingDelay = terminalConnection.AfterConnectMacroDelay;
            puttyConnection.ScriptingEnterAfterCommand = terminalConnection.AfterConnectMacroEnterAfterCommand;
            puttyConnection.TerminalName = terminalConnection.OverrideTerminalName;

            // Only UTF-8 is written; every other encoding leaves TelnetEncoding at its initial
            // value.
            if (terminalConnection.Encoding == TerminalEncoding.Utf8)
            {
                puttyConnection.TelnetEncoding = "UTF-8";
            }

            // Auto and On both become Line; only Off turns wrapping off.
            puttyConnection.AutoWrap = terminalConnection.AutoWrap == TerminalAutoWrap.Off ? TelnetAutoWrapMode.Off : TelnetAutoWrapMode.Line;
            // Auto or Force gives true; AutoAlias and Remove give false.
            puttyConnection.LocalEcho = terminalConnection.LocalEcho == TerminalLocalEcho.Auto || terminalConnection.LocalEcho == TerminalLocalEcho.Force;
            puttyConnection.ForceNonDestructiveBackspace = terminalConnection.ForceNonDestructiveBackspace;
            puttyConnection.ImplicitCarriageReturnInLineFeed = terminalConnection.ImplicitCRinLF;
            // Exactly 2000 scrollback lines become 256, reversing FromPuttyConnection; any other
            // count is copied as is.
            puttyConnection.HistoryMaxLength = (terminalConnection.MaxScrollbackLines == 2000) ? 256 : terminalConnection.MaxScrollbackLines;
            // Auto counts as Application for cursor keys, as ControlH for backspace and as
            // StandardLinux for Home/End. Converting back therefore yields the explicit mode
            // rather than Auto.
            puttyConnection.CursorKeyMode = (terminalConnection.CursorKeyMode == TerminalCursorKeyMode.Auto ||
                                             terminalConnection.CursorKeyMode == TerminalCursorKeyMode.Application) ? TelnetCursorKeyMode.Application : TelnetCursorKeyMode.Normal;
            puttyConnection.BackspaceSequence = terminalConnection.BackspaceKeyMode == TerminalBackspaceKeyMode.Auto || terminalConnection.BackspaceKeyMode == TerminalBackspaceKeyMode.ControlH ? TelnetBackspaceSequence.ControlH : TelnetBackspaceSequence.Delete;
            puttyConnection.HomeEndKeysMode = (terminalConnection.HomeEndKeyMode == TerminalHomeEndKeyMode.Auto || terminalConnection.HomeEndKeyMode == TerminalHomeEndKeyMode.StandardLinuxXterm) ? TelnetHomeEndKeysMode.StandardLinux : TelnetHomeEndKeysMode.RxvtEmulation;
            // Auto has no case here and leaves FunctionKeysMode at its initial value.
            switch (terminalConnection.FunctionKeysMode)
            {
                case TerminalFunctionKeysMode.Linux:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.Linux;
                    break;
                case TerminalFunctionKeysMode.VT400:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.VT400;
                    break;
                case TerminalFunctionKeysMode.VT100:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.VT100;
                    break;
                case TerminalFunctionKeysMode.XTerm:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.XTerm;
                    break;
                case TerminalFunctionKeysMode.VT400WithXTermKeys:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.VT400WithXTermFunctionKeys;
                    break;
            }

            // Font is already copied above; this block assigns the same values again when the
            // connection uses its own font.
            if (terminalConnection.FontMode == TerminalFontMode.UseConnectionSetting)
            {
                puttyConnection.FontName = terminalConnection.Font;
                puttyConnection.FontSize = terminalConnection.FontSize;
            }

            if (terminalConnection.EnableTCPKeepalives)
            {
                // Uses integer division by 60. Example: 300 gives 5, while 90 gives 1 and converts
                // back as 60.
                puttyConnection.KeepAliveInterval = terminalConnection.TCPKeepaliveInterval / 60;
            }

            // Only file logging is exported, and always as binary recording.
            if (terminalConnection.EnableLogging && terminalConnection.LogMode == TerminalLogMode.File)
            {
                puttyConnection.RecordingMode = TelnetRecordingMode.BinaryOutput;
                puttyConnection.RecordingFileName = terminalConnection.LogPath;
            }

            return puttyConnection;
        }

        #endregion Methods
        #region Private Methods

        /// <summary>
        /// Only Application turns on application cursor keys; Auto, Normal and unlisted values give
        /// false without consulting the global options.
        /// </summary>
        private static bool GetApplicationCursorKeys(Business.TerminalConnection terminalConnection)
        {
            switch (terminalConnection.CursorKeyMode)
            {
                case TerminalCursorKeyMode.Auto:
                    return false;
                case TerminalCursorKeyMode.Normal:
                    return false;
                case TerminalCursorKeyMode.Application:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A connection set to Auto defers to the global keypad option, and a global Auto, Disable
        /// or unlisted value gives false. Keypad mode is therefore on only when the connection, or
        /// the global option when deferred, is Enable.
        /// </summary>
        private static bool GetApplicationKeypad(Business.TerminalConnection terminalConnection)
        {
            TerminalKeypadMode keypadMode = terminalConnection.KeypadMode;

            switch (keypadMode)
            {
                case TerminalKeypadMode.Auto:
                    switch (OptionManager.Options.Terminal.KeypadMode)
                    {
                        case TerminalKeypadMode.Auto:
                            return false;
                        case TerminalKeypadMode.Enable:
                            return true;
                        case TerminalKeypadMode.Disable:
                            return false;
                    }

                    break;

                case TerminalKeypadMode.Enable:
                    return true;

                case TerminalKeypadMode.Disable:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Only Off disables wrapping; Auto, On and unlisted values enable it.
        /// </summary>
        private static bool GetAutoWrapMode(Business.TerminalConnection terminalConnection)
        {
            switch (terminalConnection.AutoWrap)
            {
                case TerminalAutoWrap.Auto:
                    return true;
                case TerminalAutoWrap.On:
                    return true;
                case TerminalAutoWrap.Off:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Auto defers to the global option, and a global Auto still counts as delete. Only
        /// ControlH makes this false. Example: a connection set to Auto with the global option
        /// ControlH gives false.
        /// </summary>
        private static bool GetBackspaceIsDelete(Business.TerminalConnection terminalConnection)
        {
            TerminalBackspaceKeyMode backspaceMode = terminalConnection.BackspaceKeyMode;
            if (backspaceMode == TerminalBackspaceKeyMode.Auto)
            {
                backspaceMode = OptionManager.Options.Terminal.BackspaceKeyMode;
            }

            switch (backspaceMode)
            {
                case TerminalBackspaceKeyMode.Auto:
                    return true;
                case TerminalBackspaceKeyMode.ControlH:
                    return false;
                case TerminalBackspaceKeyMode.Backspace:
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Default defers to the global option. Only an explicit True enables it, so a global
        /// Default gives false.
        /// </summary>
        private static bool GetInteractiveAuthOnTerminal(Business.TerminalConnection terminalConnection)
        {
            var interactiveAuth = terminalConnection.InteractiveAuthOnTerminal;
            if (interactiveAuth == DefaultBoolean.Default)
            {
                interactiveAuth = OptionManager.Options.Terminal.InteractiveAuthOnTerminal;
            }

            switch (interactiveAuth)
            {
                case DefaultBoolean.True:
                    return true;
                case DefaultBoolean.False:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps the encoding to the character-set label assigned to the control's CodePage. Default
        /// and any unlisted value return null.
        /// </summary>
        private static string GetLineCodePage(Business.TerminalConnection terminalConnection)
        {
            switch (terminalConnection.Encoding)
            {
                case TerminalEncoding.Default:
                    return null;
                case TerminalEncoding.UseFontEncoding:
                    return "Use font encoding";
                case TerminalEncoding.Utf8:
                    return "UTF-8";
                case TerminalEncoding.Iso88591AsEnUs:
                    return "ISO-8859-1:1998 (Latin-1, West Europe)";
                case TerminalEncoding.Iso88592:
                    return "ISO-8859-2:1999 (Latin-2, East Europe)";
                case TerminalEncoding.Iso88593:
                    return "ISO-8859-3:1999 (Latin-3, South Europe)";
                case TerminalEncoding.Iso88594:
                    return "ISO-8859-4:1998 (Latin-4, North Europe)";
                case TerminalEncoding.Iso88595:
                    return "ISO-8859-5:1999 (Latin/Cyrillic)";
                case TerminalEncoding.Iso88596:
                    return "ISO-8859-6:1999 (Latin/Arabic)";
                case TerminalEncoding.Iso88597:
                    return "ISO-8859-7:1987 (Latin/Greek)";
                case TerminalEncoding.Iso88598:
                    return "ISO-8859-8:1999 (Latin/Hebrew)";
                case TerminalEncoding.Iso88599:
                    return "ISO-8859-9:1999 (Latin-5, Turkish)";
                case TerminalEncoding.Iso885910:
                    return "ISO-8859-10:1998 (Latin-6, Nordic)";
                case TerminalEncoding.Iso885911:
                    return "ISO-8859-11:2001 (Latin/Thai)";
                case TerminalEncoding.Iso885913:
                    return "ISO-8859-13:1998 (Latin-7, Baltic)";
                case TerminalEncoding.Iso885914:
                    return "ISO-8859-14:1998 (Latin-8, Celtic)";
                case TerminalEncoding.Iso885915:
                    return "ISO-8859-15:1999 (Latin-9, \"euro\")";
                case TerminalEncoding.Iso885916:
                    return "ISO-8859-16:2001 (Latin-10, Balkan)";
                case TerminalEncoding.KoiUkr:
                    return "KOI8-U";
                case TerminalEncoding.KoiRus:
                    return "KOI8-R";
                case TerminalEncoding.HpRoman8:
                    return "HP-ROMAN8";
                case TerminalEncoding.VSCII:
                    return "VSCII";
                case TerminalEncoding.DecMcs:
                    return "DEC-MCS";
                case TerminalEncoding.Cp1250:
                    return "Win1250 (Central European)";
                case TerminalEncoding.Cp1251:
                    return "Win1251 (Cyrillic)";
                case TerminalEncoding.Cp1252:
                    return "Win1252 (Western)";
                case TerminalEncoding.Cp1253:
                    return "Win1253 (Greek)";
                case TerminalEncoding.Cp1254:
                    return "Win1254 (Turkish)";
                case TerminalEncoding.Cp1255:
                    return "Win1255 (Hebrew)";
                case TerminalEncoding.Cp1256:
                    return "Win1256 (Arabic)";
                case TerminalEncoding.Cp1257:
                    return "Win1257 (Baltic)";
                case TerminalEncoding.Cp1258:
                    return "Win1258 (Vietnamese)";
                case TerminalEncoding.Cp437:
                    return "CP437";
                case TerminalEncoding.Cp620:
                    return "CP620 (Mazovia)";
                case TerminalEncoding.Cp819:
                    return "CP819";
                case TerminalEncoding.Cp852:
                    return "CP852";
                case TerminalEncoding.Cp878:
                    return "CP878";
            }

            return null;
        }

        /// <summary>
        /// Auto and any unlisted mode use the Linux key layout.
        /// </summary>
        private static KeyType GetLinuxFunctionKeys(Business.TerminalConnection terminalConnection)
        {
            switch (terminalConnection.FunctionKeysMode)
            {
                case TerminalFunctionKeysMode.Auto:
                    return KeyType.Linux;
                case TerminalFunctionKeysMode.XTerm:
                    return KeyType.Xterm;
                case TerminalFunctionKeysMode.VT100:
                    return KeyType.Vt100;
                case TerminalFunctionKeysMode.VT400:
                    return KeyType.Vt400;
                case TerminalFunctionKeysMode.Linux:
                    return KeyType.Linux;
                case TerminalFunctionKeysMode.VT400WithXTermKeys:
                    return KeyType.Vt400XtermKeys;
            }

            return KeyType.Linux;
        }

        /// <summary>
        /// Both Auto and AutoAlias map to the automatic state; only Force and Remove set echo
        /// explicitly.
        /// </summary>
        private static TriState GetLocalEcho(Business.TerminalConnection terminalConnection)
        {
            switch (terminalConnection.LocalEcho)
            {
                case TerminalLocalEcho.Auto:
                    return TriState.Auto;
                case TerminalLocalEcho.AutoAlias:
                    return TriState.Auto;
                case TerminalLocalEcho.Force:
                    return TriState.On;
                case TerminalLocalEcho.Remove:
                    return TriState.Off;
                default:
                    return TriState.Auto;
            }
        }

        /// <summary>
        /// Any and unlisted values leave the address family unspecified, so only V4 and V6 restrict
        /// it.
        /// </summary>
        private static NetworkFamilyHint GetNetworkFamilyHint(Business.TerminalConnection terminalConnection)
        {
            switch (terminalConnection.InternetProtocol)
            {
                case InternetProtocol.V4:
                    return NetworkFamilyHint.V4Only;
                case InternetProtocol.V6:
                    return NetworkFamilyHint.V6Only;
                case InternetProtocol.Any:
                    return NetworkFamilyHint.Unspecified;
                default:
                    return NetworkFamilyHint.Unspecified;
            }
        }

        /// <summary>
        /// Default defers to the global DisableKeypadMode option. The result is true only when the
        /// connection, or the global option when deferred, is True.
        /// </summary>
        private static bool GetNoApplicationKeys(Business.TerminalConnection terminalConnection)
        {
            DefaultBoolean noApplicationKeys = terminalConnection.DisableKeypadMode;
            switch (noApplicationKeys)
            {
                case DefaultBoolean.Default:
                    switch (OptionManager.Options.Terminal.DisableKeypadMode)
                    {
                        case DefaultBoolean.Default:
                            return false;
                        case DefaultBoolean.True:
                            return true;
                        case DefaultBoolean.False:
                            return false;
                        default:
                            return false;
                    }

                case DefaultBoolean.True:
                    return true;

                case DefaultBoolean.False:
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Local resolves proxy host names locally; NoDnsLookup, ProxyHandleDns and unlisted
        /// values all map to Lazy.
        /// </summary>
        private static ProxyResolveHint GetProxyDns(Business.TerminalConnection terminalConnection)
        {
            switch (terminalConnection.ProxyDnsLookupType)
            {
                case TelnetTerminalDnsLookupType.Local:
                    return ProxyResolveHint.Local;
                case TelnetTerminalDnsLookupType.NoDnsLookup:
                    return ProxyResolveHint.Lazy;
                case TelnetTerminalDnsLookupType.ProxyHandleDns:
                    return ProxyResolveHint.Lazy;
                default:
                    return ProxyResolveHint.Lazy;
            }
        }

        /// <summary>
        /// Default defers to the global option, and a global Default also counts as true, so only
        /// an explicit False turns reset-on-display off.
        /// </summary>
        private static bool GetResetScrollOnDisplay(Business.TerminalConnection terminalConnection)
        {
            DefaultBoolean resetScrollOnDisplay = terminalConnection.ResetScrollOnDisplay;
            if (resetScrollOnDisplay == DefaultBoolean.Default)
            {
                resetScrollOnDisplay = OptionManager.Options.Terminal.ResetScrollOnDisplay;
            }

            switch (resetScrollOnDisplay)
            {
                case DefaultBoolean.True:
                    return true;
                case DefaultBoolean.False:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Only RxvtEmulation enables rxvt Home/End handling; Auto, StandardLinuxXterm and unlisted
        /// values give false.
        /// </summary>
        private static bool GetRXVTHomeEnd(Business.TerminalConnection terminalConnection)
        {
            switch (terminalConnection.HomeEndKeyMode)
            {
                case TerminalHomeEndKeyMode.Auto:
                    return false;
                case TerminalHomeEndKeyMode.StandardLinuxXterm:
                    return false;
                case TerminalHomeEndKeyMode.RxvtEmulation:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads only the global option, and inverts it: the result is true only when
        /// ForceScrollHistory is False, while Default, True and unlisted values give false.
        /// </summary>
        private static bool GetSendScrollWheel()
        {
            switch (OptionManager.Options.Terminal.ForceScrollHistory)
            {
                case DefaultBoolean.Default:
                    return false;
                case DefaultBoolean.True:
                    return false;
                case DefaultBoolean.False:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Null settings or a port of 0 or less give 22.
        /// </summary>
        private static int GetSshTerminalPort(Business.TerminalConnection terminalConnection)
        {
            if (terminalConnection == null)
            {
                return 22;
            }

            if (terminalConnection.HostPort > 0)
            {
                return terminalConnection.HostPort;
            }

            return 22;
        }

        /// <summary>
        /// Null settings or a port of 0 or less give 23.
        /// </summary>
        private static int GetTelnetTerminalPort(Business.TerminalConnection terminalConnection)
        {
            if (terminalConnection == null)
            {
                return 23;
            }

            if (terminalConnection.HostPort > 0)
            {
                return terminalConnection.HostPort;
            }

            return 23;
        }

        /// <summary>
        /// Default and MitMagicCookie1 share the same type string. Any other protocol returns null,
        /// and SetupSshTerminal then leaves X11Authentication unchanged.
        /// </summary>
        private static string GetX11AuthType(X11AuthenticationProtocol x11Protocol)
        {
            switch (x11Protocol)
            {
                case X11AuthenticationProtocol.Default:
                case X11AuthenticationProtocol.MitMagicCookie1:
                    return "MIT-MAGIC-COOKIE-1";
                case X11AuthenticationProtocol.Xdm:
                    return "XDM-AUTHORIZATION-1";
            }

            return null;
        }

        /// <summary>
        /// Expands variables in each forward's source and destination, and lets a port found inside
        /// the host text override the stored port. It then replaces terminalConnection.PortForwards
        /// with only the entries that still have a source and a positive source port.
        /// </summary>
        private static void ResolvePortForwards(Business.TerminalConnection terminalConnection)
        {
            List<Business.PortForward> validPortForwards = new List<Business.PortForward>();
            foreach (Business.PortForward portForward in terminalConnection.PortForwards)
            {
                string source = VariableManager.ExpandVariables(portForward.Source);
                if (string.IsNullOrEmpty(source))
                {
                    // An empty source binds to localhost, so a forward with no source is kept as
                    // long as its port is valid.
                    source = "localhost";
                }

                int sourcePort = portForward.SourcePort;

                // ExtractPort is given -1 as its fallback, and only a positive result replaces the
                // stored port before TrimPort is applied to the host text. Example: if ExtractPort
                // returns 8080 for the source text, 8080 replaces a stored SourcePort of 0.
                int sourceLocalPort = BusinessManager.HelperService.ExtractPort(source, -1);
                source = BusinessManager.HelperService.TrimPort(source);

                if (sourceLocalPort > 0)
                {
                    sourcePort = sourceLocalPort;
                }

                string destination = VariableManager.ExpandVariables(portForward.Destination);
                int destinationPort = portForward.DestinationPort;

                int localPort = BusinessManager.HelperService.ExtractPort(destination, -1);
                destination = BusinessManager.HelperService.TrimPort(destination);

                if (localPort > 0)
                {
                    destinationPort = localPort;
                }

                // Entries whose source is empty after trimming, or whose source port is below 1,
                // are dropped without notice. The destination is not checked, and mode and
                // description are carried over unchanged.
                if (!string.IsNullOrEmpty(source) && sourcePort >= 1)
                {
                    validPortForwards.Add(new Business.PortForward(source, sourcePort, destination,
                        destinationPort, portForward.Mode, portForward.Description));
                }
            }

            terminalConnection.PortForwards = validPortForwards.ToArray();
        }

        /// <summary>
        /// Resolves the gateway user name and password according to the gateway credential source.
        /// The cloned-connection cases set credential fields on a copy marked RDPConfigured, let
        /// CredentialTypeManager.PrepareCredentials fill it, and read HostUserName and HostPassword
        /// back. PasswordList, MyPersonalExplicit, Inherited and unlisted sources return an empty
        /// result, so SetupSshTerminal sets no jump user or password from it.
        /// </summary>
        private static Business.CredentialModeInfo ResolveSSHGatewayCredentials(Business.Connection connection, Business.TerminalConnection terminalConnection)
        {
            Business.CredentialModeInfo credentialModeInfo = new Business.CredentialModeInfo();
            Business.CredentialModeInfo terminalCredentialMode = terminalConnection.GetSSHGatewayCredentialModeInfo();

            switch (terminalCredentialMode.CredentialSource)
            {
                //Manually
                case CredentialSourceMode.Manual:
                    credentialModeInfo.UserName = terminalCredentialMode.UserName;
                    credentialModeInfo.Password = terminalCredentialMode.Password;
                    break;
                // Dynamic Credential (VariableList)
                case CredentialSourceMode.VariableList:
                    // Changes go onto the object returned by Clone rather than onto connection
                    // itself.
                    Business.Connection resolvedConnection = connection.Clone();
                    resolvedConnection.ConnectionType = ConnectionType.RDPConfigured;
                    resolvedConnection.ConnectionSubType = null;
                    resolvedConnection.CredentialDynamicDescription = terminalCredentialMode.CredentialDynamicDescription;
                    resolvedConnection.CredentialDynamicValue = terminalCredentialMode.CredentialDynamicValue;
                    resolvedConnection.CredentialConnectionID = terminalCredentialMode.CredentialConnectionID;
                    resolvedConnection.CredentialConnectionGroup = terminalCredentialMode.CredentialConnectionGroup;

                    CredentialTypeManager.PrepareCredentials(resolvedConnection, terminalCredentialMode.CredentialConnectionID);

                    credentialModeInfo.UserName = resolvedConnection.HostUserName;
                    credentialModeInfo.Password = resolvedConnection.HostPassword;
                    break;

                // My Personal Credential Variables
                case CredentialSourceMode.MyPersonalCredentialVariables:
                    Business.Connection connectionPersonal = connection.Clone();
                    connectionPersonal.ConnectionType = ConnectionType.RDPConfigured;
                    connectionPersonal.ConnectionSubType = null;
                    connectionPersonal.CredentialDynamicDescription = terminalCredentialMode.CredentialDynamicDescription;
                    connectionPersonal.CredentialDynamicValue = terminalCredentialMode.CredentialDynamicValue;
                    // The same fixed identifier is written to CredentialConnectionID and passed to
                    // PrepareCredentials, while the selected credential ID moves to
                    // PersonalConnectionID.
                    connectionPersonal.CredentialConnectionID = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                    connectionPersonal.PersonalConnectionID = terminalCredentialMode.CredentialConnectionID;
                    connectionPersonal.CredentialConnectionGroup = terminalCredentialMode.CredentialConnectionGroup;

                    CredentialTypeManager.PrepareCredentials(connectionPersonal, "245A4245-48E7-4DF5-9C4C-11861D8E1F81");

                    credentialModeInfo.UserName = connectionPersonal.HostUserName;
                    credentialModeInfo.Password = connectionPersonal.HostPassword;
                    break;

                //MyDefaultPersonal
                case CredentialSourceMode.MyPersonalPreferred:
                    // Read directly from the default personal credentials, with no clone.
                    Business.CredentialMyPersonalCredentialResolver myDefaultPersonalCredentialResolver = Managers.TemplateManager.ResolveMyDefaultCredentials();

                    credentialModeInfo.UserName = myDefaultPersonalCredentialResolver.UserName;
                    credentialModeInfo.Password = myDefaultPersonalCredentialResolver.Password;
                    break;

                //PrivateVault
                case CredentialSourceMode.PrivateVault:
                    Business.Connection connectionCredentialPrivateVault = connection.Clone();
                    connectionCredentialPrivateVault.ConnectionType = ConnectionType.RDPConfigured;
                    connectionCredentialPrivateVault.ConnectionSubType = null;
                    connectionCredentialPrivateVault.CredentialPrivateVaultSearchString = terminalCredentialMode.PrivateVaultSearchString;

                    // The private vault search string is both set on the copy and passed to
                    // PrepareCredentials, together with a fixed identifier and the Host
                    // destination.
                    CredentialTypeManager.PrepareCredentials(connectionCredentialPrivateVault, "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC", CredentialRepositoryDestination.Host, terminalCredentialMode.PrivateVaultSearchString);

                    credentialModeInfo.UserName = connectionCredentialPrivateVault.HostUserName;
                    credentialModeInfo.Password = connectionCredentialPrivateVault.HostPassword;
                    break;

                //Password List
                case CredentialSourceMode.PasswordList:
                    break;

                //My Personal
                case CredentialSourceMode.MyPersonalExplicit:
                    break;

                //Inherited
                case CredentialSourceMode.Inherited:
                    break;
            }

            return credentialModeInfo;
        }

        /// <summary>
        /// Rebuilds the SSH tunnels from scratch: existing tunnels are cleared, the forwards are
        /// resolved and filtered, and each one is then added by mode. Modes not listed add no
        /// tunnel.
        /// </summary>
        private static void SetPortforwards(SshTerminal terminal, Business.TerminalConnection terminalConnection)
        {
            terminal.ClearAllTunnels();

            ResolvePortForwards(terminalConnection);

            foreach (Business.PortForward portForward in terminalConnection.PortForwards)
            {
                switch (portForward.Mode)
                {
                    case PortForwardMode.Local:
                        // A port of 0 is replaced with 3390 for the source and 3389 for the
                        // destination, an empty source binds to localhost, and host values are
                        // passed through variable expansion again.
                        terminal.AddForwardTunnel(portForward.SourcePort == 0 ? 3390 : portForward.SourcePort,
                            VariableManager.ExpandVariables(!string.IsNullOrEmpty(portForward.Source) ? portForward.Source : "localhost"),
                            portForward.DestinationPort == 0 ? 3389 : portForward.DestinationPort,
                            VariableManager.ExpandVariables(portForward.Destination));
                        break;

                    case PortForwardMode.Remote:
                        // Remote forwards use the same defaults, and a null destination is passed
                        // as an empty string before expansion.
                        terminal.AddReverseTunnel(portForward.SourcePort == 0 ? 3390 : portForward.SourcePort,
                            VariableManager.ExpandVariables(!string.IsNullOrEmpty(portForward.Source) ? portForward.Source : "localhost"),
                            portForward.DestinationPort == 0 ? 3389 : portForward.DestinationPort,
                            VariableManager.ExpandVariables(portForward.Destination ?? string.Empty));
                        break;

                    case PortForwardMode.Dynamic:
                        // Dynamic forwards take only the bind port and address; destination fields
                        // are ignored.
                        terminal.AddDynamicTunnel(portForward.SourcePort == 0 ? 3390 : portForward.SourcePort,
                            VariableManager.ExpandVariables(!string.IsNullOrEmpty(portForward.Source) ? portForward.Source : "localhost"));
                        break;
                }
            }
        }

        /// <summary>
        /// Applies agent settings and, when the agent is not used, the key data, file or passphrase
        /// for either the main host or the jump host. isJumpHost picks both the source
        /// (ToPrivateKey or ToSSHGatewayPrivateKey) and the target properties. UseAgent and
        /// AgentForwarding are written on every call from the same connection fields.
        /// </summary>
        private static void SetSshTerminalPrivateKey(SshTerminal terminal, Business.TerminalConnection terminalConnection, bool isJumpHost)
        {
            if (terminalConnection == null || terminal == null)
            {
                return;
            }

            terminal.UseAgent = terminalConnection.TryAgent;
            terminal.AgentForwarding = terminalConnection.AllowAgentForwarding;

            // With the agent enabled, no key material is applied, for the jump host as well as the
            // main host.
            if (terminalConnection.TryAgent)
            {
                return;
            }

            DataPrivateKey privateKey = !isJumpHost ? terminalConnection.ToPrivateKey() : terminalConnection.ToSSHGatewayPrivateKey();
            // A missing key or the Inherited type leaves the terminal's key properties untouched.
            if (privateKey == null || privateKey.PrivateKeyType == Business.PrivateKeyType.Inherited)
            {
                return;
            }

            string privateKeyFileName = privateKey.PrivateKeyFileName;

            // Only the DataInMemory and File types set key material, and other types reach the
            // passphrase step with no key set. Empty data or an empty file name is written as
            // null.
            if (privateKey.PrivateKeyType == Business.PrivateKeyType.DataInMemory)
            {
                if (!isJumpHost)
                {
                    terminal.KeyData = !string.IsNullOrEmpty(privateKey.PrivateKeyData) ? privateKey.PrivateKeyData : null;
                } else
                {
                    terminal.JumpKeyData = !string.IsNullOrEmpty(privateKey.PrivateKeyData) ? privateKey.PrivateKeyData : null;
                }
            }

            if (privateKey.PrivateKeyType == Business.PrivateKeyType.File)
            {
                if (!isJumpHost)
                {
                    terminal.KeyFilePath = (!string.IsNullOrEmpty(privateKeyFileName)) ? privateKeyFileName : null;
                } else
                {
                    terminal.JumpKeyFilePath = (!string.IsNullOrEmpty(privateKeyFileName)) ? privateKeyFileName : null;
                }
            }

            // The passphrase is applied whenever it is present, regardless of the key type.
            if (!string.IsNullOrEmpty(privateKey.PrivateKeyPassPhrase))
            {
                if (!isJumpHost)
                {
                    terminal.KeyFilePassword = !string.IsNullOrEmpty(privateKey.PrivateKeyPassPhrase) ? SecretStringUtils.FromString(privateKey.PrivateKeyPassPhrase) : null;
                }
                else
                {
                    terminal.JumpKeyFilePassword = !string.IsNullOrEmpty(privateKey.PrivateKeyPassPhrase) ? SecretStringUtils.FromString(privateKey.PrivateKeyPassPhrase) : null;
                }
            }
        }

        /// <summary>
        /// Each highlighting item's Keyword may hold several keywords on separate lines. Every
        /// non-empty line becomes its own coloring item with the item's colors and flags. Items are
        /// appended to the control's list without clearing it first.
        /// </summary>
        private static void SetSyntaxColoring(VT100Terminal terminalControl)
        {
            foreach (Business.Options.SyntaxHighlightingItem item in OptionManager.Options.Terminal.SyntaxHighlightingItemArray)
            {
                // StringSplitOptions.None keeps empty lines, which the check below skips. Example:
                // "error\r\n\r\nfail" yields items for error and fail only.
                string[] keywordsArray = item.Keyword.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                foreach (string keyword in keywordsArray)
                {
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        SyntaxColoring.Item newItem = new SyntaxColoring.Item(keyword, (int)item.ForegroundColor, (int)item.BackgroundColor,
                            item.IsCompleteWord, item.IsCaseSensitive, item.IsUnderlined, item.IsRegex);
                        terminalControl.SyntaxColoring.Items.Add(newItem);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the default and cursor colors, then fills the 16-entry palette. Indices 0–7 get the
        /// normal ANSI colors and 8–15 their bold counterparts, each in the order black, red,
        /// green, yellow, blue, magenta, cyan, white.
        /// </summary>
        private static void SetTerminalColors(VT100Terminal terminalControl, Business.TerminalColorList colorList)
        {
            terminalControl.DefaultBackground = colorList.ColorDefaultBackground;
            terminalControl.DefaultForeground = colorList.ColorDefaultForeground;
            terminalControl.CursorBackground = colorList.ColorCursorColor;
            terminalControl.CursorForeground = colorList.ColorCursorText;

            terminalControl.TerminalColors[0] = colorList.ColorANSIBlack;
            terminalControl.TerminalColors[1] = colorList.ColorANSIRed;
            terminalControl.TerminalColors[2] = colorList.ColorANSIGreen;
            terminalControl.TerminalColors[3] = colorList.ColorANSIYellow;
            terminalControl.TerminalColors[4] = colorList.ColorANSIBlue;
            terminalControl.TerminalColors[5] = colorList.ColorANSIMagenta;
            terminalControl.TerminalColors[6] = colorList.ColorANSICyan;
            terminalControl.TerminalColors[7] = colorList.ColorANSIWhite;
            terminalControl.TerminalColors[8] = colorList.ColorANSIBlackBold;
            terminalControl.TerminalColors[9] = colorList.ColorANSIRedBold;
            terminalControl.TerminalColors[10] = colorList.ColorANSIGreenBold;
            terminalControl.TerminalColors[11] = colorList.ColorANSIYellowBold;
            terminalControl.TerminalColors[12] = colorList.ColorANSIBlueBold;
            terminalControl.TerminalColors[13] = colorList.ColorANSIMagentaBold;
            terminalControl.TerminalColors[14] = colorList.ColorANSICyanBold;
            terminalControl.TerminalColors[15] = colorList.ColorANSIWhiteBold;
        }

        /// <summary>
        /// Uses the connection's font and size when FontMode is UseConnectionSetting, and otherwise
        /// the global terminal font and height. The height text is then shortened and sent with a
        /// px suffix.
        /// </summary>
        private static void SetTerminalFont(Business.TerminalConnection terminalConnection, VT100Terminal terminalControl)
        {
            string font = terminalConnection.FontMode == TerminalFontMode.UseConnectionSetting ? terminalConnection.Font : OptionManager.Options.Terminal.Font;
            string fontHeightText = terminalConnection.FontMode == TerminalFontMode.UseConnectionSetting ? terminalConnection.FontSize.ToString() : OptionManager.Options.Terminal.FontHeight.ToString();
            // Height text of four characters keeps its first character, and text of five or more
            // keeps its first two. Example: "12" gives "12px", "1200" gives "1px", and "12000"
            // gives "12px".
            if (fontHeightText.Length >= 5)
            {
                fontHeightText = fontHeightText.Substring(0, 2);
            }
            else if (fontHeightText.Length == 4)
            {
                fontHeightText = fontHeightText.Substring(0, 1);
            }

            // Any exception from SetFont is ignored, so a font that cannot be applied does not
            // stop terminal setup.
            try
            {
                terminalControl.SetFont(font, fontHeightText + "px");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies display, keyboard, keep-alive, coloring and font settings to the embedded VT100
        /// control, resolving Auto or Default values through the helper methods. Both
        /// SetupSshTerminal and SetupTelnetTerminal call it last.
        /// </summary>
        private static void SetupTerminalControl(VT100Terminal terminalControl, Business.Connection entry, Business.TerminalConnection terminalConnection)
        {
            if (!string.IsNullOrEmpty(terminalConnection.OverrideTerminalName))
                terminalControl.TerminalType = terminalConnection.OverrideTerminalName;
            terminalControl.CodePage = GetLineCodePage(terminalConnection);
            terminalControl.AutoWrapMode = GetAutoWrapMode(terminalConnection);
            terminalControl.LocalEcho = GetLocalEcho(terminalConnection);
            terminalControl.NoDestructiveBackspace = terminalConnection.ForceNonDestructiveBackspace;
            // The CR and LF implications come from separate settings: ImplicitLFinCR drives
            // CRImpliesLF, and ImplicitCRinLF drives LFImpliesCR.
            terminalControl.CRImpliesLF = terminalConnection.ImplicitLFinCR;
            terminalControl.LFImpliesCR = terminalConnection.ImplicitCRinLF;
            terminalControl.BackscrollMax = terminalConnection.MaxScrollbackLines;
            terminalControl.ApplicationCursorKeys = GetApplicationCursorKeys(terminalConnection);
            terminalControl.NoApplicationKeys = GetNoApplicationKeys(terminalConnection);
            terminalControl.ApplicationKeypad = GetApplicationKeypad(terminalConnection);
            terminalControl.BackspaceIsDelete = GetBackspaceIsDelete(terminalConnection);
            terminalControl.RXVTHomeEnd = GetRXVTHomeEnd(terminalConnection);
            terminalControl.FunctionKeys = GetLinuxFunctionKeys(terminalConnection);

            // The ping interval is set only when keep-alive is managed locally; otherwise the
            // control keeps its own interval, even if TCP keep-alives are enabled.
            if (terminalConnection.LocallyManagedTCPKeepalive)
            {
                terminalControl.PingInterval = terminalConnection.TCPKeepaliveInterval;
            }

            if (!string.IsNullOrEmpty(terminalConnection.PingCharacter))
            {
                // Regex.Unescape turns escape sequences in the stored text, such as \r or \t, into
                // the actual characters.
                terminalControl.PingText = Regex.Unescape(terminalConnection.PingCharacter);
            }

            terminalControl.ResetScrollOnDisplay = GetResetScrollOnDisplay(terminalConnection);
            terminalControl.SendScrollWheel = GetSendScrollWheel();
            terminalControl.PasteDelay = terminalConnection.PasteDelay;

            // Global syntax highlighting is skipped for the SecureCRT and AzureBastion connection
            // types.
            if (entry.ConnectionType != ConnectionType.SecureCRT && entry.ConnectionType != ConnectionType.AzureBastion)
            {
                SetSyntaxColoring(terminalControl);
            }

            SetTerminalFont(terminalConnection, terminalControl);

            // Custom uses the connection's own color list; every other mode uses the global SSH
            // terminal color list, and this applies to Telnet terminals too.
            if (terminalConnection.ColorMode == TerminalColorMode.Custom)
            {
                SetTerminalColors(terminalControl, terminalConnection.GetColorList());
            }
            else
            {
                SetTerminalColors(terminalControl, OptionManager.Options.GetSSHTerminalColorList());
            }
        }

        #endregion Private Methods
    }
}
