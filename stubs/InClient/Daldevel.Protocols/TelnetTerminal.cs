// Stands in for the Telnet terminal of the Daldevel.Protocols library (not available): it keeps
// the connection settings it is given; it holds no Telnet engine.
namespace Daldevel.Protocols
{
    public class TelnetTerminal : Gtk.ScrolledWindow
    {
        public TelnetTerminal()
        {
            Add(TerminalControl);
        }

        public string ExpectedPasswordPrompt { get; set; }

        public string ExpectedUserPrompt { get; set; }

        public string Host { get; set; }

        public NetworkFamilyHint InternetProtocol { get; set; }

        public bool LogToTerminal { get; set; } = true;

        public SecretString Password { get; set; }

        public int Port { get; set; } = 23;

        public string ProxyConnectCommand { get; set; }

        public string ProxyExclusion { get; set; }

        public string ProxyHost { get; set; }

        public bool ProxyIncludeLocal { get; set; }

        public SecretString ProxyPassword { get; set; }

        public int ProxyPort { get; set; }

        public ProxyResolveHint ProxyResolveHint { get; set; }

        /// <summary>
        /// The proxy kind as the entry's TelnetTerminalProxyType value.
        /// </summary>
        public int ProxyType { get; set; }

        public string ProxyUser { get; set; }

        public VT100Terminal TerminalControl { get; } = new VT100Terminal();

        public string User { get; set; }

        public short VerboseLevel { get; set; }
    }
}
