using System.Security;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services.Managers
{
    /// <summary>
    /// What a quick connect opens: the host, the type (RDP, ARD, Wayk, VNC, WEB, SSH or a template
    /// name) and the credentials, port, gateway and tab title to put on the new connection.
    /// </summary>
    public class QuickConnectParameter
    {
        public Connection Connection { get; set; }

        public OpenConnectionMode ConnectionMode { get; set; }

        public string CredentialID { get; set; }

        public string Domain { get; set; }

        public string DynamicCredentialID { get; set; }

        public string HostName { get; set; }

        public SecureString Password { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// The port as text (from the command line). Text that is not a number sets no port, so
        /// the connection keeps its own.
        /// </summary>
        public string PortString
        {
            get => Port.ToString();
            set => Port = int.TryParse(value, out int port) ? port : 0;
        }

        public string QuickConnectType { get; set; }

        public string RDGateway { get; set; }

        public string TabTitle { get; set; }

        public string UserName { get; set; }
    }
}
