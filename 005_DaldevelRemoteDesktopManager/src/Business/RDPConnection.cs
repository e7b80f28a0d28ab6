using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of rdp entries, kept on the entry.
    /// </summary>
    public class RDPConnection
    {
        /// <summary>
        /// Milliseconds between the login and the after-login program; a session's timer takes no 0.
        /// </summary>
        public int AfterLoginDelay { get; set; } = 1000;

        public string AfterLoginProgram { get; set; }

        public bool AllowBackgroundInput { get; set; }

        public string AlternateFullAddress { get; set; }

        public bool AudioCaptureRedirectionMode { get; set; }

        public RDPAudioQualityMode AudioQualityMode { get; set; }

        public int AutoReconnectionAttempts { get; set; }

        public int AzureInstanceID { get; set; }

        public string AzureRoleName { get; set; }

        public bool BandWidthAutoDetect { get; set; }

        public bool BarPinned { get; set; }

        public bool Centered { get; set; }

        public bool Compression { get; set; }

        public CompressionLevel CompressionLevel { get; set; }

        public RDPNetworkConnectionType ConnectionType { get; set; }

        public int CustomHeight { get; set; }

        public int CustomWidth { get; set; }

        public string Domain { get; set; }

        public bool EnableSuperPan { get; set; }

        public FreeRDPCodecLevel FreeRDPCodecLevel { get; set; }

        public FreeRDPGatewayTransport FreeRDPGatewayTransport { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string GatewayAccessToken { get; set; }

        public string GatewayCredentialConnectionGroup { get; set; }

        public string GatewayCredentialConnectionID { get; set; }

        public string GatewayCredentialDynamicValue { get; set; }

        public CredentialInheritedMode GatewayCredentialInheritedMode { get; set; }

        public RDPGatewayCredentialsSource GatewayCredentialsSource { get; set; }

        public string GatewayDomain { get; set; }

        public string GatewayHostname { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string GatewayPassword { get; set; }

        public string GatewayPersonalConnectionID { get; set; }

        public string GatewayPrivateVaultSearchString { get; set; }

        public RDPGatewayProfileUsageMethod GatewayProfileUsageMethod { get; set; }

        public RDPGatewayUsageMethod GatewayUsageMethod { get; set; }

        public string GatewayUserName { get; set; }

        public string HyperVInstanceID { get; set; }

        public string KeyboardLayoutStr { get; set; }

        public string KeyboardLayoutText { get; set; }

        public string LoadBalanceInfo { get; set; }

        public int MinInputSendInterval { get; set; }

        public bool MultiMonitors { get; set; }

        public bool NetworkAutoDetect { get; set; }

        public bool NetworkLevelAuthentication { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public bool PingForGateway { get; set; }

        public bool PromptCredentialOnce { get; set; }

        public bool PromptForCredsOnClient { get; set; }

        public bool PublicMode { get; set; }

        public RDPLogOffMethod RDPLogOffMethod { get; set; }

        public DefaultBoolean RDPLogOffWhenDisconnecting { get; set; }

        public RDPType RDPType { get; set; }

        public bool RedirectDirectX { get; set; }

        public bool RedirectDrivesMac { get; set; }

        public bool RedirectHomeMac { get; set; }

        public bool RedirectRootMac { get; set; }

        public string[] RedirectedDrives { get; set; }

        public string[] RedirectedDrivesMac { get; set; }

        public bool RemoteApp { get; set; }

        public string RemoteApplicationCmdLine { get; set; }

        public string RemoteApplicationProgram { get; set; }

        public bool RestrictedAdminMode { get; set; }

        public RDPScreenSizingMode ScreenSizingMode { get; set; }

        public DefaultBoolean SendInputAsUnicode { get; set; }

        public bool TlsSecurity { get; set; }

        public bool UseEnhancedSessionMode { get; set; }

        public bool UseRedirectionServerName { get; set; }

        public string UserName { get; set; }

        public string UserNameFull { get; set; }

        public RDPVideoPlaybackMode VideoPlaybackMode { get; set; }

        public string Winposstr { get; set; }

        public string WorkspaceId { get; set; }

        public bool IsAzureADHost { get; set; }

        public string PreconnectionBlob { get; set; }
    }
}
