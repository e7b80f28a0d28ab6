using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of tool entries, kept on the entry.
    /// </summary>
    public class ToolConnection
    {
        public ApplicationToolConnectionType ApplicationToolConnectionType { get; set; }

        public string ConnectionSubType { get; set; }

        public SessionToolConnectionType ConnectionType { get; set; }

        public string CredentialConnectionGroup { get; set; }

        public string CredentialConnectionID { get; set; }

        public string CredentialDynamicDescription { get; set; }

        public string CredentialDynamicValue { get; set; }

        public string Domain { get; set; }

        public ToolILOCredentialsSettings ILOCredentials { get; set; } = new ToolILOCredentialsSettings();

        public string IntelAMTCredentialConnectionID { get; set; }

        public ToolCredentialSource IntelAMTCredentialSource { get; set; }

        public string IntelAMTKVMCredentialConnectionID { get; set; }

        public ToolCredentialSource IntelAMTKVMCredentialSource { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string IntelAMTKVMPassword { get; set; }

        public bool IntelAMTKVMPromptForPassword { get; set; }

        public string IntelAMTKVMUserName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string IntelAMTPassword { get; set; }

        public bool IntelAMTPromptForCredentials { get; set; }

        public string IntelAMTUserName { get; set; }

        public bool KeepTemplateHost { get; set; }

        public bool OpenVPNBeforeExecutingTool { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string PersonalConnectionID { get; set; }

        public string PreparedDomain { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PreparedPassword { get; set; }

        public string PreparedUserName { get; set; }

        public bool PromptForCredentials { get; set; }

        public ToolSpiceworksCredentialsSettings SpiceworksCredentials { get; set; } = new ToolSpiceworksCredentialsSettings();

        public string TemplateID { get; set; }

        public string UserName { get; set; }

        public MacroScriptToolVisibility Visibility { get; set; }

        public bool IntelAMTIsSupported { get; set; }
    }
}
