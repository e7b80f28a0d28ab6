/*
 * Translates connection settings between the PuTTY-style model, the iTerm model and the embedded
 * terminal's TerminalConnection, and plays scripted input into an already open embedded terminal.
 * The two PuTTY conversions mirror each other: the proxy port and verbose mappings invert one
 * another, and Default values on the terminal side are folded into concrete PuTTY settings.
 * ResolvePortForwards rewrites a connection's forwarding list with variables expanded, and
 * SetSyntaxColoring loads the global highlighting rules into a terminal control. The class holds
 * no state beyond one constant; everything comes from its arguments, the global options and the
 * services it calls.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace  Daldevel.RemoteDesktopManager.Managers
{
    public static class NativeSshManager
    {
        /// <summary>
        /// Registry key under which PuTTY keeps its saved sessions.
        /// </summary>
        public const string REGISTRY_TERMINAL_SESSIONS_PATH = "Software\\SimonTatham\\PuTTY\\Sessions";

        /// <summary>
        /// Sends commands to the embedded terminal already open for the connection, on a background
        /// worker so the caller is not blocked. Returns false when no open terminal is found or
        /// setup throws. Returns true as soon as the worker starts, before any command has been
        /// sent; send failures after that point are only logged.
        /// </summary>
        public static bool ExecuteTerminalScript(Connection connection, string[] commands, int delay)
        {
            try
            {
                SshTerminal terminalControl = Services.ServicesManager.TerminalScriptService.GetOpenedEmbeddedTerminal(connection);

                // Scripts are only played into an existing session; nothing is opened here.
                if (terminalControl == null) { return false; }

                var delayedCommands = new System.Collections.Generic.List<string>();

                // Each command is cut at every {Delay} marker, ignoring case, into separate
                // pieces. Example: "ls{Delay}pwd{Enter}" becomes "ls" and "pwd{Enter}".
                // "a{Delay}{Delay}b" becomes "a", "" and "b", where the empty piece sends nothing
                // but still costs one delay.
                commands.ForEach(c => Regex.Split(c, "{Delay}", RegexOptions.IgnoreCase).ForEach(s => delayedCommands.Add(s)));

                commands = delayedCommands.ToArray();

                BackgroundWorker backgroundWorker = new BackgroundWorker();
                // The lambda captures commands after it has been replaced with the split list, so
                // the worker iterates over pieces, not the original commands.
                backgroundWorker.DoWork += (sender, e) =>
                {
                    foreach (string command in commands)
                    {
                        // Variables are expanded per piece when the worker reaches it, not when
                        // the script is queued.
                        string cmd = VariableManager.ExpandVariables(command);
                        // {Enter} becomes a carriage return, and no other line ending is added, so
                        // a piece like "ls" alone is typed but not submitted.
                        cmd = Regex.Replace(cmd, "{Enter}", "\r", RegexOptions.IgnoreCase);
                        // Whitespace-only pieces are not sent, but the delay below still runs for
                        // them.
                        if (!string.IsNullOrWhiteSpace(cmd))
                        {
                            try
                            {
                                terminalControl.Send(cmd);
                            }
                            catch (Exception ex)
                            {
                                // A failed send is logged, and the loop goes on with the next
                                // piece.
                                LogManager.LogSilentError(ex);
                            }
                        }
                        // The pause follows every piece, including the last, so n pieces take
                        // about n times delay milliseconds.
                        UIService.Sleep(delay);
                    }
                };

                backgroundWorker.RunWorkerAsync();
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds a TerminalConnection from PuTTY settings. For host, password and login name, the
        /// explicit value wins; the saved-session value is the fallback when the explicit one is
        /// null or empty.
        /// </summary>
        public static TerminalConnection FromPuttyConnection(PuttyConnection puttyConnection)
        {
            TerminalConnection terminalConnection = new TerminalConnection();
            terminalConnection.Host = !string.IsNullOrEmpty(puttyConnection.Host) ? puttyConnection.Host : puttyConnection.SessionHost;
            terminalConnection.HostPort = puttyConnection.Port;
            terminalConnection.InternetProtocol = puttyConnection.InternetProtocol;
            terminalConnection.Password = !string.IsNullOrEmpty(puttyConnection.Password)
                ? puttyConnection.Password
                : puttyConnection.SessionPassword;
            terminalConnection.AlwaysAskForPassword = puttyConnection.AlwaysAskForPassword;

            // Each forwarding string is split on ':', and entries with fewer than two parts are
            // dropped. Example: "8080:db:5432" gives source port 8080, destination db and
            // destination port 5432. A non-numeric port makes Convert.ToInt32 throw out of the
            // method.
            if(!puttyConnection.PortFowardingArray.IsNullOrEmpty())
            {
                var ports = new System.Collections.Generic.List<PortForward>();

                foreach(string PortForwardString in puttyConnection.PortFowardingArray)
                {
                    PortForward port = new PortForward();
                    string[] splittedArray = PortForwardString.Split(':');
                    if (splittedArray.Count() >= 2) //if lower, invalid format
                    {
                        if(splittedArray.Count() == 2) //destination:destinationport
                        {
                            port.Destination = splittedArray[0];
                            port.DestinationPort = Convert.ToInt32(splittedArray[1]);
                        }

                        if(splittedArray.Count() == 3) //sourceport:destination:destinationport
                        {
                            port.SourcePort = Convert.ToInt32(splittedArray[0]);
                            port.Destination = splittedArray[1];
                            port.DestinationPort = Convert.ToInt32(splittedArray[2]);
                        }

                        if(splittedArray.Count() == 4) //source:sourceport:destination:destinationport
                        {
                            port.Source = splittedArray[0];
                            port.SourcePort = Convert.ToInt32(splittedArray[1]);
                            port.Destination = splittedArray[2];
                            port.DestinationPort = Convert.ToInt32(splittedArray[3]);
                        }
                        ports.Add(port);
                    }
                }
                // PortForwards is only assigned when the PuTTY list has entries; otherwise the new
                // object's default is kept.
                terminalConnection.PortForwards = ports.ToArray();
            }

            terminalConnection.SetPrivateKey(puttyConnection.ToPrivateKey());

            // The prompt flag carries over only when no passphrase is stored, so a saved
            // passphrase suppresses the prompt.
            terminalConnection.PrivateKeyPromptForPassPhrase =
                puttyConnection.PrivateKeyPromptForPassPhrase && string.IsNullOrEmpty(puttyConnection.PrivateKeyPassPhrase);

            terminalConnection.ProxyHost = puttyConnection.ProxyUrl;
            // A PuTTY port of 3128 is stored as 0, and ToPuttyConnection turns 0 back into 3128,
            // so the pair round-trips.
            terminalConnection.ProxyHostPort =
                puttyConnection.ProxyPort != 3128 ? puttyConnection.ProxyPort : 0;
            terminalConnection.ProxyPassword = puttyConnection.ProxyPassword;


            // The proxy type is copied only when the proxy is enabled; otherwise ProxyType keeps a
            // new TerminalConnection's default. Host, port, user name and password are still
            // copied either way.
            if (puttyConnection.UseProxy)
            {
                switch (puttyConnection.ProxyType)
                {
                    case TelnetProxyType.Http:
                        terminalConnection.ProxyType = TelnetTerminalProxyType.Http;
                        break;
                    case TelnetProxyType.Socks4:
                        terminalConnection.ProxyType = TelnetTerminalProxyType.Socks4;
                        break;
                    case TelnetProxyType.Socks5:
                        terminalConnection.ProxyType = TelnetTerminalProxyType.Socks5;
                        break;
                    case TelnetProxyType.SshPortForwardingProxy:
                        terminalConnection.ProxyType = TelnetTerminalProxyType.SshPortForwardingProxy;
                        break;
                }
            }
            terminalConnection.ProxyUsername = puttyConnection.ProxyUserName;
            terminalConnection.Username = !string.IsNullOrEmpty(puttyConnection.LoginName)
                ? puttyConnection.LoginName
                : puttyConnection.SessionLoginName;

            // Verbose maps to level 2 and off maps to 0; the reverse conversion treats any level
            // above 0 as verbose.
            terminalConnection.VerboseLevel = puttyConnection.Verbose ? 2 : 0;

            // Appearance
            terminalConnection.Font = puttyConnection.FontName;
            terminalConnection.FontSize = Convert.ToInt32(puttyConnection.FontSize);

            // Macros
            terminalConnection.AfterConnectMacros = puttyConnection.Scripting;
            terminalConnection.AfterConnectMacroDelay = puttyConnection.ScriptingDelay;

            terminalConnection.AfterConnectMacroEnterAfterCommand = puttyConnection.ScriptingEnterAfterCommand;

            terminalConnection.OverrideTerminalName = puttyConnection.TerminalName;

            // Only an encoding name containing "utf-8", in any case, switches to Utf8; any other
            // name leaves the default encoding untouched.
            if (puttyConnection.TelnetEncoding.ToLowerInvariant().Contains("utf-8"))
            {
                terminalConnection.Encoding = TerminalEncoding.Utf8;
            }
    
            // Connection
            terminalConnection.AutoWrap = puttyConnection.AutoWrap == TelnetAutoWrapMode.On ? TerminalAutoWrap.On : TerminalAutoWrap.Off;
            terminalConnection.LocalEcho = puttyConnection.LocalEcho ? TerminalLocalEcho.On : TerminalLocalEcho.Off;
            terminalConnection.ForceNonDestructiveBackspace = puttyConnection.ForceNonDestructiveBackspace;
            terminalConnection.ImplicitCRinLF = puttyConnection.ImplicitCarriageReturnInLineFeed;
            terminalConnection.MaxScrollbackLines = puttyConnection.HistoryMaxLength;
            terminalConnection.CursorKeyMode = puttyConnection.CursorKeyMode == TelnetCursorKeyMode.Applications ? TerminalCursorKeyMode.CursorKeyMode : TerminalCursorKeyMode.NormalMode;
            terminalConnection.BackspaceKeyMode = puttyConnection.BackspaceSequence == TelnetBackspaceSequence.Control 
                ? TerminalBackspaceKeyMode.Control 
                : TerminalBackspaceKeyMode.Delete;
            // Only VTXXX maps to Standard; every other Home/End setting becomes XTerm.
            terminalConnection.HomeEndKeyMode = puttyConnection.HomeEndKeysMode == TelnetHomeEndKeysMode.VTXXX
                ? TerminalHomeEndKeyMode.Standard
                : TerminalHomeEndKeyMode.XTerm;
            // Function key modes not listed here keep the new object's default.
            switch (puttyConnection.FunctionKeysMode)
            {
                case TelnetFunctionKeysMode.LinuxConsole:
                    terminalConnection.FunctionKeysMode = TerminalFunctionKeysMode.Linux;
                    break;
                case TelnetFunctionKeysMode.SCO:
                    terminalConnection.FunctionKeysMode = TerminalFunctionKeysMode.SCO;
                    break;
                case TelnetFunctionKeysMode.Xterm:
                    terminalConnection.FunctionKeysMode = TerminalFunctionKeysMode.Xterm;
                    break;
                case TelnetFunctionKeysMode.Xenix:
                    terminalConnection.FunctionKeysMode = TerminalFunctionKeysMode.Xenix;
                    break;
                case TelnetFunctionKeysMode.VT400:
                    terminalConnection.FunctionKeysMode = TerminalFunctionKeysMode.VT400;
                    break;                                    
            }

            if (puttyConnection.FontName != "Courier New") // Use putty console font name only if it is not the default font
            {
                terminalConnection.FontMode = TerminalFontMode.Custom;
                terminalConnection.Font = puttyConnection.FontName;
                terminalConnection.FontSize = Convert.ToInt32(puttyConnection.FontSize);
            }

            return terminalConnection;
        }

        /// <summary>
        /// Builds a TerminalConnection from an iTerm connection. Credentials, logging, font and
        /// private key come from the ITerm settings, while host and port come from the connection
        /// itself.
        /// </summary>
        public static TerminalConnection FromITermConnection(Connection iTermConnection)
        {
            TerminalConnection terminalConnection = new TerminalConnection();
            terminalConnection.SafePassword = iTermConnection.ITerm.SafePassword;
            terminalConnection.Password = iTermConnection.ITerm.Password;
            terminalConnection.Username = iTermConnection.ITerm.UserName;
            terminalConnection.Host = iTermConnection.Host;
            terminalConnection.HostPort = iTermConnection.HostPort;
            terminalConnection.ShowLogs = iTermConnection.ITerm.LogSessions;
            terminalConnection.CloseOnDisconnect = iTermConnection.ITerm.CloseWindowOnDisconnect;
            terminalConnection.LogPath = iTermConnection.ITerm.LogDirectory;
            terminalConnection.OverrideTerminalName = iTermConnection.ITerm.TerminalName;
            terminalConnection.Font = iTermConnection.ITerm.FontName;
            terminalConnection.FontSize = iTermConnection.ITerm.FontSize;

            terminalConnection.PrivateKeyType = iTermConnection.ITerm.PrivateKeyType;
            terminalConnection.PrivateKeyFileName = iTermConnection.ITerm.PrivateKeyFileName;
            terminalConnection.PrivateKeyPassPhrase = iTermConnection.ITerm.PrivateKeyPassPhrase;

            terminalConnection.PrivateKeyPassPhraseDelay = 1000;

            System.Collections.Generic.List<PortForward> portForwardings = new System.Collections.Generic.List<PortForward>();
            InternetProtocol protocol = InternetProtocol.Default;
            // Each forwarding entry is read by position. The first character picks IPv4 ('4') or
            // IPv6 (any other character), the second picks the mode, the text from the third
            // character on is the source, and the part after '=' is the destination.
            foreach (string strPortForwarding in iTermConnection.ITerm.PortForwardings)
            {
                PortForward portForward = new PortForward();

                string[] args = strPortForwarding.Split('=');
                // protocol is overwritten for each entry, so the last entry decides the
                // connection's InternetProtocol; with no entries it stays Default.
                protocol = args[0][0] == '4' ? InternetProtocol.IPv4 : InternetProtocol.IPv6;

                portForward.Source = args[0].Substring(2);
                // A source that is not a plain integer yields source port 0.
                portForward.SourcePort = int.TryParse(args[0].Substring(2), out int sourcePort) ? sourcePort : 0;
                if (args.Length > 1)
                {
                    // 'L' is outgoing, 'R' is incoming, and any other character is dynamic.
                    char modeChar = args[0][1];
                    if (modeChar == 'L')
                    {
                        portForward.Mode = PortForwardMode.Outgoing;
                    }
                    else if (modeChar == 'R')
                    {
                        portForward.Mode = PortForwardMode.Incoming;
                    }
                    else
                    {
                        portForward.Mode = PortForwardMode.Dynamic;
                    }

                    portForward.Destination = args[1];
                    portForward.DestinationPort = int.TryParse(args[1], out int destPort) ? destPort : 0;
                }
                else
                {
                    // Without an '=' part there is no destination, and the forward is dynamic.
                    portForward.Mode = PortForwardMode.Dynamic;
                }

                portForwardings.Add(portForward);
            }

            terminalConnection.InternetProtocol = protocol;
            terminalConnection.PortForwards = portForwardings.ToArray();

            return terminalConnection;
        }

        /// <summary>
        /// Resolves a three-state setting. The connection's value wins unless it is Default; then
        /// the global terminal option is used, and if that is also Default the result is true.
        /// </summary>
        public static bool GetResetScrollOnDisplay(Connection connection)
        {
            DefaultBoolean resetScrollOnDisplay = connection.Terminal.ResetScrollOnDisplay;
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
        /// Prefixes the Guid's default string form with "RDM_", giving one fixed name per
        /// connection id.
        /// </summary>
        public static string GetSessionName(Guid id) { return "RDM_" + id; }

        /// <summary>
        /// Picks a localized message for the event code, with a generic message for unlisted codes.
        /// It then appends a blank line and the last log message, so the user also sees the
        /// terminal's own output.
        /// </summary>
        public static string GetTerminalErrorMessage(SshTerminalConnectionEventCode e, string lastLogMessage)
        {
            string msgToDisplay;

            switch (e)
            {
                case SshTerminalConnectionEventCode.FatalError:
                    msgToDisplay = MsgResources.FatalErrorPleaseMakeSureYourConnectionSettingsAreValid;
                    break;
                case SshTerminalConnectionEventCode.TunnelError:
                    msgToDisplay = MsgResources.ErrorUnableToEstablishTheTunnelConnectionPleaseMakeSureYourConnectionSettingsAreValid;
                    break;
                case SshTerminalConnectionEventCode.ConnectionError:
                    msgToDisplay = MsgResources.ErrorUnableToEstablishTheConnectionPleaseMakeSureYourConnectionSettingsAreValid;
                    break;
                case SshTerminalConnectionEventCode.PasswordAuthenticationDenied:
                    msgToDisplay = MsgResources.ErrorPasswordAuthenticationDenied;
                    break;
                case SshTerminalConnectionEventCode.KeyFileNotFoundOrDenied:
                    msgToDisplay = MsgResources.ErrorKeyFileNotFoundOrDenied;
                    break;
                default:
                    msgToDisplay = MsgResources.ErrorAnUnknownErrorHasOccuredWithTheDaldevelTerminal;
                    break;
            }

            // A null lastLogMessage concatenates as empty, leaving the message with two trailing
            // line breaks.
            msgToDisplay += "\r\n\r\n" + lastLogMessage;
            return msgToDisplay;
        }

        /// <summary>
        /// True for native terminal and Telnet connections and for PuTTY connections in sub mode 0;
        /// false for a null connection.
        /// </summary>
        public static bool IsTerminalScriptSupported(Connection connection)
        {
            return connection != null && (
                (connection.ConnectionType == ConnectionType.Terminal) ||
                (connection.ConnectionType == ConnectionType.Telnet) ||
                (connection.ConnectionType == ConnectionType.Putty && connection.SubMode == 0)); // 0 -> ssh
        }

        /// <summary>
        /// Builds PuTTY settings from a TerminalConnection. UseSession is off, so the explicit
        /// host, port and credentials are used instead of a saved session. Wherever the terminal
        /// side says Default, the PuTTY side gets a concrete value: auto wrap on, local echo on,
        /// application cursor keys, Control backspace and VTXXX Home/End.
        /// </summary>
        public static PuttyConnection ToPuttyConnection(TerminalConnection terminalConnection)
        {
            PuttyConnection puttyConnection = new PuttyConnection();
            puttyConnection.UseSession = false;
            puttyConnection.Host = terminalConnection.Host;
            puttyConnection.Port = terminalConnection.HostPort;
            puttyConnection.InternetProtocol = terminalConnection.InternetProtocol;
            puttyConnection.Password = terminalConnection.Password;
            puttyConnection.AlwaysAskForPassword = terminalConnection.AlwaysAskForPassword;

            // Each forward is written with PortForward.ToString; a null or empty list leaves the
            // PuTTY array as created.
            if(!terminalConnection.PortForwards.IsNullOrEmpty())
            {
                var ports = new System.Collections.Generic.List<string>();
                foreach(var portForward in terminalConnection.PortForwards)
                {
                    ports.Add(portForward.ToString());
                }
                puttyConnection.PortFowardingArray = ports.ToArray();
            }

            puttyConnection.SetPrivateKey(terminalConnection.ToPrivateKey());

            puttyConnection.PrivateKeyPromptForPassPhrase =
                terminalConnection.PrivateKeyPromptForPassPhrase && string.IsNullOrEmpty(terminalConnection.PrivateKeyPassPhrase);

            puttyConnection.ProxyUrl = terminalConnection.ProxyHost;
            // 0 means no port and becomes 3128, the inverse of the FromPuttyConnection mapping.
            puttyConnection.ProxyPort = terminalConnection.ProxyHostPort == 0
                ? 3128
                : terminalConnection.ProxyHostPort;

            puttyConnection.ProxyPassword = terminalConnection.ProxyPassword;

            // Default and None leave ProxyType untouched here; the block below sets it for them.
            switch (terminalConnection.ProxyType)
            {
                case TelnetTerminalProxyType.Http:
                    puttyConnection.ProxyType = TelnetProxyType.Http;
                    break;
                case TelnetTerminalProxyType.Socks4:
                    puttyConnection.ProxyType = TelnetProxyType.Socks4;
                    break;
                case TelnetTerminalProxyType.Socks5:
                    puttyConnection.ProxyType = TelnetProxyType.Socks5;
                    break;
                case TelnetTerminalProxyType.SshPortForwardingProxy:
                    puttyConnection.ProxyType = TelnetProxyType.SshPortForwardingProxy;
                    break;
                case TelnetTerminalProxyType.Default:
                    // ReSharper disable once RedundantCaseLabel
                    break;
                case TelnetTerminalProxyType.None:
                    break;
            }

            // Default and None disable the proxy, and Socks4 is written only so the type field holds a
            // value. Every other type enables the proxy.
            if (terminalConnection.ProxyType == TelnetTerminalProxyType.Default || terminalConnection.ProxyType == TelnetTerminalProxyType.None)
            {
                // disable usage of proxies and set a default type
                puttyConnection.UseProxy = false;
                puttyConnection.ProxyType = TelnetProxyType.Socks4;
            }
            else
            {
                puttyConnection.UseProxy = true;
            }

            puttyConnection.ProxyUserName = terminalConnection.ProxyUsername;
            puttyConnection.LoginName = terminalConnection.Username;

            // Any positive verbose level becomes true; FromPuttyConnection maps true back to 2, so
            // level 1 returns as 2.
            puttyConnection.Verbose = terminalConnection.VerboseLevel > 0;

            // Appearance
            puttyConnection.FontName = terminalConnection.Font;
            puttyConnection.FontSize = terminalConnection.FontSize;

            // Macros
            puttyConnection.Scripting = terminalConnection.AfterConnectMacros;
            puttyConnection.ScriptingDelay = terminalConnection.AfterConnectMacroDelay;
            puttyConnection.ScriptingEnterAfterCommand = terminalConnection.AfterConnectMacroEnterAfterCommand;

            puttyConnection.TerminalName = terminalConnection.OverrideTerminalName;

            // Only Utf8 is written; other encodings leave TelnetEncoding at the new object's
            // value.
            if (terminalConnection.Encoding == TerminalEncoding.Utf8)
            {
                puttyConnection.TelnetEncoding = "UTF-8";
            }

            puttyConnection.AutoWrap =
                terminalConnection.AutoWrap == TerminalAutoWrap.Default || terminalConnection.AutoWrap == TerminalAutoWrap.On
                    ? TelnetAutoWrapMode.On
                    : TelnetAutoWrapMode.Off;
            puttyConnection.LocalEcho = terminalConnection.LocalEcho == TerminalLocalEcho.Default || terminalConnection.LocalEcho == TerminalLocalEcho.On;
            puttyConnection.ForceNonDestructiveBackspace = terminalConnection.ForceNonDestructiveBackspace;
            puttyConnection.ImplicitCarriageReturnInLineFeed = terminalConnection.ImplicitCRinLF;
            puttyConnection.HistoryMaxLength = terminalConnection.MaxScrollbackLines;

            puttyConnection.CursorKeyMode =
                terminalConnection.CursorKeyMode == TerminalCursorKeyMode.Default || terminalConnection.CursorKeyMode == TerminalCursorKeyMode.CursorKeyMode
                    ? TelnetCursorKeyMode.Applications
                    : TelnetCursorKeyMode.Normal;
            puttyConnection.BackspaceSequence =terminalConnection.BackspaceKeyMode == TerminalBackspaceKeyMode.Default ||terminalConnection.BackspaceKeyMode == TerminalBackspaceKeyMode.Control 
                    ? TelnetBackspaceSequence.Control 
                    : TelnetBackspaceSequence.Delete;
            puttyConnection.HomeEndKeysMode =
                terminalConnection.HomeEndKeyMode == TerminalHomeEndKeyMode.Default || terminalConnection.HomeEndKeyMode == TerminalHomeEndKeyMode.Standard
                    ? TelnetHomeEndKeysMode.VTXXX
                    : TelnetHomeEndKeysMode.XTerm;

            // Function key modes not listed here leave the PuTTY default in place.
            switch (terminalConnection.FunctionKeysMode)
            {
                case TerminalFunctionKeysMode.Linux:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.LinuxConsole;
                    break;
                case TerminalFunctionKeysMode.SCO:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.SCO;
                    break;
                case TerminalFunctionKeysMode.Xterm:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.Xterm;
                    break;
                case TerminalFunctionKeysMode.Xenix:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.Xenix;
                    break;
                case TerminalFunctionKeysMode.VT400:
                    puttyConnection.FunctionKeysMode = TelnetFunctionKeysMode.VT400;
                    break;          
            }

            if (terminalConnection.FontMode == TerminalFontMode.Custom)
            {
                puttyConnection.FontName = terminalConnection.Font;
                puttyConnection.FontSize = terminalConnection.FontSize;
            }

            return puttyConnection;
        }

        /// <summary>
        /// Replaces the connection's forwards with resolved copies. Variables are expanded in both
        /// addresses, an empty source becomes localhost, and a port written into an address
        /// overrides the separate port field. Entries whose source ends up empty or whose source
        /// port is below 1 are dropped; the destination is not checked.
        /// </summary>
        public static void ResolvePortForwards(TerminalConnection terminalConnection)
        {
            var portForwards = new System.Collections.Generic.List<PortForward>();
            foreach (PortForward portForward in terminalConnection.PortForwards)
            {
                string portForwardSourceAddress = VariableManager.ExpandVariables(portForward.Source); // if empty, set to localhost
                if (String.IsNullOrEmpty(portForwardSourceAddress))
                {
                    portForwardSourceAddress = "localhost";
                }

                int portForwardSourcePort = portForward.SourcePort;
                // A port greater than 0 found in the address wins over SourcePort, and TrimPort
                // leaves the bare address for the new entry.
                int portForwardSourceAddressPortOverride = BusinessManager.HelperService.ExtractPort(portForwardSourceAddress);
                portForwardSourceAddress = BusinessManager.HelperService.TrimPort(portForwardSourceAddress);
                if (portForwardSourceAddressPortOverride > 0) { portForwardSourcePort = portForwardSourceAddressPortOverride; }

                string portForwardDestinationAddress = VariableManager.ExpandVariables(portForward.Destination);
                int portForwardDestinationPort = portForward.DestinationPort;
                // The destination follows the same rule: a port found in the address replaces
                // DestinationPort, and the address is trimmed.
                int portForwardDestinationAddressPortOverride = BusinessManager.HelperService.ExtractPort(portForwardDestinationAddress);
                portForwardDestinationAddress = BusinessManager.HelperService.TrimPort(portForwardDestinationAddress);
                if (portForwardDestinationAddressPortOverride > 0)
                {
                    portForwardDestinationPort = portForwardDestinationAddressPortOverride;
                }

                // Example: a source port of 0 with no port in the address drops the entry.
                if (!string.IsNullOrEmpty(portForwardSourceAddress) && portForwardSourcePort >= 1)
                {
                    // New PortForward objects are built, so this method leaves the entries of the
                    // input array unchanged and only swaps the array.
                    portForwards.Add(new PortForward(portForwardSourceAddress,
                        portForwardSourcePort,
                        portForwardDestinationAddress,
                        portForwardDestinationPort,
                        portForward.Mode,
                        portForward.Description));
                }
            }

            terminalConnection.PortForwards = portForwards.ToArray();
        }

        /// <summary>
        /// Adds one coloring rule per non-empty line of each global highlighting item's Keyword,
        /// and all lines share the item's colors and matching flags. Rules are appended to the
        /// control's list, so calling this twice on one control adds them twice.
        /// </summary>
        public static void SetSyntaxColoring(VT100Terminal terminalControl)
        {
            foreach (SyntaxHighlightingItem item in OptionManager.Options.Terminal.SyntaxHighlightingItemArray)
            {
                // Splitting on CRLF, CR and LF lets one multi-line keyword field hold several
                // keywords; blank lines are skipped below.
                foreach (var keyword in item.Keyword.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                {
	                if (string.IsNullOrEmpty(keyword)) continue;

	                // Colors are passed as their integer enum values.
	                SyntaxColoring.Item newItem = new SyntaxColoring.Item(keyword,
		                (int) item.ForegroundColor, (int) item.BackgroundColor,
		                item.IsCompleteWord, item.IsCaseSensitive, item.IsUnderlined, item.IsRegex);
	                terminalControl.SyntaxColoring.Items.Add(newItem);
                }
            }
        }

        private static string GetTerminalColorValue(string hexColor)
        {
            if (string.IsNullOrEmpty(hexColor) || !hexColor.StartsWith("#"))
            {
                return "0,0,0";
            }
            hexColor = hexColor.TrimStart('#');
            var rgbItems = new System.Collections.Generic.List<string>();
            int count = 0;
            string currentItem = string.Empty;
            for (int i = 0; i <= hexColor.Length; i++)
            {
                if (count >= 2)
                {
                    count = 0;
                    rgbItems.Add(currentItem);
                    currentItem = string.Empty;
                    if (i >= hexColor.Length)
                    {
                        continue;
                    }
                }
                char character = hexColor[i];
                currentItem += character.ToString();
                count++;
            }
            string rgb = string.Empty;
            foreach (string value in rgbItems)
            {
                rgb += int.Parse(value, System.Globalization.NumberStyles.HexNumber) + ",";
            }
            return rgb.TrimEnd(',');
        }

    }
}
