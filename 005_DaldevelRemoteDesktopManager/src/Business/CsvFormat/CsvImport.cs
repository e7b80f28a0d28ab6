/*
 * Turns a CSV file into Connection objects and appends them to a caller-supplied list, one per
 * usable row. ImportFromCsv loads the file, passes its header through
 * GenericLoginCsvImporter.GetNewHeader and requires a Host column. For each row it builds a
 * connection from the object chosen by GetConnectionInstance, fills the standard columns, then
 * applies every other column as a property. Last, it substitutes import variables using the row's
 * host. All column lookups go through CsvPasswordImporter.GetData against the new header, so they
 * ignore case and surrounding quotes.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Importers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business.CsvFormat
{
    public static class CsvImport
    {
        /// <summary>
        /// Returns false with errorMessage set when the file cannot be loaded, has no header or
        /// lacks a Host column. Rows are appended to importCanditates as they are built, so
        /// connections added before an IOException stay in the list. Exceptions other than
        /// IOException are not caught here.
        /// </summary>
        public static bool ImportFromCsv(string fileName, string rootFolder, Connection connectionTemplate, ref string errorMessage, List<Connection> importCanditates)
        {
            try
            {
                var csv = Csv.LoadFromFile(fileName, true);

                if (csv == null)
                {
                    errorMessage = MsgResources.InvalidCsvFileNotFound;
                    return false;
                }

                if (csv.Header.Length == 0)
                {
                    errorMessage = MsgResources.InvalidCsvFormatNoHeaderFound;
                    return false;
                }

                // From here on every lookup uses newHeader, not csv.Header, so row values are
                // matched by position against these names.
                var newHeader = GenericLoginCsvImporter.GetNewHeader(csv.Header, false);

                if (!IsFieldPresent(newHeader, "Host"))
                {
                    errorMessage = MsgResources.InvalidCsvFormatNoHostFieldFound;
                    return false;                    
                }
                // Columns handled explicitly above; the property loop below skips them unless they
                // carry a parent prefix. Description is not listed, so a non-empty Description
                // column is also passed to SetPropertyDirect.
                var reservedKeyWord = new string[] { "Name", "Host", "Port", "ConnectionType", "Template", "ConnectionSubType", "UserName", "Domain", "Password", "Group" };

                foreach (var row in csv.Rows)
                {
                    // Rows whose value count differs from the header are dropped silently, which
                    // also keeps GetData's index-based reads inside the row.
                    if (row.Values.Length != newHeader.Length)
                        continue;

                    var name = CsvPasswordImporter.GetData(row, newHeader, "Name");
                    var host = CsvPasswordImporter.GetData(row, newHeader, "Host");
                    var port = CsvPasswordImporter.GetData(row, newHeader, "Port");
                    var connectionTypeName = CsvPasswordImporter.GetData(row, newHeader, "ConnectionType");

                    // A row needs at least one of Host, ConnectionType or Name; rows with all
                    // three empty end here.
                    if (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(connectionTypeName) && string.IsNullOrEmpty(name))
                        continue;

                    var templateName = CsvPasswordImporter.GetData(row, newHeader, "Template");
                    var connectionSubType = CsvPasswordImporter.GetData(row, newHeader, "ConnectionSubType");

                    Connection connection = GetConnectionInstance(templateName, connectionTypeName, connectionTemplate, connectionSubType);

                    connection.Host = host;
                    int hostPort;
                    // A port that does not parse, such as "abc", leaves the HostPort taken from
                    // the template unchanged.
                    if (!string.IsNullOrEmpty(port) && int.TryParse(port, out hostPort))
                        connection.HostPort = hostPort;

                    connection.Name = name;

                    var group = CsvPasswordImporter.GetData(row, newHeader, "Group");

                    // rootFolder is combined in front of the row's group even when the Group
                    // column is empty.
                    if (!string.IsNullOrEmpty(rootFolder))
                        group = FileUtils.Combine(rootFolder, group);

                    connection.Group = group;

                    var description = CsvPasswordImporter.GetData(row, newHeader, "Description");
                    connection.Description = description;

                    var userName = CsvPasswordImporter.GetData(row, newHeader, "UserName");
                    var domain = CsvPasswordImporter.GetData(row, newHeader, "Domain");
                    var password = CsvPasswordImporter.GetData(row, newHeader, "Password");

                    // Credentials are written only when the cell has a value, so an empty cell
                    // keeps whatever the template already held.
                    if (!string.IsNullOrEmpty(userName))
                        ConnectionTypeService.SetHostUserName(connection, userName);
                    if (!string.IsNullOrEmpty(domain))
                        ConnectionTypeService.SetHostDomain(connection, domain);
                    if (!string.IsNullOrEmpty(password))
                        ConnectionTypeService.SetHostPassword(connection, password);
                    
                    //Manage custom properties
                    foreach (var t in newHeader)
                    {
                        string parentProperty, subProperty;
                        // A header such as "Parent\Child" sets property Child under Parent; only
                        // the first two segments are used, so "A\B\C" gives parent A and
                        // sub-property B. Without a backslash the parent is empty and the whole
                        // name is the property.
                        if (t.IndexOf('\\') != -1)
                        {
                            var prop = t.Split('\\');
                            parentProperty = prop[0];
                            subProperty = prop[1];
                        }
                        else
                        {
                            parentProperty = string.Empty;
                            subProperty = t;
                        }

                        // The reserved check uses exact case, while GetData ignores case. Prefixed
                        // columns are always applied, and an empty cell never overwrites a value.
                        if (!string.IsNullOrEmpty(parentProperty) || !reservedKeyWord.Contains(subProperty))
                        {
                            var val = CsvPasswordImporter.GetData(row, newHeader, t);
                            if (!string.IsNullOrEmpty(val))
                            {
                                BusinessHelper.SetPropertyDirect(connection, parentProperty, subProperty, val);
                            }
                        }
                    }

                    // These fallbacks run after the property columns, so a Name or HostWithPort
                    // set by a column wins over the host.
                    if (string.IsNullOrEmpty(connection.Name))
                    {
                        connection.Name = connection.Host;
                    }
                    if (string.IsNullOrEmpty(connection.HostWithPort))
                    {
                        connection.HostWithPort = host;
                    }

                    //manage variables
                    var serConn = SerializationManager.SaveObjectToString(connection);
                    // The connection is serialized so variables anywhere in it can be replaced as
                    // text with the row's host. Only when some are found is it rebuilt from the
                    // edited string, replacing the object built above.
                    if (VariableManager.HasImportVariables(serConn))
                    {
                        serConn = VariableManager.ReplaceImportVariables(serConn, host);
                        connection = SerializationManager.LoadObjectFromString<Connection>(serConn, false);
                    }
                    importCanditates.Add(connection);                    
                }
                return true;
            }
            catch (IOException ex)
            {
                LogManager.LogDebug(ex);
                errorMessage = MsgResources.FileIsLockedByAnotherProcess;
                return false;
            }
        }

        /// <summary>
        /// Picks the object to clone, in this order: a Template column naming a known template,
        /// then the caller's template, then a new connection built from the ConnectionType column
        /// and sub-type. If none of these applies, a new Tel connection is created. A Template name
        /// that is not found skips the caller's template and falls through to the type name.
        /// Cloning gives each row its own copy.
        /// </summary>
        private static Connection GetConnectionInstance(string templateName, string connectionTypeName, Connection template, string subType)
        {
            Connection connection;
            Connection csvTemplate = null;

            if (!string.IsNullOrEmpty(templateName))
            {
                csvTemplate = TemplateService.FindTemplateByName(templateName);
            }
            else if (template != null)
            {
                csvTemplate = template;
            }

            if (csvTemplate == null)
            {
                if (!string.IsNullOrEmpty(connectionTypeName))
                {
                    csvTemplate = ConnectionService.CreateConnectionByTypeName(connectionTypeName, subType);
                }

            }
            if (csvTemplate == null)
            {
                connection = ConnectionService.CreateConnectionInstance(ConnectionType.Tel);
            }
            else
            {
                connection = csvTemplate.Clone();
            }

            return connection;
        }

        /// <summary>
        /// Compares lower-cased names, so "host" and "HOST" both satisfy a check for Host.
        /// </summary>
        private static bool IsFieldPresent(IEnumerable<string> header, string fieldName)
        {
            foreach (var columnName in header)
            {
                if (columnName.ToLower() == fieldName.ToLower())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
