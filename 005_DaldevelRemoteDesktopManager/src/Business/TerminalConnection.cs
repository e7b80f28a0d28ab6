using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of terminal entries, kept on the entry.
    /// </summary>
    public class TerminalConnection
    {
        public int AfterConnectMacroDelay { get; set; }

        public bool AfterConnectMacroEnterAfterCommand { get; set; }

        public string[] AfterConnectMacros { get; set; }

        public bool AllowAgentForwarding { get; set; }

        public bool AlwaysAcceptFingerprint { get; set; }

        public bool AlwaysAskForPassword { get; set; }

        public bool CloseOnDisconnect { get; set; }

        public string ColorANSIBlack { get; set; }

        public string ColorANSIBlackBold { get; set; }

        public string ColorANSIBlue { get; set; }

        public string ColorANSIBlueBold { get; set; }

        public string ColorANSICyan { get; set; }

        public string ColorANSICyanBold { get; set; }

        public string ColorANSIGreen { get; set; }

        public string ColorANSIGreenBold { get; set; }

        public string ColorANSIMagenta { get; set; }

        public string ColorANSIMagentaBold { get; set; }

        public string ColorANSIRed { get; set; }

        public string ColorANSIRedBold { get; set; }

        public string ColorANSIWhite { get; set; }

        public string ColorANSIWhiteBold { get; set; }

        public string ColorANSIYellow { get; set; }

        public string ColorANSIYellowBold { get; set; }

        public string ColorCursorColor { get; set; }

        public string ColorCursorText { get; set; }

        public string ColorDefaultBackground { get; set; }

        public string ColorDefaultForeground { get; set; }

        public TerminalColorMode ColorMode { get; set; }

        public string Domain { get; set; }

        public bool EnableLogging { get; set; }

        public bool EnableTCPKeepalives { get; set; }

        public string ExpectedPasswordPrompt { get; set; }

        public string ExpectedUserPrompt { get; set; }

        public string Font { get; set; }

        public TerminalFontMode FontMode { get; set; }

        public int FontSize { get; set; }

        public string Host { get; set; }

        public int HostPort { get; set; }

        public DefaultBoolean InteractiveAuthOnTerminal { get; set; }

        public InternetProtocol InternetProtocol { get; set; }

        public string LinkedProxyID { get; set; }

        public bool LocallyManagedTCPKeepalive { get; set; }

        public TerminalLogMode LogMode { get; set; }

        public TerminalLogOverwriteMode LogOverwriteMode { get; set; }

        public string LogPath { get; set; }

        public int MaxScrollbackLines { get; set; }

        public string OverrideTerminalName { get; set; }

        public string Password { get; set; }

        public PortForward[] PortForwards { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public TelnetTerminalDnsLookupType ProxyDnsLookupType { get; set; }

        public string ProxyExcludedHosts { get; set; }

        public string ProxyHost { get; set; }

        public int ProxyHostPort { get; set; }

        public string ProxyLocalHostConnections { get; set; }

        public ProxyMode ProxyMode { get; set; }

        public string ProxyPassword { get; set; }

        public bool ProxyPromptForPassword { get; set; }

        public string ProxyTelnetCommand { get; set; }

        public TelnetTerminalProxyType ProxyType { get; set; }

        public string ProxyUsername { get; set; }

        public DefaultBoolean ResetScrollOnDisplay { get; set; }

        public string SSHGatewayCredentialConnectionGroup { get; set; }

        public string SSHGatewayCredentialConnectionID { get; set; }

        public string SSHGatewayCredentialDynamicDescription { get; set; }

        public string SSHGatewayCredentialDynamicValue { get; set; }

        public ToolCredentialSource SSHGatewayCredentialSource { get; set; }

        public string SSHGatewayHost { get; set; }

        public string SSHGatewayPassword { get; set; }

        public int SSHGatewayPort { get; set; }

        public string SSHGatewayPrivateKeyConnectionID { get; set; }

        public string SSHGatewayPrivateKeyData { get; set; }

        public string SSHGatewayPrivateKeyFileName { get; set; }

        public string SSHGatewayPrivateKeyPassPhrase { get; set; }

        public bool SSHGatewayPrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType SSHGatewayPrivateKeyType { get; set; }

        public string SSHGatewayUsername { get; set; }

        public string SafePassword { get; set; }

        public string SilentMode { get; set; }

        public int TCPKeepaliveInterval { get; set; }

        public bool TryAgent { get; set; }

        public bool UseSSHGateway { get; set; }

        public bool UseX11Forwarding { get; set; }

        public string Username { get; set; }

        public int VerboseLevel { get; set; }

        public string X11AuthorityFilePath { get; set; }

        public string X11DisplayLocation { get; set; }

        public X11AuthenticationProtocol X11Protocol { get; set; }
    }
}
