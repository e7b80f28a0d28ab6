using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;
using global::RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes a session type: what it supports and how the host, port and credentials of its
    /// entries are read and written. Each session type overrides what its settings keep.
    /// </summary>
    public abstract class ConnectionTypeDescriptor : BaseConnectionTypeDescriptor
    {
        protected ConnectionTypeDescriptor(string name, ConnectionType connectionType, string svgName)
            : base(name, connectionType, null, null, svgName)
        {
            InstallationPathInfoList = new List<InstallationPathInfo>();
            SupportOpen = true;
            SupportCredentials = true;
        }

        protected ConnectionTypeDescriptor(string name, ConnectionType connectionType, Image smallImage, Image largeImage)
            : base(name, connectionType, smallImage, largeImage, null)
        {
            InstallationPathInfoList = new List<InstallationPathInfo>();
            SupportOpen = true;
            SupportCredentials = true;
        }

        public ConnectionCategory ConnectionCategory { get; protected set; }

        public ConnectionRemoteConnectionCategory ConnectionSubCategory { get; protected set; }

        public ConnectionType ConnectionType
        {
            get { return (ConnectionType)TypeValue; }
            protected set { TypeValue = value; }
        }

        public virtual string DefaultOS
        {
            get { return string.Empty; }
        }

        public List<InstallationPathInfo> InstallationPathInfoList { get; private set; }

        public virtual IOpenedProcessAction[] OpenedProcessActions
        {
            get { return new IOpenedProcessAction[0]; }
        }

        public virtual ISessionAction[] SessionActions
        {
            get { return new ISessionAction[0]; }
        }

        public virtual ConnectionSubTemplateDescriptor[] SubTemplateDescriptors
        {
            get { return new ConnectionSubTemplateDescriptor[0]; }
        }

        public string[] SupportedApplications { get; protected set; }

        public bool Support64BitOnly { get; protected set; }

        public bool SupportAfterDisconnectEvent { get; protected set; }

        public bool SupportBatchEdit { get; protected set; }

        public bool SupportBuiltIn { get; protected set; }

        public bool SupportConnectionOverrides { get; protected set; }

        public bool SupportConnectionString { get; protected set; }

        public bool SupportConsole { get; protected set; }

        public bool SupportCredentialRepository { get; protected set; }

        public bool SupportCredentials { get; protected set; }

        public bool SupportCustomOpen { get; protected set; }

        public bool SupportEmbedded { get; protected set; }

        public bool SupportExternal { get; protected set; }

        public bool SupportFullscreen { get; protected set; }

        public bool SupportHostRepository { get; protected set; }

        public bool SupportKeepTabOpenedOnDisconnect { get; protected set; }

        public ConnectionLogCloseMode SupportLogCloseEmbedded { get; protected set; }

        public ConnectionLogCloseMode SupportLogCloseExternal { get; protected set; }

        public bool SupportLogoff { get; protected set; }

        public bool SupportParentHypervisorHost { get; protected set; }

        public bool SupportNetworkScan { get; protected set; }

        public bool SupportNoConsole { get; protected set; }

        public bool SupportNoCredentialLogon { get; protected set; }

        public bool SupportOpen { get; protected set; }

        public bool SupportPAMCredential { get; protected set; }

        public bool SupportPing { get; protected set; }

        public bool SupportPreConnect { get; protected set; }

        public bool SupportPrivateKey { get; protected set; }

        public bool SupportReconnectEmbedded { get; protected set; }

        public bool SupportRunAs { get; protected set; }

        public bool SupportSessionRecording { get; protected set; }

        public override string TypeID
        {
            get { return string.IsNullOrEmpty(SubType) ? ConnectionType.ToString() : ConnectionType + "_" + SubType; }
        }

        public void ApplySubTemplate(Connection connection, string subTemplateId)
        {
            var subTemplate = SubTemplateDescriptors.FirstOrDefault(d => string.Equals(d.SubTemplateID, subTemplateId, StringComparison.OrdinalIgnoreCase));
            subTemplate?.Apply(connection);
        }

        public virtual bool CanCloseWithKillProcess(Connection connection)
        {
            return SupportExternal;
        }

        public virtual BaseConnectionOverride CreateConnectionOverride()
        {
            return new BaseConnectionOverride();
        }

        /// <summary>
        /// The entry's host and account as XML elements, then what the type adds.
        /// </summary>
        public virtual string ExportToXml(Connection connection, bool allowPassword)
        {
            var xml = new StringBuilder();
            ExportXmlManager.AddXmlNode(xml, "Host", GetHost(connection), true);
            ExportXmlManager.AddXmlNode(xml, "Port", GetHostPort(connection).ToString(), true);
            ExportXmlManager.AddXmlNode(xml, "UserName", GetHostUserName(connection), true);
            ExportXmlManager.AddXmlNode(xml, "Domain", GetHostDomain(connection), true);
            if (allowPassword)
            {
                ExportXmlManager.AddXmlNode(xml, "Password", GetHostPassword(connection, false), true);
            }

            ExportToXmlCustom(connection, xml);
            return xml.ToString();
        }

        protected virtual void ExportToXmlCustom(Connection connection, StringBuilder xml)
        {
        }

        public virtual DataConnectionString GetConnectionString(Connection connection)
        {
            return null;
        }

        public virtual string[] GetCsvColumns(Connection connection)
        {
            var columns = new List<string> { "Host", "Port", "UserName", "Domain", "Password" };
            GetCsvColumnsCustom(connection, columns);
            return columns.ToArray();
        }

        protected virtual void GetCsvColumnsCustom(Connection connection, List<string> columns)
        {
        }

        public virtual string[] GetCsvValues(Connection connection, bool allowPassword)
        {
            var values = new List<string>
            {
                GetHost(connection),
                GetHostPort(connection).ToString(),
                GetHostUserName(connection),
                GetHostDomain(connection),
                allowPassword ? GetHostPassword(connection, false) : string.Empty
            };
            GetCsvValuesCustom(connection, values);
            return values.ToArray();
        }

        protected virtual void GetCsvValuesCustom(Connection connection, List<string> values)
        {
        }

        public virtual string GetCustomFilter(Connection connection)
        {
            return string.Empty;
        }

        public virtual int GetDefaultPort(Connection connection)
        {
            return 0;
        }

        public virtual string GetHost(Connection connection)
        {
            return string.Empty;
        }

        public virtual string GetHostDomain(Connection connection)
        {
            return string.Empty;
        }

        public virtual string GetHostExtended(Connection connection)
        {
            return GetHost(connection);
        }

        public virtual string GetHostFull(Connection connection)
        {
            return GetHostWithPort(connection);
        }

        public virtual string GetHostPassword(Connection connection, bool resolving = true)
        {
            return string.Empty;
        }

        public virtual int GetHostPort(Connection connection)
        {
            return GetDefaultPort(connection);
        }

        public virtual string GetHostUrl(Connection connection)
        {
            return GetHostWithPort(connection);
        }

        public virtual string GetHostUrlMain(Connection connection)
        {
            return GetHostUrl(connection);
        }

        public virtual string GetHostUserName(Connection connection)
        {
            return string.Empty;
        }

        /// <summary>
        /// host:port, or the host alone when the type has no port or keeps its default one.
        /// </summary>
        public virtual string GetHostWithPort(Connection connection)
        {
            var host = GetHost(connection);
            var port = GetHostPort(connection);
            if (string.IsNullOrEmpty(host) || port <= 0 || port == GetDefaultPort(connection))
            {
                return host;
            }

            return host + ":" + port;
        }

        public virtual string[] GetMissingAddOnID(Connection connection)
        {
            return new string[0];
        }

        public virtual OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[0];
        }

        /// <summary>
        /// The sessions of this type run by outside programs with these process names. Only the
        /// sessions opened in the application itself are followed (OpenedMode knows Embedded only),
        /// so none are reported.
        /// </summary>
        protected OpenedConnection[] GetOpenedConnectionsFromProcess(params string[] processNames)
        {
            return new OpenedConnection[0];
        }

        protected OpenedConnection[] GetOpenedConnectionsFromProcess(System.Diagnostics.Process[] processes, string subType)
        {
            return new OpenedConnection[0];
        }

        public virtual string GetParameter(Connection connection)
        {
            return GetHostWithPort(connection);
        }

        public virtual Connection GetParentHypervisorHost(Connection connection)
        {
            return null;
        }

        public virtual DataPrivateKey GetPrivateKey(Connection connection)
        {
            return null;
        }

        public virtual string[] GetSubModes()
        {
            return new string[0];
        }

        public virtual string GetUrl(Connection connection)
        {
            return GetHostUrl(connection);
        }

        public override bool IsOfType(object connectionType, string connectionSubType)
        {
            return connectionType is ConnectionType type && IsOfType(type, connectionSubType);
        }

        public virtual bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            return ConnectionType == connectionType && string.Equals(SubType ?? string.Empty, connectionSubType ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public virtual bool PrepareCustomOpen(Connection connection)
        {
            return true;
        }

        public virtual void PreparePrivateKey(Connection connection)
        {
        }

        public virtual void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
        }

        public virtual void SetHost(Connection connection, string host)
        {
        }

        public virtual void SetHostDomain(Connection connection, string domain)
        {
        }

        public virtual void SetHostFull(Connection connection, string host)
        {
            SetHostWithPort(connection, host);
        }

        public virtual bool SetHostPassword(Connection connection, string password)
        {
            return false;
        }

        public virtual void SetHostPort(Connection connection, int port)
        {
        }

        public virtual void SetHostUrl(Connection connection, string url)
        {
            SetHostWithPort(connection, url);
        }

        public virtual void SetHostUserName(Connection connection, string userName)
        {
        }

        /// <summary>
        /// Splits host:port (a bracketed IPv6 address keeps its colons) and sets both.
        /// </summary>
        public virtual void SetHostWithPort(Connection connection, string host)
        {
            var value = host ?? string.Empty;
            var index = value.LastIndexOf(':');
            int port;
            if (index > 0 && value.IndexOf(':') == index || index > 0 && value.LastIndexOf(']') < index && value.StartsWith("["))
            {
                if (int.TryParse(value.Substring(index + 1), out port))
                {
                    SetHost(connection, value.Substring(0, index));
                    SetHostPort(connection, port);
                    return;
                }
            }

            SetHost(connection, value);
        }

        public virtual void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
        }

        public virtual bool SupportEmbeddedInSubMode(int subMode)
        {
            return SupportEmbedded;
        }

        public virtual bool SupportExternalInSubMode(int subMode)
        {
            return SupportExternal;
        }

        public virtual bool SupportLinkableVPN(Connection connection)
        {
            return true;
        }

        public virtual Connection TransformBeforeConnect(Connection connection)
        {
            return connection;
        }
    }
}
