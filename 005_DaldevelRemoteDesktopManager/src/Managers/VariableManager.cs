using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Replaces the $NAME$ variables in the text of entries: the entry's own values ($HOST$,
    /// $USERNAME$, ...), the values of the folders above it ($COMPANY_NAME$, $DB_HOST$, ...), the
    /// custom variables of the data source, and %NAME% environment variables. A value is only
    /// worked out when its variable appears in the text.
    /// </summary>
    public static class VariableManager
    {
        public const string HostParentVariable = "$PARENT_HOST$";
        public const string HostVariable = "$HOST$";
        public const string HostWithoutDomainVariable = "$HOST_WITHOUT_DOMAIN$";
        public const string RemoteManagementServerHostVariable = "$REMOTE_MANAGEMENT_SERVER_HOST$";

        private const string DescriptionVariable = "$DESCRIPTION$";
        private const string DomainVariable = "$DOMAIN$";
        private const string DynamicPortVariable = "$DYNAMIC_PORT$";
        private const string GroupVariable = "$GROUP$";
        private const string NameVariable = "$NAME$";
        private const string PasswordVariable = "$PASSWORD$";
        private const string PortVariable = "$PORT$";
        private const string UserNameVariable = "$USERNAME$";

        private static VariableDefinition[] variables;

        /// <summary>
        /// The variables that folders give to their entries, defined on first use.
        /// </summary>
        public static VariableDefinition[] Variables
        {
            get
            {
                Initialize();
                return variables;
            }
        }

        /// <summary>
        /// Entries built from another source (an ad hoc entry) have no folder above them, so only
        /// their own variables are replaced.
        /// </summary>
        public static Connection ApplyVariables(bool allowPassword, bool isAdHoc, Connection connection, int index = 0)
        {
            var xml = SerializationManager.SaveObjectToString(connection);
            var replaced = Replace(xml, connection, allowPassword, !isAdHoc, value => SecurityElement.Escape(value));
            return SerializationManager.LoadObjectFromString<Connection>(replaced);
        }

        public static string ExpandEnvironmentVariables(string value)
        {
            return value == null ? null : Environment.ExpandEnvironmentVariables(value);
        }

        /// <summary>
        /// The custom variables of the current data source, then the environment variables.
        /// </summary>
        public static string ExpandVariables(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var variables = value.Contains("$") ? DataSourceService.DataSource?.GetDataSourceSettings()?.DataSourceVariables : null;
            if (variables != null)
            {
                foreach (var variable in variables.Where(v => !string.IsNullOrEmpty(v.Name)))
                {
                    value = value.Replace(variable.Name, variable.Value ?? string.Empty);
                }
            }

            return ExpandEnvironmentVariables(value);
        }

        /// <summary>
        /// With isUri the values are escaped for a URL.
        /// </summary>
        public static string FormatAddhoc(string value, bool isUri, Connection connection)
        {
            return Replace(value, connection, false, true, isUri ? Uri.EscapeDataString : null);
        }

        public static string FormatGlobal(string value)
        {
            return ExpandVariables(value);
        }

        public static string FormatUri(string value, Connection connection)
        {
            return FormatAddhoc(value, true, connection);
        }

        /// <summary>
        /// "server.domain.com" gives "server"; an IP address stays whole.
        /// </summary>
        public static string GetHostWithoutDomain(string host)
        {
            IPAddress address;
            if (string.IsNullOrEmpty(host) || IPAddress.TryParse(host, out address))
            {
                return host;
            }

            var index = host.IndexOf('.');
            return index > 0 ? host.Substring(0, index) : host;
        }

        /// <summary>
        /// True when an imported entry refers to its host through variables.
        /// </summary>
        public static bool HasImportVariables(string serializedConnection)
        {
            return serializedConnection != null && (serializedConnection.Contains(HostVariable) || serializedConnection.Contains(HostWithoutDomainVariable));
        }

        public static void Initialize()
        {
            if (variables != null)
            {
                return;
            }

            var modes = Enum.GetValues(typeof(VariableMode)).Cast<VariableMode>().Where(m => m != VariableMode.None).ToArray();
            variables = new[]
            {
                new VariableDefinition("NAME", folder => folder.Name, modes),
                new VariableDefinition("DESCRIPTION", folder => folder.Description, modes),
                new VariableDefinition("HOST", GroupConnectionTypeManager.GetHost, modes),
                new VariableDefinition("DOMAIN", GroupConnectionTypeManager.GetHostDomain, modes),
                new VariableDefinition("USERNAME", GroupConnectionTypeManager.GetHostUserName, modes)
            };
        }

        public static string ReplaceImportVariables(string serializedConnection, string host)
        {
            return serializedConnection
                .Replace(HostWithoutDomainVariable, SecurityElement.Escape(GetHostWithoutDomain(host) ?? string.Empty))
                .Replace(HostVariable, SecurityElement.Escape(host ?? string.Empty));
        }

        public static string ReplaceVariables(string value, Connection connection)
        {
            return Replace(value, connection, false, true, null);
        }

        public static string ReplaceVariables(string value, Connection connection, HtmlEncodeMode mode)
        {
            return Replace(value, connection, false, true, mode == HtmlEncodeMode.HtmlEncode ? WebUtility.HtmlEncode : null);
        }

        public static string ReplaceVariables(string value, Connection connection, int index, bool allowPassword)
        {
            return Replace(value, connection, allowPassword, true, null);
        }

        public static string ReplaceVariables(string value, bool allowPassword, bool isUri, Connection connection)
        {
            return Replace(value, connection, allowPassword, true, isUri ? Uri.EscapeDataString : null);
        }

        /// <summary>
        /// With isXml the values are escaped for XML, so that a serialized object can be
        /// processed; with isUri for a URL, with isHtml for HTML.
        /// </summary>
        public static string ReplaceVariables(string value, bool allowPassword, bool isXml, Connection connection, int index, bool includeFolders, bool isUri, bool isHtml)
        {
            Func<string, string> encode = null;
            if (isXml)
            {
                encode = SecurityElement.Escape;
            }
            else if (isUri)
            {
                encode = Uri.EscapeDataString;
            }
            else if (isHtml)
            {
                encode = WebUtility.HtmlEncode;
            }

            return Replace(value, connection, allowPassword, includeFolders, encode);
        }

        /// <summary>
        /// A port that is free on this computer replaces $DYNAMIC_PORT$ everywhere in the entry.
        /// </summary>
        public static Connection ResolveDynamicPortVariable(Connection connection)
        {
            var xml = SerializationManager.SaveObjectToString(connection);
            if (!xml.Contains(DynamicPortVariable))
            {
                return connection;
            }

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            return SerializationManager.LoadObjectFromString<Connection>(xml.Replace(DynamicPortVariable, port.ToString()));
        }

        /// <summary>
        /// Variables in serialized credentials take their values from the entry that uses them.
        /// </summary>
        public static string ResolveLinkedOwnerVariables(string serializedCredentials, Connection owner)
        {
            return Replace(serializedCredentials, owner, false, true, SecurityElement.Escape);
        }

        private static string Replace(string value, Connection connection, bool allowPassword, bool includeFolders, Func<string, string> encode)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (connection != null && value.IndexOf('$') >= 0)
            {
                foreach (var variable in GetConnectionVariables(connection, allowPassword))
                {
                    value = ReplaceOne(value, variable.Key, variable.Value, encode);
                }

                if (includeFolders)
                {
                    value = ReplaceFolderVariables(value, connection, encode);
                }
            }

            return ExpandVariables(value);
        }

        private static Dictionary<string, Func<string>> GetConnectionVariables(Connection connection, bool allowPassword)
        {
            global::RemoteDesktopManager.AddOn.CredentialInfo credentials = null;
            Func<global::RemoteDesktopManager.AddOn.CredentialInfo> getCredentials = () => credentials ?? (credentials = ConnectionTypeManager.GetHostCredentialInfo(connection));

            var variables = new Dictionary<string, Func<string>>
            {
                { HostWithoutDomainVariable, () => GetHostWithoutDomain(ConnectionTypeManager.GetHost(connection)) },
                { HostParentVariable, () => connection.Parent == null ? string.Empty : ConnectionTypeManager.GetHost(connection.Parent) },
                { HostVariable, () => ConnectionTypeManager.GetHost(connection) },
                { PortVariable, () => ConnectionTypeManager.GetHostPort(connection).ToString() },
                { NameVariable, () => connection.Name },
                { DescriptionVariable, () => connection.Description },
                { GroupVariable, () => connection.Group },
                { UserNameVariable, () => getCredentials().UserName },
                { DomainVariable, () => getCredentials().Domain }
            };

            if (allowPassword)
            {
                variables.Add(PasswordVariable, () => getCredentials().Password);
            }

            return variables;
        }

        private static string ReplaceFolderVariables(string value, Connection connection, Func<string, string> encode)
        {
            Initialize();
            foreach (var descriptor in GroupConnectionTypeManager.Descriptors.Where(d => d.VariableMode != VariableMode.None))
            {
                foreach (var definition in Variables.Where(descriptor.IsVariableSupported))
                {
                    var name = descriptor.GetVariableName(definition.Name);
                    value = ReplaceOne(value, name, () =>
                    {
                        var folder = descriptor.FindVariableContext(connection);
                        return folder == null ? string.Empty : definition.GetValue(folder);
                    }, encode);
                }
            }

            return value;
        }

        private static string ReplaceOne(string value, string variable, Func<string> getValue, Func<string, string> encode)
        {
            if (value.IndexOf(variable, StringComparison.Ordinal) < 0)
            {
                return value;
            }

            var replacement = getValue() ?? string.Empty;
            return value.Replace(variable, encode == null ? replacement : encode(replacement));
        }
    }
}
