using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of wayk entries, kept on the entry.
    /// </summary>
    public class WaykConnection
    {
        public string Domain { get; set; }

        public int AuthTimeout { get; set; }

        public bool Connected { get; set; }

        public string DenAddress { get; set; } = "wss://den.wayk.net";

        public bool DisableFullWindowDrag { get; set; }

        public bool DisableMenuAnimation { get; set; }

        public bool DisableWallpaper { get; set; }

        public string Host { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public int Port { get; set; }

        public WaykAuthType PreferredAuthType { get; set; }

        public WaykQualityMode QualityMode { get; set; }

        public bool Scaled { get; set; }

        public string UniqueID { get; set; }

        public bool UseWaykDen { get; set; }

        public string Username { get; set; }

        public WaykAuthenticationMode WaykAuthenticationMode { get; set; }

        public string WaykDenConnectionId { get; set; }

        public Daldevel.Wayk.Native.NowLoginSessionType WaykLoginSessionType { get; set; }
    }
}
