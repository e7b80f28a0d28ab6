/*
 * Describes the VNC connection type and translates between the generic host, port and credential
 * accessors and connection.VNC. Host and port live in two places, a separate Port field and an
 * optional port suffix inside Host. The getters therefore go through HelperService and fall back
 * from one to the other, while SetHostPort folds the port into Host and SetHostWithPort stores its
 * string raw. Credentials combine an Ms-prefixed user, domain and password with a plain Password,
 * and the password getter and setter each decide which one to use. CultureChanged rebuilds the
 * installation path list.
 */
using Daldevel.Drawing;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VNCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        public const string VNC_DEFAULT_APPLICATION_FILE_NAME = "vncviewer.exe";
        public const string VNC_DEFAULT_PROCESS_NAME = "vncviewer";

        public const string VNC_PLUS_APPLICATION_FILE_NAME = "vncviewerplus.exe";
        public const string VNC_PLUS_PROCESS_NAME = "vncviewerplus";

        public const string VNC_REAL_VNC_APPLICATION_NAME = "VNC Viewer";
        public const string VNC_REAL_VNC_PLUS_APPLICATION_NAME = "VNC Viewer Plus";
        public const string VNC_TIGHT_VNC_APPLICATION_NAME = "TightVNC";
        public const string VNC_ULTRA_VNC_APPLICATION_NAME = "UltraVNC";

        public const string VNC_TIGHT_APPLICATION_FILE_NAME = "tvnviewer.exe";
        public const string VNC_TIGHT_PROCESS_NAME = "tvnviewer";

        public VNCConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_VNC, ConnectionType.VNC, Managers.SvgNames.VNC)
        {
            SupportAfterDisconnectEvent = true;
            SupportExternal = true;
            SupportEmbedded = true;
            SupportFullscreen = true;
            SupportPing = true;
            SupportBatchEdit = true;
            SupportLogCloseExternal = ConnectionLogCloseMode.OnFocusedApplication;
            SupportBuiltIn = true;
            SupportedApplications = new[] { "RealVNC", "RealVNC Plus", VNC_TIGHT_VNC_APPLICATION_NAME, VNC_ULTRA_VNC_APPLICATION_NAME };
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportNetworkScan = true;
            ConnectionCategory = ConnectionCategory.RemoteConnection;
            ConnectionSubCategory = ConnectionRemoteConnectionCategory.MsTsc;
            IsGeneral = true;

            SupportSessionRecording = true;

            SupportKeepTabOpenedOnDisconnect = true;

            SupportHostRepository = Daldevel.RemoteDesktopManager.Managers.HostTypeManager.IsRepositorySupported; // Provide support for VNC host repository.


            RegisterInstallationPaths();
        }

        /// <summary>
        /// 5900 is the base TCP port of the RFB protocol that VNC uses; GetDefaultPort returns it
        /// for every connection.
        /// </summary>
        public static int DefaultPort => 5900;

        /// <summary>
        /// The sub-type strings are enum names from ToString: one VNCEmbeddedType value followed by
        /// six VNCType values.
        /// </summary>
        public override string[] ConnectionSubTypeValues => new[] { VNCEmbeddedType.RemoteDesktopViewer.ToString(), VNCType.UltraVNC.ToString(), VNCType.RealVNC.ToString(), VNCType.RealVNCPlus.ToString(), VNCType.TightVNC.ToString(), VNCType.TightVNCStart.ToString(), VNCType.VNCConnect.ToString() };
        public override string[] Keywords => new[] { "ULTRAVNC", "TIGHTVNC" , "REALVNC"};

        /// <summary>
        /// Empties InstallationPathInfoList before calling RegisterInstallationPaths again, so the
        /// list ends up holding only what that call registers instead of adding to earlier entries.
        /// </summary>
        public override void CultureChanged()
        {
            InstallationPathInfoList.Clear();
            RegisterInstallationPaths();
        }

        #region ConnectionType members

        public override int GetDefaultPort(Connection connection)
        {
            return DefaultPort;
        }

        /// <summary>
        /// Host can carry a port suffix, which SetHostPort writes through BuildHost, so the value
        /// is passed through HelperService.TrimPort before it is returned. GetHostWithPort returns
        /// the untrimmed form.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return Managers.BusinessManager.HelperService.TrimPort(connection.VNC.Host);
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VNC.MsDomain;
        }

        /// <summary>
        /// Prefers MsPassword and falls back to the plain Password only when MsPassword is null or
        /// empty. Example: MsPassword "" with Password "abc" returns "abc", and MsPassword "x"
        /// returns "x" whatever Password holds.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(connection.VNC.MsPassword))
            {
                return connection.VNC.Password;
            }

            return connection.VNC.MsPassword;
        }

        /// <summary>
        /// A Port above zero wins; otherwise the port comes from Host through
        /// HelperService.ExtractPort, with -1 as its second argument. Example: Port 5901 returns
        /// 5901 whatever Host holds, while Port 0 with Host "srv:5902" defers to ExtractPort. A
        /// null connection returns 0.
        /// </summary>
        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
            {
                return 0;
            }

            if (connection.VNC.Port > 0)
            {
                return connection.VNC.Port;
            }

            return Managers.BusinessManager.HelperService.ExtractPort(connection.VNC.Host, -1);
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VNC.MsUser;
        }

        /// <summary>
        /// Appends Port only when it is positive, e.g. Host "srv" with Port 5901 gives "srv:5901".
        /// With Port 0, Host is returned as stored, including any port suffix it carries.
        /// </summary>
        public override string GetHostWithPort(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
			
            if (connection.VNC.Port > 0)
            {
                return connection.VNC.Host + ":" + connection.VNC.Port;
            }

            return connection.VNC.Host;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return GetOpenedConnectionsFromProcess(VNC_DEFAULT_PROCESS_NAME, VNC_PLUS_PROCESS_NAME, VNC_TIGHT_PROCESS_NAME);
        }

        /// <summary>
        /// A non-empty ConfigFileName takes precedence and is returned alone. Otherwise the result
        /// is the host, an optional ":port" and Options joined by one space, e.g. Host "srv", Port
        /// 5901 and Options "-viewonly" give "srv:5901 -viewonly". With empty Options the result
        /// ends in a trailing space. connection must be non-null.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.VNC.ConfigFileName))
            {
                return connection.VNC.ConfigFileName;
            }

            return (connection.VNC.Port > 0 ? connection.VNC.Host + ":" + connection.VNC.Port : connection.VNC.Host) + " " + connection.VNC.Options;
        }

        /// <summary>
        /// Ignores connectionSubType, so every sub-type listed in ConnectionSubTypeValues matches
        /// this descriptor.
        /// </summary>
        public override bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            return ConnectionType == connectionType;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // The host is stored after HelperService.TrimPort, unlike SetHostWithPort, which
            // stores its argument unchanged.
            connection.VNC.Host = Managers.BusinessManager.HelperService.TrimPort(host);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.VNC.MsDomain = domain;
        }

        /// <summary>
        /// The target depends on MsUser, not on which password is currently set: with MsUser empty
        /// the plain Password is written, otherwise MsPassword. The method always returns true, and
        /// connection must be non-null.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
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

        /// <summary>
        /// Rebuilds Host from its TrimPort result and the new port through HelperService.BuildHost,
        /// leaving the separate Port field untouched. GetHostPort and GetHostWithPort prefer a
        /// positive Port, so a port set here is seen only while Port is 0.
        /// </summary>
        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }
			
            connection.VNC.Host = Managers.BusinessManager.HelperService.BuildHost(Managers.BusinessManager.HelperService.TrimPort(connection.VNC.Host), port);
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.VNC.MsUser = userName;
        }

        /// <summary>
        /// Stores the string as given, including any port suffix, with no trimming or parsing;
        /// GetHostPort can later read that suffix back through ExtractPort when Port is 0.
        /// </summary>
        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
			
            connection.VNC.Host = host;
        }

        #endregion

        private void RegisterInstallationPaths()
        {
        }
    }
}
