/*
 * Maps the generic host, port, user name and password accessors onto an ITerm entry. The host and
 * port are kept together in the single connection.Url text, while the user name and password live
 * in connection.ITerm. The getters split Url with BusinessHelper.TrimPort and ExtractPort. The
 * setters rebuild Url from one half that stays as it is and one half that is replaced. The
 * constructor marks the type as deprecated, places it in the command category and lets embedded
 * sessions reconnect.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ITermConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        #region Constructors

        public ITermConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Iterm, ConnectionType.ITerm, SvgNames.ITerm)
        {
            ConnectionCategory = ConnectionCategory.Command;
            SupportReconnectEmbedded = true;
            IsDeprecated = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        #endregion

        public override string[] Keywords => new[] { "SSH", "TELNET" };

        #region Overrides of ConnectionDescriptor

        public override string GetHost(Connection connection)
        {
            // Only the host part of Url is returned; the port is trimmed off.
            return BusinessHelper.TrimPort(connection.Url);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.ITerm.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            // The port is parsed out of Url, with -1 passed as ExtractPort's second argument;
            // SetHost uses the same call.
            return BusinessHelper.ExtractPort(connection.Url, -1);
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.ITerm.UserName;
        }

        public override string GetHostWithPort(Connection connection)
        {
            // Url already holds "host:port", so it is returned whole.
            return connection.Url;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // The host is replaced and the port already in Url is kept. Any port on the new host
            // text is trimmed first. For example, with Url "a:22", SetHost(c, "b:80") passes "b"
            // and 22 to BuildHost.
            connection.Url = BusinessHelper.BuildHost(BusinessHelper.TrimPort(host), BusinessHelper.ExtractPort(connection.Url, -1));
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // There is no null guard here, unlike SetHost, so a null connection throws.
            connection.ITerm.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.ITerm.UserName = userName;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            // The port is put into the host text, which is stored whole as the Url.
            SetHostWithPort(connection, BusinessHelper.BuildHost(BusinessHelper.TrimPort(connection.Url), port));
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // The text is stored as given without splitting, so the caller's port becomes the port
            // read back by GetHostPort.
            connection.Url = host;
        }

        #endregion
    }
}
