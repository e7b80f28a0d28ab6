/*
 * Maps the generic accessors onto connection.LogMeIn. The stored Url serves as the host URL, the
 * main URL and the launch parameter. RssImportName serves as the host, and UserName and Password
 * serve as the credentials. The constructor allows embedded, external, built-in and
 * embedded-reconnect use. The getters and setters have no null checks, so a null connection
 * throws.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class LogMeInConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// The default OS reported for this type is the literal "None".
        /// </summary>
        public override string DefaultOS => "None";

        #region Constructors

        public LogMeInConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_LogMeIn, ConnectionType.LogMeIn, SvgNames.LogMeIn)
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportReconnectEmbedded = true;
            SupportBuiltIn = true;
        }

        #endregion


        #region Overrides of ConnectionTypeDescriptor

        public override string GetHost(Connection connection)
        {
            // The host shown for this type is RssImportName. SetHost is not overridden here, so
            // writing a host goes to the base behavior instead of this field.
            return connection.LogMeIn.RssImportName;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.LogMeIn.Password;
        }

        public override string GetHostUrl(Connection connection)
        {
            // GetHostUrl, GetHostUrlMain and GetParameter all return the same Url, so a change
            // made through SetHostUrl shows up in all three.
            return connection.LogMeIn.Url;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.LogMeIn.UserName;
        }

        public override string GetHostUrlMain(Connection connection)
        {
            return connection.LogMeIn.Url;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.LogMeIn.Url;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.LogMeIn.Password = password;
            return true;
        }

        public override void SetHostUrl(Connection connection, string url)
        {
            // This writes the field read by all three URL getters above.
            connection.LogMeIn.Url = url;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.LogMeIn.UserName = userName;
        }

        #endregion
    }
}
