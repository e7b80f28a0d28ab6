/*
 * Base importer that maps CSV rows to Connection objects through a column mapping supplied by a
 * subclass. Import builds one connection per row, either as a credential or as a password,
 * software or generic data entry. ImportPasswordList instead merges rows that share a group and
 * name into one credential holding a password list. Subclasses choose the mapping in GetMapping,
 * can reshape rows in TransformCsvFormat and can supply column names in GetDynamicHeader when
 * HasHeader is false. Both import methods reset the three counters at the start, so the counters
 * describe only the latest call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    public abstract class CsvPasswordImporter 
    {
        /// <summary>
        /// Rows whose processing threw; each is logged with its 1-based row number and the loop
        /// carries on.
        /// </summary>
        public int ErrorCount { get; private set; }

        public virtual char EscapeCharacter
        {
            get { return '"'; }
        }

        /// <summary>
        /// When false, the header is replaced by GetDynamicHeader and GetMapping receives null.
        /// </summary>
        public virtual bool HasHeader
        {
            get { return true; }
        }

        /// <summary>
        /// Rows that Import turned into a connection.
        /// </summary>
        public int ParseCount { get; private set; }

        public virtual char Separator
        {
            get { return ','; }
        }

        /// <summary>
        /// Rows dropped for being shorter than the header or having none of their required fields
        /// filled.
        /// </summary>
        public int SkipCount { get; private set; }

        /// <summary>
        /// Finds the first header column equal to tag, with quotes stripped from both and case
        /// ignored, and returns that cell without quotes. A null or empty tag, as for a field a
        /// mapping leaves unset, returns an empty string, and so does a tag that matches no column.
        /// The cell is read by the column's index, so the row needs at least as many values as the
        /// header.
        /// </summary>
        public static string GetData(CsvRow csvRow, string[] header, string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return string.Empty;

            for (int i = 0; i < header.Length; i++)
            {
                if (StringUtils.RemoveQuotes(header[i]).ToUpperInvariant() == StringUtils.RemoveQuotes(tag).ToUpperInvariant())
                {
                    return StringUtils.RemoveQuotes(csvRow.Values[i]);
                }
            }
            return string.Empty;
        }

        public Connection[] Import(string fileName, bool dataEntry, DataEntryConnectionType dataEntryConnectionType)
        {
            // A missing file is reported to the user and yields an empty array rather than an
            // exception.
            if (!File.Exists(fileName))
            {
                UIService.ShowErrorMessage(String.Format(MsgResources.FileNotFound, fileName));
                return new Connection[0];
            }
            var csv = Csv.LoadFromFile(fileName, HasHeader);
            return Import(csv, dataEntry, dataEntryConnectionType);
        }

        public Connection[] Import(Csv csv, bool dataEntry, DataEntryConnectionType dataEntryConnectionType)
        {
            if (csv == null)
            {
                return new Connection[0];
            }
                        
            // Headerless formats get their column names from the subclass before anything reads
            // csv.Header.
            if(!HasHeader)
            {
                csv.SetHeader(GetDynamicHeader());
            }

            if (csv.Rows.Length == 0)
            {
                UIService.ShowErrorMessage(String.Format(MsgResources.UnableToLoadTheData));
                return new Connection[0];
            }

            // headerCandidate stays null when the format has no header or the file's header is
            // empty, so GetMapping must handle null.
            string[] headerCandidate = null;
            if (HasHeader && csv.Header.Length > 0)
            {
                headerCandidate = csv.Header;
            }

            var csvImportMapping = GetMapping(headerCandidate);

            // A null mapping means the subclass refuses the file, and nothing is imported.
            if (csvImportMapping == null)
            {
                return new Connection[0];
            }

            var connections = new List<Connection>();

            ParseCount = 0;
            ErrorCount = 0;
            SkipCount = 0;
            var index = 0;

            foreach (var row in csv.Rows)
            {
                // index counts from 1 and is used only in the error log.
                index++;
                try
                {
                    // The subclass transform runs before the length check, so it may add or
                    // rearrange values to fit the header.
                    var finalRow = TransformCsvFormat(row);

                    // Rows with fewer values than header columns are skipped; extra values are
                    // allowed and ignored.
                    if (finalRow.Values.Length < csv.Header.Length)
                    {
                        SkipCount++;
                        continue;
                    }
                    // Starts as a Tel instance; every branch below overwrites ConnectionType.
                    Connection connection = ConnectionService.CreateConnectionInstance(ConnectionType.Tel, false);
                    connection.Name = GetData(finalRow, csv.Header, csvImportMapping.NameFieldName);
                    connection.Description = GetData(finalRow, csv.Header, csvImportMapping.DescriptionFieldName);
                    // dataEntry selects one of three data entry layouts; otherwise the row becomes
                    // a Credential connection.
                    if (dataEntry)
                    {
                        if (dataEntryConnectionType == DataEntryConnectionType.Password)
                        {
                            connection.ConnectionType = ConnectionType.DataEntry;
                            connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.Password));
                            connection.DataEntry.WebUserName = GetData(finalRow, csv.Header, csvImportMapping.UserNameFieldName);
                            connection.DataEntry.WebDomain = GetData(finalRow, csv.Header, csvImportMapping.DomainFieldName);
                            connection.DataEntry.WebPassword = GetData(finalRow, csv.Header, csvImportMapping.PasswordFieldName);
                            connection.DataEntry.Url = GetData(finalRow, csv.Header, csvImportMapping.UrlFieldName);
                            connection.OpenEmbedded = true;

                            // With no name, the URL is used, so a row holding only a URL still
                            // gets a name.
                            if (string.IsNullOrEmpty(connection.Name))
                            {
                                connection.Name = connection.DataEntry.Url;
                            }

                            // Dropped only when every mapped field, the URL included, is empty.
                            if (string.IsNullOrEmpty(connection.Name) && string.IsNullOrEmpty(connection.Description) && string.IsNullOrEmpty(connection.DataEntry.WebUserName) && string.IsNullOrEmpty(connection.DataEntry.WebDomain) && string.IsNullOrEmpty(connection.DataEntry.WebPassword) && string.IsNullOrEmpty(connection.DataEntry.Url))
                            {
                                SkipCount++;
                                continue;
                            }
                        }
                        else if (dataEntryConnectionType == DataEntryConnectionType.Software)
                        {
                            // The software layout reuses the mapping: the name column gives the
                            // software, the URL column the version, the user column the user and
                            // the password column the serials.
                            connection.DataEntry.Software = GetData(finalRow, csv.Header, csvImportMapping.NameFieldName);
                            connection.DataEntry.SoftwareVersion = GetData(finalRow, csv.Header, csvImportMapping.UrlFieldName);
                            connection.DataEntry.SoftwareUserName = GetData(finalRow, csv.Header, csvImportMapping.UserNameFieldName);
                            connection.DataEntry.SoftwareSerials = GetData(finalRow, csv.Header, csvImportMapping.PasswordFieldName);

                            // Rows without a software value are skipped before the type and the
                            // Encrypt flag are set.
                            if (string.IsNullOrEmpty(connection.DataEntry.Software))
                            {
                                SkipCount++;
                                continue;
                            }

                            connection.Encrypt = true;
                            connection.ConnectionType = ConnectionType.DataEntry;
                            var tmp = new DataEntryConnectionTypeInfo(DataEntryConnectionType.Software);
                            connection.DataEntry.ConnectionTypes.Add(tmp);
                        }
                        else
                        {
                            // Any other data entry type is imported as Generic, using the plain
                            // UserName, Domain and Password fields instead of the Web ones.
                            connection.ConnectionType = ConnectionType.DataEntry;
                            connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.Generic));
                            connection.DataEntry.UserName = GetData(finalRow, csv.Header, csvImportMapping.UserNameFieldName);
                            connection.DataEntry.Domain = GetData(finalRow, csv.Header, csvImportMapping.DomainFieldName);
                            connection.DataEntry.Password = GetData(finalRow, csv.Header, csvImportMapping.PasswordFieldName);
                            connection.DataEntry.Url = GetData(finalRow, csv.Header, csvImportMapping.UrlFieldName);
                            connection.OpenEmbedded = true;

                            if (string.IsNullOrEmpty(connection.Name))
                            {
                                connection.Name = connection.DataEntry.Url;
                            }

                            if (string.IsNullOrEmpty(connection.Name) && string.IsNullOrEmpty(connection.Description) && string.IsNullOrEmpty(connection.DataEntry.UserName) && string.IsNullOrEmpty(connection.DataEntry.Domain) && string.IsNullOrEmpty(connection.DataEntry.Password) && string.IsNullOrEmpty(connection.DataEntry.Url))
                            {
                                SkipCount++;
                                continue;
                            }
                        }
                    }
                    else
                    {
                        connection.ConnectionType = ConnectionType.Credential;
                        connection.Credentials.UserName = GetData(finalRow, csv.Header, csvImportMapping.UserNameFieldName);
                        connection.Credentials.Domain = GetData(finalRow, csv.Header, csvImportMapping.DomainFieldName);
                        connection.Credentials.Password = GetData(finalRow, csv.Header, csvImportMapping.PasswordFieldName);
                        connection.Url = GetData(finalRow, csv.Header, csvImportMapping.UrlFieldName);

                        if (string.IsNullOrEmpty(connection.Name))
                        {
                            // Credential rows read the name fallback from the Url set above.
                            connection.Name = connection.Url;
                        }

                        // A row is skipped only when all of these fields are empty; Url alone keeps a
                        // credential row through the name fallback above.
                        if (string.IsNullOrEmpty(connection.Name) && string.IsNullOrEmpty(connection.Description) && string.IsNullOrEmpty(connection.Credentials.UserName) && string.IsNullOrEmpty(connection.Credentials.Domain) && string.IsNullOrEmpty(connection.Credentials.Password))
                        {
                            SkipCount++;
                            continue;
                        }
                    }

                    // Set only for kept rows; GetGroup places the value under the main form's
                    // current group.
                    connection.Group = GetGroup(finalRow, csv.Header, csvImportMapping.GroupFieldName);
                    
                    connections.Add(connection);
                    ParseCount++;
                }
                catch (Exception ex)
                {
                    // Any exception marks the row as an error; the partly built connection is
                    // dropped and later rows still run.
                    ErrorCount++;
                    LogManager.LogSilentError(ex);
                    LogManager.LogSilentError("Import error at row " + index);
                }
            }
            return connections.ToArray();
        }

        /// <summary>
        /// Unlike Import, rows are grouped here: each distinct pair of group and name becomes one
        /// Credential connection of type PasswordList, and every row adds one PasswordListItem to
        /// it. For example, rows (G, A), (G, A), (G, B) give two connections, A with two items and
        /// B with one. The group is used as written, not placed under the current group.
        /// </summary>
        public Connection[] ImportPasswordList(Csv csv)
        {
            if(csv == null)
            {
                return new Connection[0];
            }

            if (!HasHeader)
            {
                csv.SetHeader(GetDynamicHeader());
            }

            if(csv.Rows.Length == 0)
            {
                UIManager.ShowErrorMessage(string.Format(MsgResources.UnableToLoadTheData));
                return new Connection[0];
            }

            string[] headerCandidate = null;
            if (HasHeader && csv.Header.Length > 0)
            {
                headerCandidate = csv.Header;
            }

            var csvImportMapping = GetMapping(headerCandidate);

            if (csvImportMapping == null)
            {
                return new Connection[0];
            }

            var connections = new List<Connection>();

            ParseCount = 0;
            ErrorCount = 0;
            SkipCount = 0;
            var index = 0;

            foreach (var row in csv.Rows)
            {
                try
                {
                    index++;
                    var finalRow = TransformCsvFormat(row);

                    if (finalRow.Values.Length < csv.Header.Length)
                    {
                        SkipCount++;
                        continue;
                    }

                    var pwd = new PasswordListItem();
                    // Each item gets a fresh GUID string as its Id.
                    pwd.Id = Guid.NewGuid().ToString();
                    // The URL column is stored as the item's host.
                    pwd.Host = GetData(finalRow, csv.Header, csvImportMapping.UrlFieldName);
                    pwd.User = GetData(finalRow, csv.Header, csvImportMapping.UserNameFieldName);
                    pwd.Domain = GetData(finalRow, csv.Header, csvImportMapping.DomainFieldName);
                    pwd.Password = GetData(finalRow, csv.Header, csvImportMapping.PasswordFieldName);
                    // Descriptions are URL-decoded here, unlike in Import.
                    pwd.Description = HtmlUtils.UrlDecode(GetData(finalRow, csv.Header, csvImportMapping.DescriptionFieldName));
                    var group = GetData(finalRow, csv.Header, csvImportMapping.GroupFieldName);
                    var name = GetData(finalRow, csv.Header, csvImportMapping.NameFieldName);

                    // Matching uses exact, case-sensitive comparison on both group and name.
                    var conn = connections.FirstOrDefault(x => x.Group == group && x.Name == name);

                    if(conn == null)
                    {
                        conn = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                        conn.Credentials.CredentialType = CredentialResolverConnectionType.PasswordList;
                        conn.Name = name;
                        conn.Group = group;
                        connections.Add(conn);
                    }

                    // The item is appended, and the resulting array is stored back on the
                    // credentials.
                    conn.Credentials.PasswordList = ArrayUtils.AddToArray(conn.Credentials.PasswordList, pwd);
                }
                catch (Exception ex)
                {
                    ErrorCount++;
                    LogManager.LogSilentError(ex);
                    LogManager.LogSilentError("Import error at row " + index);
                }
            }
            
            return connections.ToArray();
        }

        /// <summary>
        /// Returns the row unchanged by default; overrides can reshape each row before it is
        /// length-checked and read.
        /// </summary>
        public virtual CsvRow TransformCsvFormat(CsvRow row)
        {
            return row;
        }

        /// <summary>
        /// Column names used when HasHeader is false; the default empty header matches no tag, so
        /// GetData returns empty strings.
        /// </summary>
        protected virtual string[] GetDynamicHeader()
        {
            return new string[0];
        }

        /// <summary>
        /// An unset group field puts the row in the main form's current group, and so does a header
        /// with no matching column. A matching column, compared ignoring case with quotes stripped
        /// from the header only, is combined under that current group.
        /// </summary>
        private static string GetGroup(CsvRow csvRow, string[] header, string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return UIManager.FrmMain.CurrentGroup;

            for (int i = 0; i < header.Length; i++)
            {
                if (StringUtils.RemoveQuotes(header[i]).ToUpperInvariant() == tag.ToUpperInvariant())
                {
                    return FileUtils.Combine(UIManager.FrmMain.CurrentGroup, StringUtils.RemoveQuotes(csvRow.Values[i]));
                }
            }
            return UIManager.FrmMain.CurrentGroup;
        }

        /// <summary>
        /// Returns the column names to read, or null to abort; csvHeader is null when there is no
        /// usable header.
        /// </summary>
        protected abstract CsvImportMapping GetMapping(string[] csvHeader);

        /// <summary>
        /// Names the header column for each field; an unset name makes GetData return an empty
        /// string for that field.
        /// </summary>
        public class CsvImportMapping
        {
            /// <summary>
            /// Leaves GroupFieldName and DomainFieldName null, so rows go to the current group and
            /// domains stay empty.
            /// </summary>
            public CsvImportMapping(string nameFieldName, string urlFieldName, string userNameFieldName, string passwordFieldName, string descriptionFieldName)
            {
                PasswordFieldName = passwordFieldName;
                UserNameFieldName = userNameFieldName;
                NameFieldName = nameFieldName;
                UrlFieldName = urlFieldName;
                DescriptionFieldName = descriptionFieldName;
            }

            public CsvImportMapping(string groupFieldName, string nameFieldName, string urlFieldName, string userNameFieldName, string domainFieldName, string passwordFieldName, string descriptionFieldName)
            {
                DescriptionFieldName = descriptionFieldName;
                NameFieldName = nameFieldName;
                GroupFieldName = groupFieldName;
                PasswordFieldName = passwordFieldName;
                UrlFieldName = urlFieldName;
                UserNameFieldName = userNameFieldName;
                DomainFieldName = domainFieldName;
            }

            public string DescriptionFieldName { get; private set; }
            public string DomainFieldName { get; private set; }
            public string GroupFieldName { get; private set; }
            public string NameFieldName { get; private set; }
            public string PasswordFieldName { get; private set; }
            public string UrlFieldName { get; private set; }
            public string UserNameFieldName { get; private set; }
        }
    }
}
