using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of i term entries, kept on the entry.
    /// </summary>
    public class ITermConnection
    {
        public bool CloseWindowOnDisconnect { get; set; }

        public string CustomCommand { get; set; }

        public bool FontAntiAliased { get; set; }

        public string FontName { get; set; }

        public int FontSize { get; set; }

        public string LogDirectory { get; set; }

        public bool LogSessions { get; set; }

        public string NonAsciiFontName { get; set; }

        public int NonAsciiFontSize { get; set; }

        public ITermOptionKeyType OptionLeft { get; set; }

        public ITermOptionKeyType OptionRight { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string[] PortForwardings { get; set; }

        public string PortName { get; set; }

        public string PrivateKeyFileName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PrivateKeyPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public ITermProtocolType ProtocolType { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string SafePassword { get; set; }

        public bool SshX11Forwarding { get; set; }

        public string TerminalName { get; set; }

        public bool UnlimitedScrollback { get; set; }

        public string UserName { get; set; }
    }
}
