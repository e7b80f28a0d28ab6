using System;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

#if !MAC
using System.Windows.Forms;
using System.Windows.Forms.Design;
#endif

#region

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DatabaseConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        
        public DatabaseConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Database, ConnectionType.Database, SvgNames.Database)
        {
            SupportExternal = false;
            SupportEmbedded = false;
            SupportOpen = false;
            SupportFullscreen = false;
            SupportPing = false;
            ConnectionCategory = ConnectionCategory.Misc;
            SupportConnectionOverrides = true;
            SupportConnectionString = true;
            SupportCredentialRepository = false;
            SupportCredentials = false;
        }

        public override string[] Keywords { get { return new[] { "SQL", "QUERY", "SQLServer", "ORACLE", "ACCESS", "ODBC", "OLEBD" }; } }

        public override DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            if (!connection.IsType(ConnectionType.Database))
            {
                return null;
            }

            return connection.DataReport.ToDataConnectionString();
        }

        public override string GetHost(Connection connection)
        {
            string retVal = connection.DataReport.Host;

            if (string.IsNullOrEmpty(retVal))
            {
                return string.Empty;
            }

            retVal = BusinessManager.HelperService.TrimPort(retVal);

            int pos = retVal.IndexOf("\\", StringComparison.Ordinal);

            if (pos > 0)
            {
                retVal = retVal.Substring(0, pos);
            }

            return retVal;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.DataReport.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return null;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.DataReport.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection == null)
            {
                return;
            }
            if (!connection.IsType(ConnectionType.Database))
            {
                return;
            }

            connection.DataReport.SetConnectionString(connectionString);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.DataReport.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.DataReport.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.DataReport.UserName = userName;
        }
    }

}
