using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of vpn entries, kept on the entry.
    /// </summary>
    public class VPNConnection
    {
        public int AdapterAfterIPDelayMilliseconds { get; set; }

        public int AdapterIPWaitTime { get; set; }

        public string AdapterName { get; set; }

        public VPNAddOnSettings AddOn { get; set; } = new VPNAddOnSettings();

        public VPNApplication Application { get; set; }

        public string ApplicationSubType { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string CiscoPassword { get; set; }

        public string CiscoUserName { get; set; }

        public int CloseConnectionAfterTime { get; set; }

        public VPNCloseMode CloseMode { get; set; }

        public string CredentialConnectionGroup { get; set; }

        public string CredentialDynamicDescription { get; set; }

        public string CredentialDynamicValue { get; set; }

        public string Domain { get; set; }

        public DefaultBoolean EnableAutoDetectIsOnlineVPN { get; set; }

        public bool Enabled { get; set; }

        public string ExistingGatewayID { get; set; }

        public string ExistingSessionID { get; set; }

        public int ExistingSessionWaitTime { get; set; }

        public bool GoOfflineOnConnect { get; set; }

        public bool GoOnlineOnDisconnect { get; set; }

        public int GoOnlineOnDisconnectDelay { get; set; }

        public bool IsAfterConnectCommandEnabled { get; set; }

        public bool IsBeforeDisconnectCommandEnabled { get; set; }

        public VPNMode Mode { get; set; } = VPNMode.Disabled;

        public string Name { get; set; }

        public bool OverrideVisibility { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string PersonalConnectionID { get; set; }

        public PhonebookTypeList PhoneBookType { get; set; }

        public string Phonebook { get; set; }

        public string PingCustomHost { get; set; }

        public int PingCustomPort { get; set; }

        public string PrivateVaultSearchString { get; set; }

        public VPNReconnectMode ReconnectMode { get; set; }

        public bool RunRoutesInBatch { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string SonicPassword { get; set; }

        public string SonicUserName { get; set; }

        public bool UseAdapterToDetectOpened { get; set; }

        public bool UseDynamicPort { get; set; }

        public bool UseOverSecureGateway { get; set; }

        public bool UseUnifiedVPN { get; set; }

        public string UserName { get; set; }

        public VPNConnectionCommand[] VPNConnectionCommands { get; set; }

        public VPNConnectionWaitType VPNConnectionWaitType { get; set; }

        public string VPNCredentialConnectionID { get; set; }

        public string VPNGroupName { get; set; }

        public string VPNLinkMacID { get; set; }

        public string VPNLinkWindowsID { get; set; }

        public string VPNName { get; set; }

        public DefaultBoolean Visibility { get; set; }

        public string WaitVPNCustomMessage { get; set; }

        public string WaykBastionID { get; set; }

        public string AutoClose { get; set; }

        public string DetectNetworkAdapterName { get; set; }

        public DefaultBoolean ForceLocalhostWithDynamicPort { get; set; }

        public VPNConnection Clone()
        {
            return (VPNConnection)MemberwiseClone();
        }
    }
}
