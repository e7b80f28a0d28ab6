/*
 * Describes a remote-desktop type whose data sits in a connection's VNC settings, with 5900 as its
 * default port. SetHost stores the host without a port through HelperService.TrimPort, while a
 * port lives either in VNC.Port or inside a host:port text that SetHostWithPort writes as given.
 * Credentials come in two sets, MsUser, MsDomain and MsPassword on one side and a plain
 * VNC.Password on the other, and which password is read or written depends on which fields are
 * filled. The constructor marks the type as a general, built-in remote connection that can be
 * embedded, external, full screen, recorded and pinged.
 */
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AppleRemoteDesktopConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AppleRemoteDesktopConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_AppleRemoteDesktop, ConnectionType.AppleRemoteDesktop, SvgNames.AppleRemoteDesktop)
        {
            SupportAfterDisconnectEvent = true;
            SupportEmbedded = true;
            SupportPing = true;

            SupportBatchEdit = true;
            SupportLogCloseExternal = ConnectionLogCloseMode.No;
            SupportBuiltIn = true;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            ConnectionCategory = ConnectionCategory.RemoteConnection;
            ConnectionSubCategory = ConnectionRemoteConnectionCategory.Rdp;
            SupportSessionRecording = true;
            SupportKeepTabOpenedOnDisconnect = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
            IsGeneral = true;

            //Those overrides have to be set in the constructor of the descriptor, they won't refresh otherwise when using the Developer Kit.  The developper will still be able to override them.
            SupportExternal = true;
            SupportFullscreen = true;
        }

        /// <summary>
        /// Static so it can be read without a descriptor; GetDefaultPort returns it for every
        /// connection.
        /// </summary>
        public static int DefaultPort => 5900;

        public override string[] Keywords
        {
            get { return new string[] { "VNC", "ARD", "APPLE" }; }
        }

        public override int GetDefaultPort(Connection connection)
        {
            return DefaultPort;
        }

        public override string GetHost(Connection connection)
        {

            return BusinessManager.HelperService.TrimPort(connection.VNC.Host);
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.VNC.MsDomain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // MsPassword wins whenever it is non-empty; otherwise the plain VNC password is used,
            // so an empty MsPassword and a Password of "x" give "x".
            return string.IsNullOrEmpty(connection.VNC.MsPassword) ? connection.VNC.Password : connection.VNC.MsPassword;
        }

        public override int GetHostPort(Connection connection)
        {
            // The port chosen on the ARD page is VNC.Port; without one, the port of a
            // "host:port" text is read, and -1 when the stored host has no port.
            if (connection.VNC.Port > 0)
            {
                return connection.VNC.Port;
            }

            return BusinessManager.HelperService.ExtractPort(connection.VNC.Host, -1);
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.VNC.MsUser;
        }

        public override string GetHostWithPort(Connection connection)
        {
            return connection.VNC.Host;
        }

        public override string GetParameter(Connection connection)
        {
            // A named configuration file is the whole parameter and host and options are ignored;
            // otherwise host and options are joined by a space, which leaves a trailing space when
            // Options is empty.
            if (!string.IsNullOrEmpty(connection.VNC.ConfigFileName))
            {
                return connection.VNC.ConfigFileName;
            }
            return connection.VNC.Host + " " + connection.VNC.Options;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.VNC.Host = BusinessManager.HelperService.TrimPort(host);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.VNC.MsDomain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // With no MsUser the password goes to the plain VNC password, otherwise to MsPassword,
            // which GetHostPassword then prefers once it is non-empty.
            if (string.IsNullOrEmpty(connection.VNC.MsUser))
            {
                connection.VNC.Password = password;
            }
            else
            {
                connection.VNC.MsPassword = password;
            }

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            // Rebuilds the host text from the port-less host and the new port, then stores that
            // text whole; VNC.Port is left untouched, so a positive VNC.Port still wins in
            // GetHostPort.
            SetHostWithPort(connection, BusinessManager.HelperService.BuildHost(BusinessManager.HelperService.TrimPort(connection.VNC.Host), port));
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.VNC.MsUser = userName;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null) return;

            // Stored exactly as given, port included, unlike SetHost, which trims the port first.
            connection.VNC.Host = host;
        }
    }
}
