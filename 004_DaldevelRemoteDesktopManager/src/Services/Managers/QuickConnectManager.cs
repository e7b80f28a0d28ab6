/*
 * Opens an ad hoc connection from a typed host and keeps a most-recent-first history of
 * quick-connect hosts in the options. QuickConnect builds a connection in one of two ways: from a
 * fixed connection type chosen by the QuickConnectType key, or from a supplied connection or a
 * named template. It then copies the host, credentials, gateway, port and tab title from the
 * parameter onto that connection and opens it. Finally it calls Add, which moves the host to the
 * front of the history, trims the list and saves the options.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Services.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class QuickConnectManager
    {
        public static void Add(string host)
        {
            // NullToEmpty followed by Trim rejects null, empty and whitespace-only hosts; the host
            // stored below is the original, untrimmed string.
            if (string.IsNullOrEmpty(StringUtils.NullToEmpty(host).Trim()))
            {
                return;
            }


            // A maximum below 1 turns the history off, and nothing is changed or saved.
            if (OptionManager.Options.QuickConnectMaxItem < 1)
            {
                return;
            }

            // Removing before inserting at position 0 moves a repeated host to the front instead
            // of adding a second copy.
            OptionManager.Options.QuickConnect.Remove(host);

            OptionManager.Options.QuickConnect.Insert(0, host);
      

            // The list is capped at twice the configured maximum by dropping from the end. With a
            // maximum of 5, inserting an 11th host removes the oldest, leaving 10.
            while (OptionManager.Options.QuickConnect.Count > OptionManager.Options.QuickConnectMaxItem*2)
            {
                OptionManager.Options.QuickConnect.RemoveAt(OptionManager.Options.QuickConnect.Count - 1);
            }

            OptionManager.SaveOptions();
        }

        public static bool QuickConnect(QuickConnectParameter parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            Connection connection;
            var connectionMode = parameter.ConnectionMode;

            switch (parameter.QuickConnectType)
            {
                case "RDP":
                    connection = ConnectionManager.CreateConnectionDynamicInstance(ConnectionType.RDPConfigured);
                    break;
                case "ARD":
                    connection = ConnectionManager.CreateConnectionDynamicInstance(ConnectionType.ARD);
                    break;
                case "Wayk":
                    connection = ConnectionManager.CreateConnectionDynamicInstance(ConnectionType.WaykNow);
                    break;
                case "VNC":
                    connection = ConnectionManager.CreateConnectionDynamicInstance(ConnectionType.VNC);
                    break;
                case "WEB":
                    connection = ConnectionManager.CreateConnectionDynamicInstance(ConnectionType.WebBrowser);
                    if (!parameter.HostName.ToUpper().StartsWith("HTTP"))
                    {
                        parameter.HostName = "http://" + parameter.HostName;
                    }

                    break;
                case "SSH":
                    connection = ConnectionManager.CreateConnectionDynamicInstance(ConnectionType.SSHShell);
                    break;
                default:
                    // Any other key is treated as a template name unless a ready connection was
                    // supplied, and the caller's open mode is replaced with Auto.
                    connection = parameter.Connection ?? TemplateManager.CreateFromTemplate(parameter.QuickConnectType);
                    connectionMode = OpenConnectionMode.Auto;
                    break;
            }

            // A null connection, for example when no template matches the name, shows an error and
            // returns before anything is opened or added to the history.
            if (connection == null)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.UnableToFindTheSelectedTemplate);
                return false;
            }

            // The host is written only when neither the host nor, for web connections, the URL
            // contains the $QUICK_CONNECT$ placeholder. When a placeholder is present, the host
            // stays as it was, while QuickConnectValue below still receives the typed host.
            if (!StringUtils.NullToEmpty(connection.HostWithPort).Contains("$QUICK_CONNECT$") && !(connection.ConnectionType == ConnectionType.WebBrowser && StringUtils.NullToEmpty(connection.WebBrowserUrl).Contains("$QUICK_CONNECT$")))
            {
                connection.HostWithPort = parameter.HostName;
            }

            connection.QuickConnectValue = parameter.HostName;

            if (!string.IsNullOrEmpty(OptionManager.Options.QuickConnectPrefix))
            {
                // With the prefix "QC-" and the host "srv1", the name becomes "QC-srv1".
                connection.Name = OptionManager.Options.QuickConnectPrefix + parameter.HostName;
            }
            else
            {
                connection.Name = parameter.HostName;
            }

            // A credential ID takes precedence: when one is set, the domain, user name and
            // password in the parameter are all ignored.
            if (!string.IsNullOrEmpty(parameter.CredentialID))
            {
                connection.CredentialConnectionID = parameter.CredentialID;

                if (!string.IsNullOrEmpty(parameter.DynamicCredentialID))
                {
                    connection.CredentialDynamicValue = parameter.DynamicCredentialID;
                }
            }
            else
            {

                if (!string.IsNullOrEmpty(parameter.Domain))
                {
                    connection.HostDomain = parameter.Domain;
                }

                if (!string.IsNullOrEmpty(parameter.UserName))
                {
                    connection.HostUserName = parameter.UserName;
                }

                if (!parameter.Password.IsNullOrEmpty())
                {
                    // The password is converted with FromSecureString before it is stored on the
                    // connection.
                    connection.HostPassword = parameter.Password.FromSecureString();
                }
            }

            if (!string.IsNullOrEmpty(parameter.RDGateway))
            {
                // A gateway sets both gateway usage settings to Specific on the connection's RDP
                // settings, whatever the connection type.
                connection.RDP.GatewayHostname = parameter.RDGateway;
                connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Specific;
                connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Specific;
            }

            // A port of zero or less leaves the connection's existing port in place.
            if (parameter.Port > 0)
            {
                connection.HostPort = parameter.Port;
            }

            if (!string.IsNullOrEmpty(parameter.TabTitle))
            {
                connection.TabTitle = parameter.TabTitle;
            }

            ConnectionManager.OpenConnection(connection, connectionMode);

            // The host is recorded only after OpenConnection returns, so an exception thrown there
            // leaves the history unchanged.
            Add(parameter.HostName);

            return true;
        }
    }
}
