using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of citrix entries, kept on the entry.
    /// </summary>
    public class CitrixConnection
    {
        public CitrixType CitrixType { get; set; }

        public CitrixColorDepth DesiredColor { get; set; }

        public bool EnableCompression { get; set; }

        public CitrixEncryptionStrength EncryptionStrength { get; set; }

        public string FileName { get; set; }

        public string Host { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public int Port { get; set; }

        public CitrixScreenSize ScreenSize { get; set; }

        public string Url { get; set; }

        public string UserName { get; set; }
    }
}
