/*
 * Turns CSV text, read from a file or from pasted text, into Connection objects ready to import.
 * The public Import opens a CsvHelper reader with the chosen delimiter and header setting. The
 * private Import then walks the records, asks CreateConnection to build one connection per row,
 * and sorts the results into ordinary connections and four kinds that each carry a single list
 * item. The Group* methods merge those four kinds, folding rows that share a name and group into
 * one connection. Every field value comes from ResolveVariables, which fills the $column$
 * placeholders of a mapping with the current row's cells.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CsvImportManager
    {
        /// <summary>
        /// Pairs a target property with a template string; each $name$ token in MappingField is
        /// replaced by the cell under the header of that name (matched case-insensitively), and any
        /// other text is kept as written.
        /// </summary>
        public class CsvImportMapping
        {
            public ImportProperty ImportProperty { get; set; }
            /// <summary>
            /// May hold several tokens, e.g. "$First$ $Last$" resolves to "Ann Lee" for cells "Ann"
            /// and "Lee". CreateConnection can rewrite this value in place for password-list
            /// connections.
            /// </summary>
            public string MappingField { get; set; }
        }

        public class CsvImportResult
        {
            public Connection[] Connections { get; set; }

            public int ErrorCount => ErrorLines.Length;

            public int[] ErrorLines { get; set; }

            /// <summary>
            /// Counts every record that passed the bad-data check, including records later skipped
            /// for having no name and records that ended in an error.
            /// </summary>
            public int ParseCount { get; set; }

            public int SkipCount => SkippedLines.Length;

            public int[] SkippedLines { get; set; }
        }

        public class CsvImportSettings
        {
            /// <summary>
            /// Chooses which branch of CreateConnection builds each connection.
            /// </summary>
            public GenericCsvImportMode ConnectionType;

            /// <summary>
            /// Read only when IsUsingFilePath is true.
            /// </summary>
            public string CsvFilePath;

            /// <summary>
            /// Read only when IsUsingFilePath is false.
            /// </summary>
            public string CsvPasteValue;

            public string Delimiter;

            /// <summary>
            /// When false, columns are addressed by generated names col1, col2 and so on, built
            /// from the first data row.
            /// </summary>
            public bool HasHeader;

            public CsvImportMapping[] ImportMappings;

            public bool IsUsingFilePath;

            /// <summary>
            /// Consulted only in Template mode, where it is passed as a string to the template
            /// lookup.
            /// </summary>
            public Guid TemplateId;
        }

        /// <summary>
        /// Entry point: opens the source, configures the reader and hands it to the private Import.
        /// IOException is reported to the user and turns into a null result; any other exception
        /// reaches the caller.
        /// </summary>
        public static CsvImportResult Import(CsvImportSettings settings)
        {
            try
            {
                TextReader textReader;
                // A file path is opened as a stream; otherwise the pasted text is read from memory
                // through the same TextReader interface.
                if (settings.IsUsingFilePath)
                {
                    textReader = new StreamReader(settings.CsvFilePath);
                }
                else
                {
                    textReader = new StringReader(settings.CsvPasteValue);
                }
                // The using blocks dispose both readers whether the import returns normally or
                // throws.
                using (var streamReader = textReader)
                {
                    // The reader uses the current thread's culture for parsing; the explicit
                    // delimiter set next replaces the culture's default separator.
                    using (var csvReader = new CsvReader(streamReader, Thread.CurrentThread.CurrentCulture))
                    {
                        csvReader.Configuration.Delimiter = settings.Delimiter;
                        // Both settings must be in place before the private Import runs, because
                        // it checks HasHeaderRecord before reading any data.
                        csvReader.Configuration.HasHeaderRecord = settings.HasHeader;

                        return Import(csvReader, settings);
                    }
                }
            }
            catch (IOException ex)
            {
                // The message is shown and null returned, so callers must check for null rather
                // than an empty result.
                UIManager.ShowErrorMessage(ex.Message, null, null);
                return null;
            }
        }

        /// <summary>
        /// Builds one connection from a row: the mode picks the connection kind, then every mapping
        /// is resolved and written to the connection or to a single list item. Returns null when no
        /// connection could be created; the four flags decide which list item, if any, is attached
        /// at the end.
        /// </summary>
        private static Connection CreateConnection(string[] data, string[] headers, CsvImportSettings settings)
        {
            Connection connection = null;

            var isPasswordList = false;
            var isDataEntryAlarm = false;
            var isDataEntryOther = false;
            var isDataEntryDoorCode = false;

            switch (settings.ConnectionType)
            {
                case GenericCsvImportMode.Template:
                    connection = TemplateManager.CreateFromTemplate(settings.TemplateId.ToString());
                    break;
                case GenericCsvImportMode.Standard:
                {
                    // Only the first mapping for each of these properties is used to choose the
                    // type.
                    var connectionTypeMapping = settings.ImportMappings.FirstOrDefault(x => x.ImportProperty == ImportProperty.ConnectionType);
                    var connectionSubTypeMapping = settings.ImportMappings.FirstOrDefault(x => x.ImportProperty == ImportProperty.ConnectionSubType);

                    var connectionTypeValue = connectionTypeMapping != null ? ResolveVariables(data, headers, connectionTypeMapping) : string.Empty;

                    var connectionSubTypeValue = connectionSubTypeMapping != null ? ResolveVariables(data, headers, connectionSubTypeMapping) : string.Empty;

                    // The flags are set by comparing the raw type text with resource strings, so
                    // they depend on the exact wording in the CSV cell.
                    isPasswordList = connectionTypeValue == BusinessResources.CredentialResolverConnectionType_PasswordList;
                    isDataEntryAlarm = connectionTypeValue == BusinessResources.DataEntryConnectionType_Alarm;
                    isDataEntryOther = connectionTypeValue == BusinessResources.DataEntryConnectionType_Custom;
                    isDataEntryDoorCode = connectionTypeValue == BusinessResources.DataEntryConnectionType_DoorEntryCode;

                    // Enum.TryParse without the ignore-case argument is case-sensitive here, and
                    // it also accepts numeric text, so "RDPConfigured" or a number parses, but
                    // "rdpconfigured" goes to the else branch.
                    if (Enum.TryParse(connectionTypeValue, out ConnectionType type))
                    {
                        connection = ConnectionManager.CreateConnectionInstance(type, false);
                    }
                    else
                    {
                        // An empty or blank type falls back to a configured RDP connection; any
                        // other unparsed text is looked up by type name together with the sub
                        // type.
                        connection = string.IsNullOrWhiteSpace(connectionTypeValue) ? ConnectionManager.CreateConnectionInstance(ConnectionType.RDPConfigured, false) : ConnectionManager.CreateConnectionByTypeName(connectionTypeValue, connectionSubTypeValue);
                    }

                    if (!string.IsNullOrEmpty(connectionSubTypeValue))
                    {
                        // The descriptor may be null, in which case the sub type is silently not
                        // applied.
                        var descriptor = ConnectionTypeManager.GetDescriptor(connection);
                        descriptor?.SetConnectionSubType(connection, connectionSubTypeValue);
                    }

                    break;
                }
                case GenericCsvImportMode.Password:
                    // Password mode always creates a credential resolver set to system
                    // credentials.
                    connection = ConnectionManager.CreateConnectionInstance(ConnectionType.CredentialResolver, false);
                    connection.Credentials.CredentialType = CredentialResolverConnectionType.SystemCredential;
                    break;
                case GenericCsvImportMode.Entry:
                {
                    var subType = settings.ImportMappings.FirstOrDefault(x => x.ImportProperty == ImportProperty.ConnectionType);
                    
                    // Unlike the Standard branch, this parse ignores case; a missing mapping or
                    // unparsable text makes result false and all three flags stay false.
                    var result = Enum.TryParse(subType != null ? ResolveVariables(data, headers, subType) : string.Empty, true, out DataEntryConnectionType entryType);
                    isDataEntryAlarm = result && entryType == DataEntryConnectionType.Alarm;
                    isDataEntryDoorCode = result && entryType == DataEntryConnectionType.DoorEntryCode;
                    isDataEntryOther = result && entryType == DataEntryConnectionType.Other;

                    connection = ConnectionManager.CreateConnectionInstance(ConnectionType.DataEntry, false);
                    // When parsing fails, the entry is registered as Web, so later fields go to
                    // the Web-specific data-entry properties.
                    connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(result ? entryType : DataEntryConnectionType.Web, string.Empty));
                    connection.OpenEmbedded = true;
                    break;
                }
            }

            // Null here reaches the caller, which records the row as skipped.
            if (connection == null)
            {
                return null;
            }
            var passwordListItem = new PasswordListItem();
            var dataEntryAlarmValue = new DataEntryAlarmValue();
            var dataEntryOtherValue = new DataEntryOtherValue();
            var dataEntryDoorCodeValue = new DataEntryDoorCodeValue();

            // For password-list resolvers, credential placeholders are renamed to the plain column
            // names. The rename writes into settings.ImportMappings itself, so it stays in effect
            // for later rows and later calls that share these settings.
            if (connection.ConnectionType == ConnectionType.CredentialResolver && connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordList)
            {
                foreach (var importMapping in settings.ImportMappings)
                {
                    switch (importMapping.MappingField)
                    {
                        case "$CredentialUserName$":
                            importMapping.MappingField = "$UserName$";
                            break;
                        case "$CredentialDomain$":
                            importMapping.MappingField = "$Domain$";
                            break;
                        case "$CredentialPassword$":
                            importMapping.MappingField = "$Password$";
                            break;
                    }
                }
            }
            var hasUser = false;
            var hasDomain = false;
            var hasPassword = false;
            var hasHost = false;

            // Every mapping is resolved and applied in array order, so when two mappings set the
            // same unguarded property, the later one wins.
            foreach (var importMapping in settings.ImportMappings)
            {
                var value = ResolveVariables(data, headers, importMapping);
                // An empty result from a Host mapping of exactly "$url$" (any case) is retried
                // against a column named Host, so a CSV without a url column can still fill the
                // host.
                if (string.IsNullOrEmpty(value))
                {
                    //Handle Url.
                    if (importMapping.ImportProperty == ImportProperty.Host && importMapping.MappingField.ToLower() == "$url$")
                    {
                        value = ResolveVariables(data, headers, new CsvImportMapping { ImportProperty = ImportProperty.Host, MappingField = "$Host$" });
                    }
                }

                switch (importMapping.ImportProperty)
                {
                    case ImportProperty.Description:
                        if (isPasswordList)
                        {
                            // Descriptions are URL-decoded; other values are stored as resolved.
                            passwordListItem.Description = HtmlUtils.UrlDecode(value);
                        }
                        else
                        {
                            connection.Description = HtmlUtils.UrlDecode(value);
                        }
                        break;
                    case ImportProperty.Domain:
                        // The has* guards keep the first non-empty value: the guard turns on only
                        // when a value is non-empty, so with mappings resolving to "" then "corp",
                        // the domain ends as "corp", and a third mapping is ignored.
                        if (!hasDomain)
                        {
                            hasDomain = !string.IsNullOrEmpty(value);
                            if (isPasswordList)
                            {
                                passwordListItem.Domain = value;
                            }
                            else
                            {
                                connection.HostDomain = value;
                            }

                            // The same value is mirrored into the data-entry fields, choosing the
                            // Web variants when the entry has the Web type.
                            if (connection.DataEntry.HasType(DataEntryConnectionType.Web))
                            {
                                connection.DataEntry.WebDomain = value;
                            }
                            else
                            {
                                connection.DataEntry.Domain = value;
                            }
                        }
                        break;
                    case ImportProperty.Group:
                        connection.Group = value;
                        break;
                    case ImportProperty.Name:
                        connection.Name = value;
                        break;
                    case ImportProperty.Password:
                        if (!hasPassword)
                        {
                            hasPassword = !string.IsNullOrEmpty(value);
                            if (isPasswordList)
                            {
                                passwordListItem.Password = value;
                            }
                            else
                            {
                                connection.HostPassword = value;
                            }
                            
                            if (connection.DataEntry.HasType(DataEntryConnectionType.Web))
                            {
                                connection.DataEntry.WebPassword = value;
                            }
                            else
                            {
                                connection.DataEntry.Password = value;
                            }
                        }

                        break;
                    case ImportProperty.Url:
                    case ImportProperty.Host:
                        // Url and Host share one guard, so whichever of them first yields a
                        // non-empty value becomes both Host and, for data entries, the Url.
                        if (!hasHost)
                        {
                            hasHost = !string.IsNullOrEmpty(value);
                            if (isPasswordList)
                            {
                                passwordListItem.Host = value;
                            }
                            else
                            {
                                connection.Host = value;
                            }

                            if (connection.ConnectionType == ConnectionType.DataEntry)
                            {
                                connection.DataEntry.Url = value;
                            }
                        }

                        break;
                    case ImportProperty.Port:
                        // Text that is not an integer leaves portValue at 0, which is then stored
                        // as the port.
                        int.TryParse(value, out var portValue);
                        connection.HostPort = portValue;
                        break;
                    case ImportProperty.UserName:
                        if (!hasUser)
                        {
                            hasUser = !string.IsNullOrEmpty(value);
                            if (isPasswordList)
                            {
                                passwordListItem.User = value;
                            }
                            else
                            {
                                connection.HostUserName = value;
                            }

                            if (connection.DataEntry.HasType(DataEntryConnectionType.Web))
                            {
                                connection.DataEntry.WebUserName = value;
                            }
                            else
                            {
                                connection.DataEntry.UserName = value;
                            }
                        }

                        break;
                    case ImportProperty.MetaData1:
                        connection.MetaInformation.CustomField1Value = value;
                        break;
                    case ImportProperty.MetaData2:
                        connection.MetaInformation.CustomField2Value = value;
                        break;
                    case ImportProperty.MetaData3:
                        connection.MetaInformation.CustomField3Value = value;
                        break;
                    case ImportProperty.MetaData4:
                        connection.MetaInformation.CustomField4Value = value;
                        break;
                    case ImportProperty.MetaData5:
                        connection.MetaInformation.CustomField5Value = value;
                        break;
                    case ImportProperty.Keywords:
                        connection.MetaInformation.Keywords = value;
                        break;
                    // Any other property is set by name: the mapping field without its dollar
                    // signs is the property path. Failures are logged at debug level and only that
                    // mapping is dropped, so one bad field does not fail the row.
                    default:
                        try
                        {
                            if (isDataEntryAlarm)
                            {
                                // Alarm rows send every such field to the alarm item instead of
                                // the connection.
                                BusinessHelper.SetPropertyDirect(dataEntryAlarmValue, string.Empty, importMapping.MappingField.Replace("$", string.Empty), value);
                            }
                            else
                            {
                                if (isDataEntryOther)
                                {
                                    // For Other entries only these two names fill the item; other
                                    // field names are ignored by this switch.
                                    switch (importMapping.MappingField.Replace("$", string.Empty))
                                    {
                                        case "DataEntry.OtherName":
                                            dataEntryOtherValue.Name = value;
                                            break;
                                        case "DataEntry.OtherValue":
                                            dataEntryOtherValue.Value = value;
                                            break;
                                    }
                                }

                                // Rows that are neither alarm nor door code, Other rows included,
                                // reach the else branch, which applies the field to the connection
                                // itself.
                                if (isDataEntryDoorCode)
                                {
                                    BusinessHelper.SetPropertyDirect(dataEntryDoorCodeValue, string.Empty, importMapping.MappingField.Replace("$", string.Empty), value);
                                }
                                else
                                {
                                    BusinessHelper.SetPropertyDirect(connection, string.Empty, importMapping.MappingField.Replace("$", string.Empty), value);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex);
                        }

                        break;
                }
            }

            // A row with no name falls back to the data-entry Url; if that is also empty, the
            // caller skips the row.
            if (string.IsNullOrEmpty(connection.Name)) 
            {
                connection.Name = connection.DataEntry.Url;
            }

            // Each collected item is stored as a one-element array; the Group* methods rely on
            // index 0 holding this row's item when they merge rows.
            if (isPasswordList)
            {
                var list = new List<PasswordListItem>();
                list.Add(passwordListItem);
                connection.Credentials.PasswordList = list.ToArray();
            }

            if (isDataEntryAlarm)
            {
                var list = new List<DataEntryAlarmValue>();
                list.Add(dataEntryAlarmValue);
                connection.DataEntry.Alarms = list.ToArray();
            }

            if (isDataEntryOther)
            {
                var list = new List<DataEntryOtherValue>();
                list.Add(dataEntryOtherValue);
                connection.DataEntry.Others = list.ToArray();
            }

            if (isDataEntryDoorCode)
            {
                var list = new List<DataEntryDoorCodeValue>();
                list.Add(dataEntryDoorCodeValue);
                connection.DataEntry.DoorCodes = list.ToArray();
            }
            return connection;
        }

        /// <summary>
        /// Merges alarm connections that share both Name and Group (compared as exact strings): the
        /// first becomes the kept connection and each later match adds its single alarm. Three rows
        /// named "Office" in group "Site" yield one connection with three alarms. Kept connections
        /// are appended to newConnections in first-seen order.
        /// </summary>
        private static void GroupAlarmCodeConnections(List<Connection> alarmConnections, List<Connection> newConnections)
        {
            var tempConnections = new List<Connection>();
            foreach (var alarmConnection in alarmConnections)
            {
                var existingAlarmConnection = tempConnections.FirstOrDefault(c => c.Name == alarmConnection.Name && c.Group == alarmConnection.Group);
                if (existingAlarmConnection == null)
                {
                    tempConnections.Add(alarmConnection);
                }
                else
                {
                    var list = existingAlarmConnection.DataEntry.Alarms.ToList();
                    list.Add(alarmConnection.DataEntry.Alarms[0]);
                    existingAlarmConnection.DataEntry.Alarms = list.ToArray();
                }
            }

            newConnections.AddRange(tempConnections);
        }

        /// <summary>
        /// Same merge as GroupAlarmCodeConnections, applied to door codes.
        /// </summary>
        private static void GroupDoorCodeConnections(List<Connection> doorCodeConnections, List<Connection> newConnections)
        {
            var tempConnections = new List<Connection>();
            foreach (var doorCodeConnection in doorCodeConnections)
            {
                var existingDoorCodeConnection = tempConnections.FirstOrDefault(c => c.Name == doorCodeConnection.Name && c.Group == doorCodeConnection.Group);
                if (existingDoorCodeConnection == null)
                {
                    tempConnections.Add(doorCodeConnection);
                }
                else
                {
                    var list = existingDoorCodeConnection.DataEntry.DoorCodes.ToList();
                    list.Add(doorCodeConnection.DataEntry.DoorCodes[0]);
                    existingDoorCodeConnection.DataEntry.DoorCodes = list.ToArray();
                }
            }

            newConnections.AddRange(tempConnections);
        }

        /// <summary>
        /// Same merge as GroupAlarmCodeConnections, applied to Other data-entry values.
        /// </summary>
        private static void GroupOtherDataEntryConnections(List<Connection> otherDataEntryConnections, List<Connection> newConnections)
        {
            var tempConnections = new List<Connection>();
            foreach (var otherDataEntryConnection in otherDataEntryConnections)
            {
                var existingOtherDataEntryConnection = tempConnections.FirstOrDefault(c => c.Name == otherDataEntryConnection.Name && c.Group == otherDataEntryConnection.Group);
                if (existingOtherDataEntryConnection == null)
                {
                    tempConnections.Add(otherDataEntryConnection);
                }
                else
                {
                    var list = existingOtherDataEntryConnection.DataEntry.Others.ToList();
                    list.Add(otherDataEntryConnection.DataEntry.Others[0]);
                    existingOtherDataEntryConnection.DataEntry.Others = list.ToArray();
                }
            }

            newConnections.AddRange(tempConnections);
        }

        /// <summary>
        /// Same merge as GroupAlarmCodeConnections, applied to password-list items.
        /// </summary>
        private static void GroupPasswordListConnections(List<Connection> passwordListConnections, List<Connection> newConnections)
        {
            var tempConnections = new List<Connection>();
            foreach (var passwordListConnection in passwordListConnections)
            {
                var existingPasswordListConnection = tempConnections.FirstOrDefault(c => c.Name == passwordListConnection.Name && c.Group == passwordListConnection.Group);
                if (existingPasswordListConnection == null)
                {
                    tempConnections.Add(passwordListConnection);
                }
                else
                {
                    var list = existingPasswordListConnection.Credentials.PasswordList.ToList();
                    list.Add(passwordListConnection.Credentials.PasswordList[0]);
                    existingPasswordListConnection.Credentials.PasswordList = list.ToArray();
                }
            }

            newConnections.AddRange(tempConnections);
        }

        /// <summary>
        /// Reads every record, building connections, tracking line numbers for skipped and failed
        /// rows, and merging list-style connections before returning the result.
        /// </summary>
        private static CsvImportResult Import(CsvReader reader, CsvImportSettings settings)
        {
            var lineIndex = 0;
            var skippedLines = new List<int>();
            var errorLines = new List<int>();
            var connections = new List<Connection>();
            var passwordListConnections = new List<Connection>();
            var alarmConnections = new List<Connection>();
            var otherDataEntryConnections = new List<Connection>();
            var doorCodeConnections = new List<Connection>();

            // The group selected in the main form is read once and becomes the parent of every
            // imported group.
            var currentGroup = UIManager.FrmMain.CurrentGroup;
            var headers = new string[] { };

            // The header record is consumed first and counted as a line, so data line numbers stay
            // aligned with the source.
            if (reader.Configuration.HasHeaderRecord)
            {
                reader.Read();
                reader.ReadHeader();
                lineIndex++;
                headers = reader.Context.HeaderRecord;
            }

            var isBadRow = false;
            // CsvHelper calls this while parsing a malformed field; the flag is checked after Read
            // returns, so the row just read is skipped and the flag reset.
            reader.Configuration.BadDataFound = (context) =>
            {
                isBadRow = true;
            };
            var parsed = 0;
            while (reader.Read())
            {
                lineIndex++;
                if (isBadRow)
                {
                    isBadRow = false;
                    skippedLines.Add(lineIndex);
                    continue;
                }

                try
                {
                    parsed++;
                    // Without a header, names col1..colN are generated from the first data row's
                    // width and reused for all later rows, so cells beyond that width cannot be
                    // referenced.
                    if (headers.Length == 0)
                    {
                        headers = new string[reader.Context.Record.Length];
                        for (int i = 0; i < reader.Context.Record.Length; i++)
                        {
                            headers[i] = $"col{i + 1}";
                        }
                    }

                    var connection = CreateConnection(reader.Context.Record, headers, settings);
                    // Rows that produced no connection or no name are skipped rather than counted
                    // as errors.
                    if (connection == null || string.IsNullOrWhiteSpace(connection.Name))
                    {
                        skippedLines.Add(lineIndex);
                        continue;
                    }
                    // The row's own group is combined under the current group.
                    connection.Group = FileUtils.Combine(currentGroup, connection.Group);
                    
                    // Rows are bucketed by what they carry: password-list items, or data entries
                    // whose first type info is Alarm, DoorEntryCode or Other; the rest are kept as
                    // they are.
                    if (connection.ConnectionType == ConnectionType.CredentialResolver && connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordList)
                    {
                        passwordListConnections.Add(connection);
                    }
                    else if (connection.ConnectionType == ConnectionType.DataEntry && connection.DataEntry.ConnectionTypeInfos[0]?.DataEntryConnectionType == DataEntryConnectionType.Alarm)
                    {
                        alarmConnections.Add(connection);
                    }
                    else if (connection.ConnectionType == ConnectionType.DataEntry && connection.DataEntry.ConnectionTypeInfos[0]?.DataEntryConnectionType == DataEntryConnectionType.DoorEntryCode)
                    {
                        doorCodeConnections.Add(connection);
                    }
                    else if (connection.ConnectionType == ConnectionType.DataEntry && connection.DataEntry.ConnectionTypeInfos[0]?.DataEntryConnectionType == DataEntryConnectionType.Other)
                    {
                        otherDataEntryConnections.Add(connection);
                    }
                    else
                    {
                        connections.Add(connection);
                    }
                }
                catch (Exception exception)
                {
                    // Any exception while building a row is logged and its line recorded, and the
                    // loop moves to the next record.
                    LogManager.LogDebug(exception);
                    errorLines.Add(lineIndex);
                }
            }

            // Merged connections are appended after the ordinary ones in this order: password
            // lists, alarms, others, door codes.
            GroupPasswordListConnections(passwordListConnections, connections);
            GroupAlarmCodeConnections(alarmConnections, connections);
            GroupOtherDataEntryConnections(otherDataEntryConnections, connections);
            GroupDoorCodeConnections(doorCodeConnections, connections);
            return new CsvImportResult
            {
                Connections = connections.ToArray(),
                SkippedLines = skippedLines.ToArray(),
                ErrorLines = errorLines.ToArray(),
                ParseCount = parsed
            };
        }

        /// <summary>
        /// Expands every $name$ token in the mapping's field with the cell at that header's index,
        /// leaving the rest of the text intact. For headers ["Host","Port"], data ["srv","3389"]
        /// and field "$host$:$Port$", the result is "srv:3389". Unknown names and indexes past the
        /// row's end become empty strings.
        /// </summary>
        private static string ResolveVariables(string[] data, string[] headers, CsvImportMapping map)
        {
            // Headers are lowercased so token lookup ignores case; on duplicate headers IndexOf
            // picks the first.
            var headersLower = headers.Select(x => x.ToLower()).ToList();
            var translation = map.MappingField;

            // The lazy pattern pairs dollar signs left to right, so "$a$$b$" yields the tokens
            // "$a$" and "$b$".
            var regex = new Regex(@"\$(.*?)\$");
            var matches = regex.Matches(map.MappingField);
            for (var i = 0; i < matches.Count; i++)
            {
                var match = matches[i].Value;

                var data_index = headersLower.IndexOf(match.Trim('$').ToLower());
                var value = data_index >= 0 && data_index < data.Length ? data[data_index] : string.Empty;

                // Every occurrence of the token is replaced, ignoring case; dollar signs in the
                // cell are doubled because Regex.Replace treats "$" in a replacement as a
                // substitution marker.
                translation = Regex.Replace(translation, Regex.Escape(match), (value ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
            }

            return translation;
        }
    }
}
