/*
 * Converts a legacy terminal connection into a new Connection that holds the same settings as
 * iTerm settings. The host and port are copied first. Each port forward is then rebuilt as a short
 * text entry. The remaining terminal fields are mapped one by one, and a few iTerm values (both
 * option keys, scrollback and protocol) are set to fixed values instead of being copied. The input
 * is only read, so the caller gets back a separate object.
 */
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using System.Linq;
using System.Collections.Generic;
namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Used only for legacy upgrade
    /// </summary>
    public static class ITermManager
    {
        /// <summary>
        /// Converts a terminal connection to an iTerm connection
        /// Used to upgrade from old RDM
        /// </summary>
        /// <param name="terminalConnection">The terminal connection.</param>
        /// <returns></returns>
        public static Business.Connection FromTerminalConnection(Business.Connection terminalConnection)
        {
            Business.Connection serialConnection = new Business.Connection();

            serialConnection.Host = terminalConnection.Host;
            serialConnection.HostPort = terminalConnection.HostPort;

            // The collected entries become ITerm.PortForwardings in the same order as the source
            // forwards. A terminal with no forwards gives an empty array.
            List<string> portFowardString = new List<string>();
            // Each forward becomes a string of "4", a mode letter and the source port; local and
            // remote forwards add "=destination". Example: local 8080 to 80 gives "4L8080=80",
            // remote 9000 to 22 gives "4R9000=22".
            foreach (PortForward portFoward in terminalConnection.Terminal.PortForwards)
            {
                StringBuilder portFowardStringBuilder = new StringBuilder();
                portFowardStringBuilder.Append("4");
                switch (portFoward.Mode)
                {
                    case PortForwardMode.Local:
                        portFowardStringBuilder.Append("L");
                        break;
                    case PortForwardMode.Remote:
                        portFowardStringBuilder.Append("R");
                        break;
                    // Every mode other than Local or Remote falls here. For example, a source port
                    // of 1080 gives "4D1080", with no destination part.
                    default:
                        portFowardStringBuilder.Append("D");
                        break;
                }

                portFowardStringBuilder.Append(portFoward.SourcePort);

                // Local and remote forwards carry a destination port; other modes keep just the
                // source port.
                if (portFoward.Mode == PortForwardMode.Local || portFoward.Mode == PortForwardMode.Remote)
                    portFowardStringBuilder.AppendFormat("={0}", portFoward.DestinationPort);

                portFowardString.Add(portFowardStringBuilder.ToString());
            }
            // The list is copied to an array only after every forward has been converted.
            serialConnection.ITerm.PortForwardings = portFowardString.ToArray();
            serialConnection.ITerm.CloseWindowOnDisconnect = terminalConnection.Terminal.CloseOnDisconnect;
            serialConnection.ITerm.CustomCommand = terminalConnection.Terminal.ProxyTelnetCommand;
            // Font smoothing is read from the connection itself, not from its Terminal settings
            // like the other fields.
            serialConnection.ITerm.FontAntiAliased = terminalConnection.FontSmoothing;
            
            serialConnection.ITerm.FontName = terminalConnection.Terminal.Font;
            serialConnection.ITerm.FontSize = terminalConnection.Terminal.FontSize;
            serialConnection.ITerm.LogDirectory = terminalConnection.Terminal.LogPath;
            serialConnection.ITerm.LogSessions = terminalConnection.Terminal.EnableLogging;
            // The terminal stores a single font, so the ASCII and non-ASCII font slots both get
            // the same name and size.
            serialConnection.ITerm.NonAsciiFontName = terminalConnection.Terminal.Font;
            serialConnection.ITerm.NonAsciiFontSize = terminalConnection.Terminal.FontSize;
            // From here, the option keys, scrollback and protocol type are fixed values, whatever
            // the legacy terminal had.
            serialConnection.ITerm.OptionLeft = ITermOptionKeyType.Meta;
            serialConnection.ITerm.OptionRight = ITermOptionKeyType.Meta;
            // The terminal's HostPort is stored as text, so port 22 becomes "22".
            serialConnection.ITerm.PortName = terminalConnection.Terminal.HostPort.ToString();
            // Both the safe and the plain password fields are copied, as are the three private key
            // fields below.
            serialConnection.ITerm.SafePassword = terminalConnection.Terminal.SafePassword;
            serialConnection.ITerm.Password = terminalConnection.Terminal.Password;
            serialConnection.ITerm.SshX11Forwarding = terminalConnection.Terminal.UseX11Forwarding;
            serialConnection.ITerm.TerminalName = terminalConnection.Terminal.OverrideTerminalName;
            serialConnection.ITerm.UnlimitedScrollback = false;
            serialConnection.ITerm.UserName = terminalConnection.Terminal.Username;
            serialConnection.ITerm.ProtocolType = ITermProtocolType.SSH1;
            serialConnection.ITerm.PrivateKeyType = terminalConnection.Terminal.PrivateKeyType;
            serialConnection.ITerm.PrivateKeyFileName = terminalConnection.Terminal.PrivateKeyFileName;
            serialConnection.ITerm.PrivateKeyPassPhrase = terminalConnection.Terminal.PrivateKeyPassPhrase;
            return serialConnection;
        }

    }
}
