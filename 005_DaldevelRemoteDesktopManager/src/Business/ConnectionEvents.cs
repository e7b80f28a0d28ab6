using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of connection events entries, kept on the entry.
    /// </summary>
    public class ConnectionEvents
    {
        /// <summary>
        /// The command run once the session is open (none while its type is Undefined).
        /// </summary>
        public ConnectionEventInfo AfterConnectEvent { get; set; } = new ConnectionEventInfo();

        public ConnectionEventInfo AfterDisconnectEvent { get; set; } = new ConnectionEventInfo();

        public ConnectionEventInfo BeforeConnectEvent { get; set; } = new ConnectionEventInfo();

        public ConnectionEventInfo BeforeDisconnectEvent { get; set; } = new ConnectionEventInfo();

        public AfterConnectionMacroMode AfterConnectionMode { get; set; }

        public string AfterConnectionTypingMacro { get; set; }

        public int AfterConnectionTypingMacroCommandDelayValue { get; set; }

        public int AfterConnectionTypingMacroDelayValue { get; set; }

        public bool AfterConnectionTypingMacroEnabled { get; set; }

        public string AfterConnectionTypingMacroID { get; set; }

        public int AfterConnectionTypingMacroInitialDelay { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string AfterConnectionTypingMacroPassword { get; set; }

        public int AfterDisconnectionPortKnockInterval { get; set; }

        public InternetProtocol AfterDisconnectionPortKnockProtocol { get; set; }

        public int AfterDisconnectionPortKnockVerboseLevel { get; set; }

        public PortKnock[] AfterDisconnectionPortKnocks { get; set; } = new PortKnock[0];

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string BeforeConnectionPassCode { get; set; }

        public int BeforeConnectionPortKnockInterval { get; set; }

        public InternetProtocol BeforeConnectionPortKnockProtocol { get; set; }

        public int BeforeConnectionPortKnockVerboseLevel { get; set; }

        public PortKnock[] BeforeConnectionPortKnocks { get; set; } = new PortKnock[0];

        public BeforeConnectionPowerOnMode BeforeConnectionPowerOnMode { get; set; }

        public string BeforeConnectionPromptMessage { get; set; }

        public bool BeforeConnectionPromptMessageLate { get; set; }

        public int BeforeConnectionWOLPortScanTimeout { get; set; }

        public int BeforeConnectionWOLRetryCount { get; set; }

        public bool CloseCommentIsRequired { get; set; }

        public bool CloseCommentPrompt { get; set; }

        public bool CredentialViewedCommentIsRequired { get; set; }

        public bool CredentialViewedPrompt { get; set; }

        public bool OpenCommentIsRequired { get; set; }

        public bool OpenCommentPrompt { get; set; }

        public bool OpenCommentPromptOnBrowserExtensionLink { get; set; }

        public bool TicketNumberIsRequiredOnClose { get; set; }

        public bool TicketNumberIsRequiredOnCredentialViewed { get; set; }

        public bool TicketNumberIsRequiredOnOpen { get; set; }

        public bool WarnIfAlreadyOpened { get; set; }

        public ConnectionEventInfo GetAfterConnectEvent()
        {
            return AfterConnectEvent;
        }

        public ConnectionEventInfo GetAfterDisconnectEvent()
        {
            return AfterDisconnectEvent;
        }

        public ConnectionEventInfo GetBeforeConnectEvent()
        {
            return BeforeConnectEvent;
        }

        public ConnectionEventInfo GetBeforeDisconnectEvent()
        {
            return BeforeDisconnectEvent;
        }
    }
}
