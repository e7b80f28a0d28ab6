using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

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

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public PortForward[] PortForwards { get; set; } = new PortForward[0];

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public TelnetTerminalDnsLookupType ProxyDnsLookupType { get; set; }

        public string ProxyExcludedHosts { get; set; }

        public string ProxyHost { get; set; }

        public int ProxyHostPort { get; set; }

        public bool ProxyLocalHostConnections { get; set; }

        public ProxyMode ProxyMode { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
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

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string SSHGatewayPassword { get; set; }

        public int SSHGatewayPort { get; set; }

        public string SSHGatewayPrivateKeyConnectionID { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string SSHGatewayPrivateKeyData { get; set; }

        public string SSHGatewayPrivateKeyFileName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string SSHGatewayPrivateKeyPassPhrase { get; set; }

        public bool SSHGatewayPrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType SSHGatewayPrivateKeyType { get; set; }

        public string SSHGatewayUsername { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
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

        public string[] AfterConnectMacrosMore { get; set; }

        public TerminalAutoWrap AutoWrap { get; set; }

        public TerminalBackspaceKeyMode BackspaceKeyMode { get; set; }

        public TerminalCursorKeyMode CursorKeyMode { get; set; }

        public DefaultBoolean DisableKeypadMode { get; set; }

        public TerminalEncoding Encoding { get; set; }

        public bool ForceNonDestructiveBackspace { get; set; }

        public TerminalFunctionKeysMode FunctionKeysMode { get; set; }

        public bool GssApiAuthentication { get; set; }

        public bool GssApiCredentialDelegation { get; set; }

        public TerminalHomeEndKeyMode HomeEndKeyMode { get; set; }

        public bool ImplicitCRinLF { get; set; }

        public bool ImplicitLFinCR { get; set; }

        public TerminalKeypadMode KeypadMode { get; set; }

        public TerminalLocalEcho LocalEcho { get; set; }

        public TerminalLogPathType LogPathType { get; set; }

        public int PasteDelay { get; set; }

        public string PingCharacter { get; set; }

        public int PrivateKeyPassPhraseDelay { get; set; }

        public string ProxyCredentialConnectionID { get; set; }

        public string RemoteCommand { get; set; }

        public bool ShowLogs { get; set; }

        public DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyData = PrivateKeyData,
                PrivateKeyFileName = PrivateKeyFileName,
                PrivateKeyPassPhrase = PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = PrivateKeyPromptForPassPhrase,
                PrivateKeyType = PrivateKeyType
            };
        }

        public void SetPrivateKey(DataPrivateKey dataPrivateKey)
        {
            if (dataPrivateKey == null)
            {
                return;
            }

            PrivateKeyData = dataPrivateKey.PrivateKeyData;
            PrivateKeyFileName = dataPrivateKey.PrivateKeyFileName;
            PrivateKeyPassPhrase = dataPrivateKey.PrivateKeyPassPhrase;
            PrivateKeyPromptForPassPhrase = dataPrivateKey.PrivateKeyPromptForPassPhrase;
            PrivateKeyType = dataPrivateKey.PrivateKeyType;
        }

        public DataPrivateKey ToSSHGatewayPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyConnectionID = SSHGatewayPrivateKeyConnectionID,
                PrivateKeyData = SSHGatewayPrivateKeyData,
                PrivateKeyFileName = SSHGatewayPrivateKeyFileName,
                PrivateKeyPassPhrase = SSHGatewayPrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = SSHGatewayPrivateKeyPromptForPassPhrase,
                PrivateKeyType = SSHGatewayPrivateKeyType
            };
        }

        public void SetSSHGatewayPrivateKey(DataPrivateKey dataPrivateKey)
        {
            if (dataPrivateKey == null)
            {
                return;
            }

            SSHGatewayPrivateKeyConnectionID = dataPrivateKey.PrivateKeyConnectionID;
            SSHGatewayPrivateKeyData = dataPrivateKey.PrivateKeyData;
            SSHGatewayPrivateKeyFileName = dataPrivateKey.PrivateKeyFileName;
            SSHGatewayPrivateKeyPassPhrase = dataPrivateKey.PrivateKeyPassPhrase;
            SSHGatewayPrivateKeyPromptForPassPhrase = dataPrivateKey.PrivateKeyPromptForPassPhrase;
            SSHGatewayPrivateKeyType = dataPrivateKey.PrivateKeyType;
        }

        public TerminalConnection Clone()
        {
            return (TerminalConnection)MemberwiseClone();
        }

        /// <summary>
        /// The entry's own colours, for the custom colour mode.
        /// </summary>
        public TerminalColorList GetColorList()
        {
            return new TerminalColorList
            {
                ColorDefaultForeground = ColorDefaultForeground,
                ColorDefaultBackground = ColorDefaultBackground,
                ColorCursorText = ColorCursorText,
                ColorCursorColor = ColorCursorColor,
                ColorANSIBlack = ColorANSIBlack,
                ColorANSIBlackBold = ColorANSIBlackBold,
                ColorANSIRed = ColorANSIRed,
                ColorANSIRedBold = ColorANSIRedBold,
                ColorANSIGreen = ColorANSIGreen,
                ColorANSIGreenBold = ColorANSIGreenBold,
                ColorANSIYellow = ColorANSIYellow,
                ColorANSIYellowBold = ColorANSIYellowBold,
                ColorANSIBlue = ColorANSIBlue,
                ColorANSIBlueBold = ColorANSIBlueBold,
                ColorANSIMagenta = ColorANSIMagenta,
                ColorANSIMagentaBold = ColorANSIMagentaBold,
                ColorANSICyan = ColorANSICyan,
                ColorANSICyanBold = ColorANSICyanBold,
                ColorANSIWhite = ColorANSIWhite,
                ColorANSIWhiteBold = ColorANSIWhiteBold
            };
        }

        /// <summary>
        /// Where the SSH gateway takes its credentials from, with what that source needs.
        /// </summary>
        public CredentialModeInfo GetSSHGatewayCredentialModeInfo()
        {
            return new CredentialModeInfo
            {
                CredentialConnectionGroup = SSHGatewayCredentialConnectionGroup,
                CredentialConnectionID = SSHGatewayCredentialConnectionID,
                CredentialDynamicDescription = SSHGatewayCredentialDynamicDescription,
                CredentialDynamicValue = SSHGatewayCredentialDynamicValue,
                CredentialSource = SSHGatewayCredentialSource.ToCredentialSource(),
                Password = SSHGatewayPassword,
                UserName = SSHGatewayUsername
            };
        }
    }
}
