/*
 * Moves connection entries between the open data source and files or strings in several formats:
 * password-protected CSV, HTML and XML exports, a plain host list, serialized RDM XML that can be
 * encrypted with a master key, .rdp files, and data source definitions. Most exports first pass
 * the selected connections through ActionService.ResolveSensitivesAndPasswords, then build text
 * per connection, write it, and log each exported entry with LogManager. Imports go the other way:
 * dropped or chosen files are split into files whose content is imported and files that become
 * linked entries, each is turned into new Connection objects placed under an optional target
 * group, and the combined list is handed to the UI for selection. RDM content passes through
 * Unprotect, which can prompt for the master key, before it is deserialized, and Protect is its
 * counterpart on export. The only static state is the list of registered import add-ons and a
 * fixed table of importers keyed by file extension.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Core;
using Core.Graphics;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Importers = Daldevel.RemoteDesktopManager.Business.Importers;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public static class ImportExportManager
	{
		/// <summary>
		/// Filled only by RegisterAddOn and read through ImportAddOns, which hands out a copied
		/// array so callers cannot change the registered list. No duplicate check is made, so an
		/// add-on registered twice is listed twice.
		/// </summary>
		private static readonly List<ISessionImportAddOn> sessionImportAddOns = new List<ISessionImportAddOn>();

		/// <summary>
		/// List of Import AddOns registered.
		/// </summary>
		public static ISessionImportAddOn[] ImportAddOns => sessionImportAddOns.ToArray();

	    /// <summary>
	    /// Appends one element followed by a newline. With ignoreIfEmpty, a null or empty value
	    /// writes nothing at all, so optional fields such as Group leave no empty element in the
	    /// XML export.
	    /// </summary>
	    public static void AddXmlNode(StringBuilder xml, string name, string value, bool ignoreIfEmpty = false)
		{
			if (ignoreIfEmpty && string.IsNullOrEmpty(value))
			{
				return;
			}

			xml.AppendLine(GetXmlNode(name, value));
		}

		public static string ExistList(string computer, string ip)
		{
			var nameList = new List<string>();

            foreach (Connection connection in ConnectionManager.Connections)
			{
				if (!string.IsNullOrEmpty(ip) && StringUtils.AreCaseInsensitiveEquals(connection.Host, ip))
				{
					nameList.Add(connection.Name);
				}
				else if (!string.IsNullOrEmpty(computer) && StringUtils.AreCaseInsensitiveEquals(connection.Host, computer))
				{
					nameList.Add(connection.Name);
				}
			}

			return nameList.Count == 0 ? string.Empty : string.Join(", ", nameList.ToArray());
		}


		/// <summary>
		/// Export connections to a csv file protected by a password
		/// </summary>
		public static void ExportConnectionToCsvFile(IEnumerable<Connection> connections, string fileName, string password)
		{
			// Without export permission the method returns silently, while a missing password
			// shows a validation message; in both cases no file is written.
			if (!SecurityManager.CanExport)
			{
				return;
			}

			if (string.IsNullOrEmpty(password))
			{
				UIService.ShowValidationMessage(MsgResources.ThePasswordIsRequired);
				return;
			}

			var csv = new Csv();

			// Columns 0 to 7 are fixed and filled by index in the row loop below. Descriptor
			// columns are appended after them in the order they are first met, and WebUrl is
			// always appended last.
			var mappings = new List<string>();
			mappings.Add("ConnectionType");
			mappings.Add("ConnectionSubType");
			mappings.Add("SubMode");
			mappings.Add("Name");
			mappings.Add("Group");
			mappings.Add("Description");
			mappings.Add("Expiration");
			mappings.Add("Parent");

			// Each map keeps, per descriptor, the longest column array any connection produced.
			// The row loop maps values through that stored array, so a connection whose descriptor
			// reports more columns is not cut short by an earlier one that reported fewer.
			var dataEntryConnectionTypeDescriptors = new Dictionary<DataEntryConnectionTypeDescriptor, string[]>();
			var credentialConnectionTypeDescriptors = new Dictionary<CredentialResolverConnectionTypeDescriptor, string[]>();
			var connectionTypeDescriptors = new Dictionary<ConnectionTypeDescriptor, string[]>();

			//The web login require a lot of specific parameters we don't care about it.
			connections = connections.Where(c => c.ConnectionType != ConnectionType.WebLogin).ToList();

			// Flattens one level: each selected connection is followed by its direct children, so
			// children get rows of their own. Children of children are not walked.
			var allConnections = new List<Connection>();

			connections.ForEach(c =>
			{
				allConnections.Add(c);
				if (c.Children != null)
				{
					foreach (Connection child in c.Children)
					{
						allConnections.Add(child);
					}
				}
			});

			connections = allConnections.ToList();

			// Runs on the flattened list, so children are resolved too before descriptors read
			// their values.
			ActionService.ResolveSensitivesAndPasswords(connections.ToArray());

			// First pass: collects the complete column set before any row exists, because each
			// CsvRow is sized to mappings.Count when it is created and cannot take columns added
			// later.
			connections.ForEach(c =>
			{
				if (c.ConnectionType == ConnectionType.DataEntry)
				{
					// Url is added only once, however many data entries follow.
					if (!mappings.Contains("Url"))
					{
						mappings.Add("Url");
					}

					// A data entry can carry several connection types, and each one contributes
					// its own descriptor's columns.
					c.DataEntry.ConnectionTypes.ForEach(connectionTypeInfo =>
					{
						var descriptor = DataEntryConnectionTypeManager.Find(connectionTypeInfo.DataEntryConnectionType, connectionTypeInfo.SubConnectionType);

						if (descriptor != null)
						{
							var columns = descriptor.GetCsvColumns(c);

							if (!dataEntryConnectionTypeDescriptors.Keys.Contains(descriptor))
							{
								dataEntryConnectionTypeDescriptors.Add(descriptor, columns);
							}
							else
							{
								// A null array never replaces the stored one, and an array of
								// equal length leaves the first one in place.
								if (columns != null && columns.Length > dataEntryConnectionTypeDescriptors[descriptor].Length)
								{
									dataEntryConnectionTypeDescriptors[descriptor] = columns;
								}
							}

							AddColumns(columns, mappings);
						}
					});
				}
				else if (c.ConnectionType == ConnectionType.Credential)
				{
					var descriptor = CredentialTypeManager.Find(c);

					if (descriptor != null)
					{
						var columns = descriptor.GetCsvColumns(c);

						if (!credentialConnectionTypeDescriptors.Keys.Contains(descriptor))
						{
							credentialConnectionTypeDescriptors.Add(descriptor, columns);
						}
						else
						{
							if (columns != null && columns.Length > credentialConnectionTypeDescriptors[descriptor].Length)
							{
								credentialConnectionTypeDescriptors[descriptor] = columns;
							}
						}

						AddColumns(columns, mappings);
					}
				}
				else
				{
					var descriptor = ConnectionTypeManager.Find(c.ConnectionType, c.ConnectionSubType);

					if (descriptor != null)
					{
						var columns = descriptor.GetCsvColumns(c);
						if (!connectionTypeDescriptors.Keys.Contains(descriptor))
						{
							connectionTypeDescriptors.Add(descriptor, columns);
						}
						else
						{
							if (columns != null && columns.Length > connectionTypeDescriptors[descriptor].Length)
							{
								connectionTypeDescriptors[descriptor] = columns;
							}
						}

						AddColumns(columns, mappings);
					}
				}
			});

			// Appended after every descriptor column so it is the last column; the row loop
			// addresses it as row.Values.Length - 1.
			mappings.Add("WebUrl");

			connections.ForEach(c =>
			{
				//If we have a credential with multiple passwords, multiple rows for the same connection will be generated. (One per password)
				int rowCount = GetCsvRowCount(c);

				// A credential whose descriptor cannot be found gets a row count of 0 and so
				// produces no rows. The index i is later passed to the credential descriptor to
				// choose the value for this row.
				for (int i = 0; i < rowCount; i++)
				{
					// Variables are applied before any field is read, so name, group and
					// descriptor values are written expanded.
					c = VariableManager.ApplyVariables(false, false, c);

					// The row joins the CSV before it is filled; columns this connection does not
					// use stay as the row created them.
					var row = new CsvRow(mappings.Count);
					csv.AddRow(row);

					row.SetValue(0, ConnectionTypeManager.GetTypeName(c));
					row.SetValue(1, c.ConnectionSubType);
					row.SetValue(2, c.SubMode.ToString(CultureInfo.InvariantCulture));
					row.SetValue(3, c.Name);
					row.SetValue(4, c.Group);

					// Group and credential entries get no WebUrl; every other entry gets a URI
					// generated for the Credential protocol-handler action.
					if (!ConnectionDefinitionManager.IsGroupType(c, false) && !ConnectionDefinitionManager.IsCredentialType(c, false))
					{
						row.SetValue(row.Values.Length - 1, ProtocolHandlerManager.GenerateUri(c, ProtocolHandlerAction.Credential));
					}

					// Column 5 holds the description in whichever form the entry uses; a mode
					// other than these three leaves it untouched.
					switch (c.DescriptionMode)
					{
						case DescriptionMode.Text:
							row.SetValue(5, c.Description);
							break;
						case DescriptionMode.Rtf:
							// Rich text is converted to plain text so the cell holds no RTF
							// markup.
							string desc = RtfHelper.ToText(c.DescriptionRtf);
							row.SetValue(5, desc);
							break;
						case DescriptionMode.Url:
							row.SetValue(5, c.DescriptionUrlFormatted);
							break;
					}

					if(c.MetaInformation.Expiration.HasValue)
					{
						// The date text uses the format returned by
						// FormatManager.GetDateFormat(false); an entry without expiration gets an
						// empty cell.
						row.SetValue(6, c.MetaInformation.Expiration.GetValueOrDefault().ToString(FormatManager.GetDateFormat(false)));
					}
					else
					{
						row.SetValue(6, string.Empty);
					}

					// Column 7 carries the parent's name, which is how the child rows added by the
					// flattening step refer back to their parent.
					if (c.Parent != null)
					{
						row.SetValue(7, c.Parent.Name);
					}
					else
					{
						row.SetValue(7, string.Empty);
					}

					if (c.ConnectionType == ConnectionType.DataEntry)
					{
						// A local copy is captured by the lambda, since c itself is reassigned on
						// every row.
						var currentC = c;
						c.DataEntry.ConnectionTypes.ForEach(connectionType =>
						{
							// Runs once per connection type and writes the same Url each time.
							row.SetValue(8, currentC.DataEntry.Url);
							var descriptor = DataEntryConnectionTypeManager.Find(connectionType.DataEntryConnectionType, connectionType.SubConnectionType);

							if (descriptor != null)
							{
								var values = descriptor.GetCsvValues(currentC);

								if (values == null)
								{
									return;
								}

								// The descriptor is the same key the first pass stored, so values
								// are placed by the longest column list recorded for it.
								AssignColumnValues(dataEntryConnectionTypeDescriptors[descriptor], mappings, values, row);
							}
						});
					}
					else if (c.ConnectionType == ConnectionType.Credential)
					{
						var descriptor = CredentialTypeManager.Find(c);

						if (descriptor != null)
						{
							// The descriptor receives reveal as false when password revealing is
							// disabled globally or not allowed for this entry.
							bool reveal = !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(c, false);
							// Row index i picks which of the credential's values goes into this
							// row, matching the count GetCsvRowCount returned.
							var values = descriptor.GetCsvValues(c, reveal, i);

							if (values == null)
							{
								return;
							}

							AssignColumnValues(credentialConnectionTypeDescriptors[descriptor], mappings, values, row);
						}
					}
					else
					{
						var descriptor = ConnectionTypeManager.Find(c.ConnectionType, c.ConnectionSubType);

						if (descriptor != null)
						{
							bool reveal = !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(c, false);
							var values = descriptor.GetCsvValues(c, reveal);

							if (values == null)
							{
								return;
							}

							AssignColumnValues(connectionTypeDescriptors[descriptor], mappings, values, row);
						}
					}
				}
			});

			// The header is built from the same mappings list that sized every row, so header
			// names and cells line up by index.
			csv.SetHeader(mappings.ToArray());

			var csvContent = csv.ToString();

			// The CSV becomes one entry in a password-protected zip written at fileName; for
			// example a fileName of export.zip gives an entry named export.csv.
			string filename = Path.ChangeExtension(Path.GetFileName(fileName), ".csv");
			Business.ZipHelper.CreateZipFileFromString(fileName, filename, csvContent, password);

			// Every flattened connection, children included, is logged as exported in CSV format.
			connections.ForEach(c => LogManager.LogConnectionExported(c, LogConnectionExportedFormat.Csv));
		}

		/// <summary>
		/// Merges column names into mappings in their given order and skips names already present,
		/// so two descriptors that both report the same column name share one column. A null array
		/// adds nothing.
		/// </summary>
		private static void AddColumns(IEnumerable<string> columns, List<string> mappings)
		{
			if (columns != null)
			{
				columns.ForEach(col =>
				{
					if (!mappings.Contains(col))
					{
						mappings.Add(col);
					}
				});
			}
		}


		/// <summary>
		/// Places each value at the header position of its column name. For example columns
		/// ["Host", "Port"] with Host at index 9 and Port at 12 and values ["srv", "3389"] set cell
		/// 9 to "srv" and cell 12 to "3389". A name not in mappings is skipped, and a values array
		/// shorter than columns leaves the remaining cells unset.
		/// </summary>
		private static void AssignColumnValues(string[] columns, List<string> mappings, string[] values, CsvRow csvRow)
		{
			if (columns == null)
			{
				return;
			}

			for (int i = 0; i < columns.Length; i++)
			{
				int idx = mappings.IndexOf(columns[i]);
				if (idx != -1)
				{
					if (values.Length > i)
					{
						csvRow.SetValue(idx, values[i]);
					}
				}
			}
		}

		/// <summary>
		/// Export connections to an html file protected by a password
		/// </summary>
		public static void ExportConnectionToHtmlFile(Connection[] connections, string fileName, string password, bool includeConnectionPassword = true)
		{
			// No permission or a null array returns silently; an empty password shows a validation
			// message instead.
			if (!SecurityManager.CanExport)
			{
				return;
			}

			if (connections == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(password))
			{
				UIService.ShowValidationMessage(MsgResources.ThePasswordIsRequired);
				return;
			}

			ActionService.ResolveSensitivesAndPasswords(connections);

			var parameters = new HtmlExportParameters();

			// The export password goes over as a SecureString; whether the entries' own passwords
			// are included is a separate switch.
			parameters.Password = password.ToSecureString();
			parameters.IncludeConnectionPassword = includeConnectionPassword;

			// The file name without path or extension is passed to HtmlExportManager.Export
			// together with the connections and parameters.
			string content = HtmlExportManager.Export(connections.ToList(), Path.GetFileNameWithoutExtension(fileName), parameters);

			// The returned HTML is written directly at fileName, without the zip step the CSV and
			// XML exports use.
			File.WriteAllText(fileName, content);

			connections.ForEach(c => LogManager.LogConnectionExported(c, LogConnectionExportedFormat.Html));
		}

		// Export selected connection to a xml encrypt file.
		public static void ExportConnectionToXmlFile(Connection[] connections, string fileName, string password)
		{
			if (!SecurityManager.CanExport)
			{
				return;
			}

			if (connections == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(password))
			{
				UIService.ShowValidationMessage(MsgResources.ThePasswordIsRequired);
				return;
			}

			// The document is assembled as text first and parsed by XmlDocument afterwards, so a
			// fragment that is not well-formed makes LoadXml throw before any file is written.
			var xml = new StringBuilder();
			xml.AppendLine("<?xml version='1.0' encoding='UTF-8'?>");
			xml.AppendLine("<Connections>");

			//The web login require a lot of specific parameters we don't care about it.
			connections.Where(c => c.ConnectionType != ConnectionType.WebLogin).ForEach(c =>
			{
				// Variables are expanded before reading fields, and each connection's element is
				// named after its ConnectionType enum value, with a matching closing tag at the
				// end of the lambda.
				c = VariableManager.ApplyVariables(false, false, c);
				string con = c.ConnectionType.ToString();
				xml.AppendLine(string.Format("<{0}>", con));

				xml.Append(GetXmlNode("Type", ConnectionTypeManager.GetTypeName(c)));
				xml.Append(GetXmlNode("Name", c.Name));
				// Group is omitted when empty, while Type and Name are always written.
				AddXmlNode(xml, "Group", c.Group, true);

				// Expiration appears only when set, in the format from
				// FormatManager.GetDateFormat(false).
				if (c.MetaInformation.Expiration.HasValue)
				{
					xml.Append(GetXmlNode("Expiration", c.MetaInformation.Expiration.GetValueOrDefault().ToString(FormatManager.GetDateFormat(false))));
				}

				switch (c.DescriptionMode)
				{
					case DescriptionMode.Text:
						xml.Append(GetXmlNode("Description", c.Description));
						break;
					case DescriptionMode.Rtf:
						string desc = RtfHelper.ToText(c.DescriptionRtf);
						xml.Append(GetXmlNode("Description", desc));
						break;
					case DescriptionMode.Url:
						xml.Append(GetXmlNode("Description", c.DescriptionUrlFormatted));
						break;
				}

				// Data entries write their Url and then one fragment per connection type; other
				// entries write their descriptor's fragment, with passwords only when revealing is
				// allowed for them. An entry whose descriptor is not found gets only the common
				// fields.
				if (c.ConnectionType == ConnectionType.DataEntry)
				{
					AddXmlNode(xml, "Url", c.DataEntry.Url, true);
					c.DataEntry.ConnectionTypes.ForEach(connectionTypeInfo =>
					{
						var descriptor = DataEntryConnectionTypeManager.Find(connectionTypeInfo.DataEntryConnectionType, connectionTypeInfo.SubConnectionType);
						xml.AppendLine(descriptor.ExportToXml(c));
					});
				}
				else
				{
					var descriptor = ConnectionTypeManager.Find(c.ConnectionType, c.ConnectionSubType);

					if (descriptor != null)
					{
						bool reveal = !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(c, false);
						xml.AppendLine(descriptor.ExportToXml(c, reveal));
					}
				}

				xml.AppendLine(string.Format("</{0}>", con));
			});

			xml.AppendLine("</Connections>");

			// Loading the text into XmlDocument and saving it through a StringWriter rewrites it
			// with the XML writer before it is zipped.
			var doc = new XmlDocument();

			doc.LoadXml(xml.ToString());

			// Path.ChangeExtension adds the dot itself, so a fileName of export.zip gives a zip
			// entry named export.xml.
			string filename = Path.ChangeExtension(Path.GetFileName(fileName), "xml");

			using (var sw = new StringWriter())
			{
				doc.Save(sw);
				Business.ZipHelper.CreateZipFileFromString(fileName, filename, sw.GetStringBuilder().ToString(), password);
			}

			// Logging iterates the passed array rather than the filtered sequence.
			connections.ForEach(c => LogManager.LogConnectionExported(c, LogConnectionExportedFormat.Xml));
		}

		public static void ExportDataSource(string fileName, BaseConnectionDataSource dataSource)
		{
			// Nothing happens for a null data source or an empty file name.
			if ((dataSource == null) || string.IsNullOrEmpty(fileName))
			{
				return;
			}

			// VersionStamp and Yubikey are blanked on the passed object itself before it is
			// serialized, so the caller's instance keeps the empty values afterwards.
			dataSource.VersionStamp = string.Empty;
			dataSource.Yubikey = string.Empty;

			// The data source is wrapped in a DataSourceExporter, the same type ImportDataSource
			// deserializes.
			var dataSourceExporter = new DataSourceExporter();
		    dataSourceExporter.DataSourceList.Add(dataSource);

			SerializationManager.SaveObjectToFile(fileName, dataSourceExporter);
		}

		// Export selected connection to a txt file with Host, Port, Name and Description.
		public static void ExportToCsvFile(string fileName, Connection[] connections, bool includeDetails)
		{
			// Collects one CSV line per host. The header row is written only when details are
			// requested, so the plain list has no header.
			var xml = new StringBuilder();

			if (includeDetails)
			{
				string headerRow = Csv.WriteCsvItems(new[] { "Host", "Port", "Description", "Display Name", "Group", "Security Group" });

				xml.AppendLine(headerRow);
			}

            // Security group names are looked up against this set, so it is loaded only when the
            // detail columns are written.
            Business.Entities.GroupInfoEntity[] groupInfos = null;
            if (includeDetails)
			{
				groupInfos = GroupInfoManager.GetAllGroupInfos();
			}

			ActionService.ResolveSensitivesAndPasswords(connections);

			foreach (Connection connection in connections)
			{
				// Entries without a host produce no line, in either mode.
				if (!string.IsNullOrEmpty(connection.Host))
				{
					string row;

					if (includeDetails)
					{
						// A port of zero or less becomes an empty cell: 3389 stays "3389", 0
						// becomes "". Host and description are expanded with the entry's
						// variables.
						string port = ((connection.HostPort > 0) ? connection.HostPort.ToString(CultureInfo.InvariantCulture) : string.Empty);
						row = Csv.WriteCsvItems(new[] { VariableManager.FormatAddhoc(connection.Host, false, connection), port, VariableManager.FormatAddhoc(connection.Description, false, connection), connection.NameFormatted, connection.Group, SecurityManager.GetSecurityGroupName(connection.SecurityGroup, groupInfos) });
					}
					else
					{
						// Without details each line holds only the host, with variables expanded.
						row = Csv.WriteCsvItem(VariableManager.FormatAddhoc(connection.Host, false, connection));
					}

					xml.AppendLine(row);
				}
			}

			// A write failure is logged and reported to the user. Exports are logged only after
			// the file was written.
			try
			{
				File.WriteAllText(fileName, xml.ToString());

				connections.ForEach(c => LogManager.LogConnectionExported(c, LogConnectionExportedFormat.Csv));
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				UIService.ShowErrorMessage(MsgResources.UnableToExportHostList);
			}
		}

		/// <summary>
		/// Serializes connections to a RDM file and returns it as a string
		/// </summary>
		public static string ExportToRDMString(Connection[] connections, bool includeCredentials, bool logExport, bool includeRelated, SecureString masterKey = null, bool removeAllGroups = false, bool includeSecurityGroups = false, bool excludeShortcuts = false, bool showWaitProgress = true)
		{
			// Returns null for a null or empty array before any progress indicator is shown.
			if (ArrayUtils.IsNullOrEmpty(connections) || connections.Length == 0)
			{
				return null;
			}

			// Progress is shown only on request, but once the try is entered the finally block
			// hides it on every exit.
			if (showWaitProgress)
			{
				UIService.ShowWaitProgress(MsgResources.Exporting);
			}

			var newConnections = new List<Connection>();
			var children = new List<Connection>();

			// Sensitive values and passwords are resolved on the originals before they are cloned.
			ActionService.ResolveSensitivesAndPasswords(connections);

			try
			{
				foreach (Connection connection in connections)
				{
					// Duplicate IDs in the input are exported once, from their first occurrence.
					if (!newConnections.Exists(i => i.ID == connection.ID))
					{
						var clonedConnection = connection.Clone(true, true);
						// The clone takes the source ID so the export keeps the original
						// identifiers, which the duplicate check above and
						// ExportRelatedConnections compare against.
						clonedConnection.ID = connection.ID;

						if (includeSecurityGroups)
						{
							// With security groups requested, the clone is set to serialize with
							// IncludeCommonFields.
							clonedConnection.SerializationMode = SerializationMode.IncludeCommonFields;
						}

						if (!includeCredentials)
						{
							// Credentials and password history are cleared on the clone and its
							// direct children.
							ClearCredentials(clonedConnection);
						}

						// Removes shortcut groups: the ';'-separated group list is reduced to the
						// main group. For example "Servers;Shortcuts" with GroupMain "Servers"
						// becomes "Servers". When the main group is not in the list, nothing
						// remains and the group is left unchanged.
						if (excludeShortcuts && !string.IsNullOrEmpty(connection.Group))
						{
							var groups = connection.Group.Split(';').ToList();

							groups.RemoveAll(x => x != connection.GroupMain);

							if (groups.Count == 1)
							{
								clonedConnection.Group = groups[0];
							}
						}

						newConnections.Add(clonedConnection);

						// Children are cloned into a separate list, deduplicated by ID across all
						// parents.
						foreach (Connection connectionChild in connection.Children)
						{
							if (!children.Exists(i => i.ID == connectionChild.ID))
							{
								clonedConnection = connectionChild.Clone(false, true);
								children.Add(clonedConnection);
							}
						}
					}
				}

				// Related entries are appended to the same list after the main loop, so the group
				// removal below applies to them as well.
				if (includeRelated)
				{
					ExportRelatedConnections(newConnections, children, includeCredentials);
				}

				if (removeAllGroups)
				{
					// Walks backwards so RemoveAt does not shift entries still to be visited.
					// Group entries are dropped and every other entry loses its group path,
					// flattening the export.
					for (int i = newConnections.Count - 1; i >= 0; i--)
					{
						if (newConnections[i].ConnectionType == ConnectionType.Group)
						{
							newConnections.RemoveAt(i);
						}
						else
						{
							newConnections[i].Group = string.Empty;
						}
					}
				}

				if (logExport)
				{
					// The original connections are logged, not the clones, and only when logExport
					// is set.
					connections.ForEach(c => LogManager.LogConnectionExported(c, LogConnectionExportedFormat.Rdm));
				}

				// Serialized, and encrypted when a master key is supplied.
				return Protect(newConnections.ToArray(), masterKey);
			}
			finally
			{
				UIService.HideWaitProgress();
			}
		}

		public static void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool logExport, bool includeRelated, SecureString masterKey = null, bool removeAllGroups = false, bool includeSecurityGroups = false, bool excludeShortcuts = false)
		{
			// Nothing is written for no connections or no file name, or when the export string
			// comes back null or empty.
			if (ArrayUtils.IsNullOrEmpty(connections) || connections.Length == 0 || string.IsNullOrEmpty(fileName))
			{
				return;
			}

			try
			{
				UIService.ShowWaitProgress(MsgResources.Exporting);

				string xml = ExportToRDMString(connections, includeCredentials, logExport, includeRelated, masterKey, removeAllGroups, includeSecurityGroups, excludeShortcuts);

				if (string.IsNullOrEmpty(xml))
				{
					return;
				}

				File.WriteAllText(fileName, xml);
			}
			finally
			{
				UIService.HideWaitProgress();
			}
		}
		// Export selected connection to a RDP file.
		public static void ExportToRDPFile(Connection connection, string fileName, OpenConnectionMode openConnectionMode)
		{
			// Written as UTF-16 (Encoding.Unicode) at the full path FileManager resolves.
			string rdpStr = WriteToRDP(connection, openConnectionMode);

			FileManager.WriteAllText(FileManager.GetFullPath(fileName), rdpStr, Encoding.Unicode);
		}

		public static string GetCurrentGroupUserChoice()
		{
			// Returns the main window's current group only when one is set and the user confirms;
			// otherwise null, which GetConnectionFiles treats as no target group, so groups from
			// the files are kept.
			if (!string.IsNullOrEmpty(UIService.FrmMain.CurrentGroup))
			{
				if (UIService.ShowConfirmationMessage(MsgResources.DoYouWantToImportTheSessionInTheCurrentGroup + Environment.NewLine + UIService.FrmMain.CurrentGroup, messageBoxIcon: MessageBoxIcon.Question))
				{
					return UIService.FrmMain.CurrentGroup;
				}
			}

			return null;
		}

		public static string GetXmlNode(string name, string value)
		{
			// The element name is passed through XmlConvert.EncodeName, so "Display Name" becomes
			// Display_x0020_Name, and the value is escaped. No newline is added, unlike
			// AddXmlNode.
			return string.Format("<{0}>{1}</{0}>", XmlConvert.EncodeName(name), value.XmlEncode());
		}

		public static Connection GetVPNConnectionFromRDMFile(string fileName)
		{
			// An encrypted file prompts for its key here. The result is the first VPN entry, or
			// null when the file could not be read or holds none.
			var connections = ReadConnectionsFromRDMFile(fileName);
			if (connections == null)
			{
				return null;
			}

			return connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.VPN);
		}

		/// <summary>
		/// Retrieves the datasource from a file.
		/// If file is invalid or empty, return null
		/// </summary>
		public static BaseConnectionDataSource[] ImportDataSource(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return null;
			}

			if (!File.Exists(fileName))
			{
				return null;
			}

			// The full path is resolved only after the existence check.
			fileName = FileManager.GetFullPath(fileName);

			DataSourceExporter dataSourceExporter = null;

			try
			{
			    dataSourceExporter = (DataSourceExporter)SerializationManager.LoadObjectFromFile(fileName, typeof(DataSourceExporter));
			}
			catch (Exception ex)
			{
				// A load failure is logged and reported, and the method then returns null.
				LogManager.LogSilentError(ex, true);

				UIService.ShowErrorMessage(string.Format(MsgResources.UnableToImportTheFileX, Path.GetFileName(fileName)));
			}

			return dataSourceExporter == null ? null : dataSourceExporter.DataSources;
		}

		/// <summary>
		/// Read the content of the dropped files and add it to the current connection
		/// </summary>
		public static void ImportDropppedFiles(object sender, Gtk.DragDataReceivedArgs args)
		{
			UIService.ShowWaitProgress(MsgResources.Importing);

			// The drop data is URL-decoded UTF-8 text with one URI per line. The piece after the
			// last newline is not taken as a file.
			string receivedString = System.Web.HttpUtility.UrlDecode(Encoding.UTF8.GetString(args.SelectionData.Data));
			var fileStrings = receivedString.Split('\n');
			var files = new string[fileStrings.Length - 1];

			for (int i = 0; i < (fileStrings.Length - 1); i++)
			{
				var str = fileStrings[i];
				files[i] = str.Remove(str.IndexOf("file://", StringComparison.Ordinal), "file://".Length).TrimEnd('\r');
			}

			// Attachment files go to the focused connection when attachments are supported. Any
			// other drop goes through the import-or-link flow under a group the user may confirm,
			// followed by a view refresh.
			if (AttachmentManager.IsAttachmentFiles(files))
			{
				if (!AttachmentManager.IsSupported)
				{
					UIService.HideWaitProgress();
					return;
				}

				AttachmentManager.AddAttachment(UIService.FrmMain.CurrentFocusedConnection, files);
				UIService.HideWaitProgress();
			}
			else
			{
				string currentGroup = GetCurrentGroupUserChoice();
				ImportOrLinkFiles(files, currentGroup);

				UIService.HideWaitProgress();
				UIService.RefreshView();
			}
		}

		public static ImportResult ImportFromRDMFile(string currentGroup, string fileName, ImportParameter parameters = null)
		{
			// The key stays null, so an encrypted file makes Unprotect prompt the user for it.
			string masterKey = null;
			var connections = ReadConnectionsFromRDMFile(fileName, masterKey);
			return ImportFromRDMFile(currentGroup, connections, parameters: parameters);
		}

		public static ImportResult ImportFromRDMFile(string currentGroup, Connection[] connections, bool callBeforeImportFromFile = true, ImportParameter parameters = null)
		{
		    // A missing parameter object is replaced with defaults.
		    if (parameters == null)
		    {
		        parameters = new ImportParameter();
		    }

			// Null or empty input yields null.
			if (ArrayUtils.IsNullOrEmpty(connections))
			{
				return null;
			}

			return null;
		}

		public static ImportResult ImportFromRDMString(string currentGroup, string value, ImportParameter parameters = null)
		{
			// The string is deserialized directly without going through Unprotect, so it must
			// already be plain XML.
			var connections = (Connection[])SerializationManager.LoadObjectFromString(value, typeof(Connection[]));

			return ImportFromRDMFile(currentGroup, connections, parameters: parameters);
		}

		// Import selected connection from RDP file.
		public static bool ImportFromRDPFile(Connection connection, string fileName)
		{
			// Any exception while reading or parsing, including a non-numeric value reaching
			// GetRDPIntValue, shows an invalid-session message and returns false.
			try
			{
				var fileInfo = new FileInfo(FileManager.GetFullPath(fileName));

				using (FileStream f = fileInfo.OpenRead())
				{
					// Only an empty name is filled, using the file name including its extension.
					if (string.IsNullOrEmpty(connection.Name))
					{
						connection.Name = Path.GetFileName(fileName);
					}

					using (var sr = new StreamReader(f))
					{
						// Width and height are gathered during the scan and mapped to a ScreenSize
						// after it. A full-screen line switches this off, so desktopwidth and
						// desktopheight lines after it are ignored.
						bool useDefaultSize = true;
						int height = 0;
						int width = 0;

						// Each line is tested against the known keys in order and unknown lines
						// are ignored; most tests are case-sensitive. Values are cut by prefix
						// length, for example "server port:i:" has 14 characters, so "server
						// port:i:3390" sets port 3390.
						for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
						{
							if (line.Equals("screen mode id:i:2"))
							{
								connection.ScreenSize = ScreenSize.FullScreen;
								useDefaultSize = false;
							}
							else if (line.StartsWith("desktopwidth:i:") & useDefaultSize)
							{
								// A value that does not parse leaves 0, which then maps to
								// ClientSize.
								int.TryParse(line.Substring(15), out width);
							}
							else if (line.StartsWith("desktopheight:i:") & useDefaultSize)
							{
								int.TryParse(line.Substring(16), out height);
							}
							else if (line.StartsWith("server port:i:"))
							{
								int port;
								if (int.TryParse(line.Substring(14), out port))
								{
									connection.HostPort = port;
								}
							}
							else if (line.StartsWith("full address:s:"))
							{
								// The address is trimmed with TrimNetworkInterface before being
								// stored in Url.
								connection.Url = line.Substring(15).TrimNetworkInterface();
							}
							else if (line.Equals("redirectdrives:i:1"))
							{
								// Both the redirectdrives key and the drivestoredirect key set
								// UsesHardDrives, so the last matching line in the file decides.
								connection.UsesHardDrives = true;
							}
							else if (line.Equals("drivestoredirect:s:*"))
							{
								connection.UsesHardDrives = true;
							}
							else if (line.Equals("devicestoredirect:s:*"))
							{
								connection.UsesDevices = true;
							}
							else if (line.Equals("redirectdrives:i:0"))
							{
								connection.UsesHardDrives = false;
							}
							else if (line.Equals("redirectprinters:i:1"))
							{
								connection.UsesPrinters = true;
							}
							else if (line.Equals("redirectprinters:i:0"))
							{
								connection.UsesPrinters = false;
							}
							else if (line.StartsWith("username:s:"))
							{
								connection.RDP.UserName = line.Substring(11);
							}
							else if (line.StartsWith("domain:s:"))
							{
								connection.RDP.Domain = line.Substring(9);
							}
							else if (line.Equals("connect to console:i:1"))
							{
								// connect to console and administrative session both set Console,
								// so whichever appears later wins.
								connection.Console = true;
							}
							else if (line.Equals("connect to console:i:0"))
							{
								connection.Console = false;
							}
							else if (line.Equals("administrative session:i:1"))
							{
								connection.Console = true;
							}
							else if (line.Equals("administrative session:i:0"))
							{
								connection.Console = false;
							}
							else if (line.Equals("compression:i:0"))
							{
								connection.RDP.Compression = false;
							}
							else if (line.Equals("compression:i:1"))
							{
								connection.RDP.Compression = true;
							}
							else if (line.Equals("disable wallpaper:i:1"))
							{
								connection.DisableWallpaper = true;
							}
							else if (line.Equals("disable wallpaper:i:0"))
							{
								connection.DisableWallpaper = false;
							}
							else if (line.Equals("disable full window drag:i:1"))
							{
								connection.DisableFullWindowDrag = true;
							}
							else if (line.Equals("disable full window drag:i:0"))
							{
								connection.DisableFullWindowDrag = false;
							}
							else if (line.Equals("disable menu anims:i:1"))
							{
								connection.DisableMenuAnims = true;
							}
							else if (line.Equals("disable menu anims:i:0"))
							{
								connection.DisableMenuAnims = false;
							}
							else if (line.Equals("disable themes:i:1"))
							{
								connection.DisableThemes = true;
							}
							else if (line.Equals("disable themes:i:0"))
							{
								connection.DisableThemes = false;
							}
							else if (line.Equals("bitmapcachepersistenable:i:1"))
							{
								// bitmapcachepersistenable is stored inverted in
								// DisableBitmapCache.
								connection.DisableBitmapCache = false;
							}
							else if (line.Equals("bitmapcachepersistenable:i:0"))
							{
								connection.DisableBitmapCache = true;
							}
							else if (line.Equals("prompt for credentials:i:1"))
							{
								connection.PromptCredentials = true;
							}
							else if (line.Equals("prompt for credentials:i:0"))
							{
								connection.PromptCredentials = false;
							}
							else if (line.Equals("networkautodetect:i:1"))
							{
								connection.RDP.NetworkAutoDetect = true;
							}
							else if (line.Equals("networkautodetect:i:0"))
							{
								connection.RDP.NetworkAutoDetect = false;
							}
							else if (line.Equals("enablecredsspsupport:i:1"))
							{
								connection.RDP.NetworkLevelAuthentication = true;
							}
							else if (line.Equals("enablecredsspsupport:i:0"))
							{
								connection.RDP.NetworkLevelAuthentication = false;
							}
							else if (line.StartsWith("allow desktop composition:i:1"))
							{
								connection.DesktopComposition = true;
							}
							else if (line.StartsWith("allow desktop composition:i:0"))
							{
								connection.DesktopComposition = false;
							}
							else if (line.StartsWith("disable cursor setting:i:1"))
							{
								connection.DisableCursorSetting = true;
							}
							else if (line.StartsWith("disable cursor setting:i:0"))
							{
								connection.DisableCursorSetting = false;
							}
							else if (line.StartsWith("allow font smoothing:i:0"))
							{
								connection.FontSmoothing = false;
							}
							else if (line.StartsWith("allow font smoothing:i:1"))
							{
								connection.FontSmoothing = true;
							}
							else if (line.StartsWith("autoreconnection enabled:i:0"))
							{
								connection.AutoReconnection = false;
							}
							else if (line.StartsWith("autoreconnection enabled:i:1"))
							{
								connection.AutoReconnection = true;
							}
							else if (line.StartsWith("redirectclipboard:i:0"))
							{
								connection.UsesClipboard = false;
							}
							else if (line.StartsWith("redirectclipboard:i:1"))
							{
								connection.UsesClipboard = true;
							}
							else if (line.StartsWith("redirectsmartcards:i:0"))
							{
								connection.UsesSmartDevices = false;
							}
							else if (line.StartsWith("redirectsmartcards:i:1"))
							{
								connection.UsesSmartDevices = true;
							}
							else if (line.StartsWith("redirectcomports:i:0"))
							{
								connection.UsesSerialPorts = false;
							}
							else if (line.StartsWith("redirectcomports:i:1"))
							{
								connection.UsesSerialPorts = true;
							}
							else if (line.StartsWith("session bpp:i:8"))
							{
								// Bit depths not listed here leave ScreenColor unchanged.
								connection.ScreenColor = ScreenColor.Color256;
							}
							else if (line.StartsWith("session bpp:i:15"))
							{
								connection.ScreenColor = ScreenColor.Color32K;
							}
							else if (line.StartsWith("session bpp:i:16"))
							{
								connection.ScreenColor = ScreenColor.Color64K;
							}
							else if (line.StartsWith("session bpp:i:24"))
							{
								connection.ScreenColor = ScreenColor.Color16M;
							}
							else if (line.StartsWith("session bpp:i:32"))
							{
								connection.ScreenColor = ScreenColor.Color4B;
							}
							else if (line.StartsWith("audiomode:i:0"))
							{
								connection.SoundHook = SoundHook.LocalComputer;
							}
							else if (line.StartsWith("audiomode:i:1"))
							{
								connection.SoundHook = SoundHook.RemoteComputer;
							}
							else if (line.StartsWith("audiomode:i:2"))
							{
								connection.SoundHook = SoundHook.Disable;
							}
							else if (line.StartsWith("keyboardhook:i:1"))
							{
								connection.KeyboardHook = KeyboardHook.Remote;
							}
							else if (line.StartsWith("keyboardhook:i:0"))
							{
								connection.KeyboardHook = KeyboardHook.Local;
							}
							else if (line.StartsWith("keyboardhook:i:2"))
							{
								connection.KeyboardHook = KeyboardHook.InFullScreenMode;
							}
							else if (line.StartsWith("authentication level:i:0"))
							{
								connection.AuthentificationLevel = AuthentificationLevel.NoAuthentification;
							}
							else if (line.StartsWith("authentication level:i:1"))
							{
								connection.AuthentificationLevel = AuthentificationLevel.SSLRequired;
							}
							else if (line.StartsWith("authentication level:i:2"))
							{
								connection.AuthentificationLevel = AuthentificationLevel.ServerAuthentificationRequired;
							}
							else if (line.StartsWith("BBarPinned:i:0"))
							{
								connection.RDP.BarPinned = false;
							}
							else if (line.StartsWith("BBarPinned:i:1"))
							{
								connection.RDP.BarPinned = true;
							}
							else if (line.StartsWith("smart sizing:i:1"))
							{
								// Only value 1 is read; smart sizing 0 leaves ScreenSizingMode as
								// it was.
								connection.RDP.ScreenSizingMode = RDPScreenSizingMode.Resize;
							}
							else if (line.StartsWith("gatewaycredentialssource:i:0"))
							{
								connection.RDP.GatewayCredentialsSource = RDPGatewayCredentialsSource.NTLM;
							}
							else if (line.StartsWith("gatewaycredentialssource:i:1"))
							{
								connection.RDP.GatewayCredentialsSource = RDPGatewayCredentialsSource.Smartcard;
							}
							else if (line.StartsWith("gatewaycredentialssource:i:4"))
							{
								connection.RDP.GatewayCredentialsSource = RDPGatewayCredentialsSource.Basic;
							}
							else if (line.StartsWith("gatewaycredentialssource:i:5"))
							{
								connection.RDP.GatewayCredentialsSource = RDPGatewayCredentialsSource.Token;
							}
							else if (line.StartsWith("gatewayaccesstoken:s:"))
							{
								connection.RDP.GatewayAccessToken = line.Substring(21);
							}
							else if (line.StartsWith("gatewayhostname:s:"))
							{
								connection.RDP.GatewayHostname = line.Substring(18);
							}
							else if (line.StartsWith("gatewayprofileusagemethod:i:0"))
							{
								connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Explicit;
							}
							else if (line.StartsWith("gatewayprofileusagemethod:i:1"))
							{
								connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Default;
							}
							else if (line.StartsWith("gatewayusagemethod:i:0"))
							{
								connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Disabled;
							}
							else if (line.StartsWith("gatewayusagemethod:i:1"))
							{
								connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Enabled;
							}
							else if (line.StartsWith("gatewayusagemethod:i:2"))
							{
								connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Default;
							}
							else if (line.StartsWith("gatewayusagemethod:i:3"))
							{
								connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Detect;
							}
							else if (line.StartsWith("gatewayusagemethod:i:4"))
							{
								connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.NoneDetect;
							}
							else if (line.StartsWith("promptcredentialonce:i:0"))
							{
								connection.RDP.PromptCredentialOnce = false;
							}
							else if (line.StartsWith("promptcredentialonce:i:1"))
							{
								connection.RDP.PromptCredentialOnce = true;
							}
							else if (line.StartsWith("use multimon:i:0"))
							{
								connection.RDP.MultiMonitors = false;
							}
							else if (line.StartsWith("use multimon:i:1"))
							{
								connection.RDP.MultiMonitors = true;
							}
							else if (line.StartsWith("redirectdirectx:i:0"))
							{
								connection.RDP.RedirectDirectX = false;
							}
							else if (line.StartsWith("redirectdirectx:i:1"))
							{
								connection.RDP.RedirectDirectX = true;
							}
							else if (line.StartsWith("audiocapturemode:i:0"))
							{
								connection.RDP.AudioCaptureRedirectionMode = false;
							}
							else if (line.StartsWith("audiocapturemode:i:1"))
							{
								connection.RDP.AudioCaptureRedirectionMode = true;
							}
							else if (line.StartsWith("videoplaybackmode:i:0"))
							{
								connection.RDP.VideoPlaybackMode = RDPVideoPlaybackMode.BestEffort;
							}
							else if (line.StartsWith("videoplaybackmode:i:1"))
							{
								connection.RDP.VideoPlaybackMode = RDPVideoPlaybackMode.Disabled;
							}
							else if (line.StartsWith("connection type:i:0"))
							{
								connection.RDP.ConnectionType = RDPNetworkConnectionType.NoTransport;
							}
							else if (line.StartsWith("connection type:i:1"))
							{
								connection.RDP.ConnectionType = RDPNetworkConnectionType.Modem;
							}
							else if (line.StartsWith("connection type:i:2"))
							{
								connection.RDP.ConnectionType = RDPNetworkConnectionType.BroadbandLow;
							}
							else if (line.StartsWith("connection type:i:3"))
							{
								connection.RDP.ConnectionType = RDPNetworkConnectionType.Satellite;
							}
							else if (line.StartsWith("connection type:i:4"))
							{
								connection.RDP.ConnectionType = RDPNetworkConnectionType.BroadbandHigh;
							}
							else if (line.StartsWith("connection type:i:5"))
							{
								connection.RDP.ConnectionType = RDPNetworkConnectionType.WAN5Mpbs;
							}
							else if (line.StartsWith("connection type:i:6"))
							{
								connection.RDP.ConnectionType = RDPNetworkConnectionType.LAN;
							}
							else if (line.ToLower().StartsWith("loadbalanceinfo:s:cookie: mstshash=")) //AZURE
							{
								// This case has to come before the general loadbalanceinfo test,
								// since both match the lower-cased line and this one only when it
								// holds the mstshash cookie. The prefix cut off below is 35
								// characters long.
								try
								{
									string value = line.Substring(35);

									//Parse value
									//ex: APP01#APP01_IN_1
									int idx = value.IndexOf('#');
									// The role is the text before '#' and the instance ID the
									// number after the last '_', so "APP01#APP01_IN_1" gives role
									// APP01 and ID 1. A value without '#' throws here and the
									// empty catch leaves the line without effect.
									string role = value.Substring(0, idx);
									connection.RDP.AzureRoleName = role;

									idx = value.LastIndexOf('_');
									int instID;
									if (int.TryParse(value.Substring(idx + 1, value.Length - idx - 1), out instID))
									{
										connection.RDP.AzureInstanceID = instID;
									}

									connection.RDP.RDPType = RDPType.AzureRemoteApp;
								}
								catch
								{
								}
							}
							else if (line.ToLower().StartsWith("remoteapplicationprogram:s:")) // RemoteApp
							{
								// Leading pipes are stripped, so "||calc" is stored as "calc";
								// WriteToRDP adds them back for programs that are not .exe or .bat
								// paths. RemoteApp is switched on only for a non-empty program.
								connection.RDP.RemoteApplicationProgram = GetRemoteAppString(line, "remoteapplicationprogram");
								if (!string.IsNullOrEmpty(connection.RDP.RemoteApplicationProgram))
								{
									connection.RDP.RemoteApp = true;
								}
							}
							else if (line.ToLower().StartsWith("shell working directory:s:"))
							{
								// These helpers cut by the key's length, which is the same for the
								// lower-cased key, so the value keeps its original case.
								connection.ShellWorkingDirectory = GetRDPStringValue(line, "shell working directory");
							}
							else if (line.ToLower().StartsWith("remoteapplicationcmdline:s:"))
							{
								connection.RDP.RemoteApplicationCmdLine = GetRDPStringValue(line, "remoteapplicationcmdline");
							}
							else if (line.ToLower().StartsWith("loadbalanceinfo:s:"))
							{
								connection.RDP.LoadBalanceInfo = GetRDPStringValue(line, "loadbalanceinfo");
							}
							else if (line.ToLower().StartsWith("workspace id:s:"))
							{
								connection.RDP.WorkspaceId = GetRDPStringValue(line, "workspace id");
							}
							else if (line.ToLower().StartsWith("alternate full address:s:"))
							{
								connection.RDP.AlternateFullAddress = GetRDPStringValue(line, "alternate full address");
							}
							else if (line.ToLower().StartsWith("use redirection server name:i:"))
							{
								connection.RDP.UseRedirectionServerName = GetRDPBoolValue(line, "use redirection server name");
							}
							else if (line.ToLower().StartsWith("bandwidthautodetect:i:"))
							{
								connection.RDP.BandWidthAutoDetect = GetRDPBoolValue(line, "bandwidthautodetect");
							}
							else if (line.ToLower().StartsWith("alternate shell:s:"))
							{
								connection.AlternateShell = GetRDPStringValue(line, "alternate shell");
							}
							else if (line.ToLower().StartsWith("autoreconnect max retries:i:"))
							{
								connection.RDP.AutoReconnectionAttempts = GetRDPIntValue(line, "autoreconnect max retries");
							}
						}

						// Only these exact pairs map to fixed resolutions; any other pair,
						// including 0 by 0 when no size lines were read, becomes ClientSize. For
						// example 1366 by 768 gives ClientSize.
						if (useDefaultSize)
						{
							if (width == 640 && height == 480)
							{
								connection.ScreenSize = ScreenSize.Resolution640x480;
							}
							else if (width == 800 && height == 600)
							{
								connection.ScreenSize = ScreenSize.Resolution800x600;
							}
							else if (width == 1024 && height == 768)
							{
								connection.ScreenSize = ScreenSize.Resolution1024x768;
							}
							else if (width == 1152 && height == 864)
							{
								connection.ScreenSize = ScreenSize.Resolution1152x864;
							}
							else if (width == 1280 && height == 1024)
							{
								connection.ScreenSize = ScreenSize.Resolution1280x1024;
							}
							else if (width == 1440 && height == 900)
							{
								connection.ScreenSize = ScreenSize.Resolution1440x900;
							}
							else if (width == 1600 && height == 1200)
							{
								connection.ScreenSize = ScreenSize.Resolution1600x1200;
							}
							else if (width == 1680 && height == 1050)
							{
								connection.ScreenSize = ScreenSize.Resolution1680x1050;
							}
							else if (width == 1920 && height == 1200)
							{
								connection.ScreenSize = ScreenSize.Resolution1920x1200;
							}
							else if (width == 1920 && height == 1080)
							{
								connection.ScreenSize = ScreenSize.Resolution1920x1080;
							}
							else
							{
								connection.ScreenSize = ScreenSize.ClientSize;
							}
						}
					}
				}
				return true;
			}
			catch
			{
				UIService.ShowErrorMessage(MsgResources.InvalidRemoteDesktopSession);
				return false;
			}
		}

		/// <summary>
		/// Import or Link fileNames.
		/// </summary>
		/// <param name="forcelinkRDP">If .RDP file, do we import as a Remote Session or as a link to the .RDP file?  Set null to ask prompt to the user.</param>
		public static bool ImportOrLinkFiles(IEnumerable<string> fileNames, string currentGroup, bool? forcelinkRDP = null)
		{
			// Returns false without a message when the connection manager is not ready or no names
			// were given; an expired data source shows the subscription message first.
			if (!ConnectionManager.IsReady || fileNames == null)
			{
				return false;
			}

			if (ConnectionManager.DataSource.IsExpired)
			{
				UIService.ShowExpiredSubscriptionMessage();
				return false;
			}

			UIService.ShowWaitProgress(MsgResources.Importing);

			// The finally hides the progress indicator on every exit, including the early returns
			// below.
			try
			{
				string[] filesToImport;
				string[] filesToLink;
				// False here means the user cancelled the question whether to link or import .rdp
				// files.
				if (!SplitImportOrLinkFiles(fileNames, out filesToImport, out filesToLink, forcelinkRDP))
				{
					return false;
				}

				// Content imports come back null when an .rdp file fails to parse, which abandons
				// the whole batch.
				Connection[] newConnections = GetConnectionFiles(filesToImport, currentGroup);

				Connection[] importedC = GetLinkedConnectionFiles(filesToLink, currentGroup);

				if (newConnections == null || importedC == null)
				{
					return false;
				}

				// Nothing to offer returns false, for example when every name pointed to a missing
				// or unsupported file.
				if (newConnections.Length == 0 && importedC.Length == 0)
				{
					return false;
				}

				// Each new entry is stamped with the open data source's repository ID before the
				// combined list goes to the selection dialog. True only means the list was
				// offered.
				var criticalNotification = new List<Connection>();
				foreach (Connection c in newConnections)
				{
					c.RepositoryID = ConnectionManager.DataSource.RepositoryID;
					criticalNotification.Add(c);
				}

				foreach (Connection c in importedC)
				{
					c.RepositoryID = ConnectionManager.DataSource.RepositoryID;
					criticalNotification.Add(c);
				}
				UIService.SelectImportSessionList(criticalNotification.ToArray(), null);
			}
			finally
			{
				UIService.HideWaitProgress();
			}

			return true;
		}
			
		public static bool IsValidXmlFile(string filename)
		{
			// True only for a file FileUtils accepts that is not an empty XML file.
			if (!FileUtils.FileIsValid(filename))
			{
				return false;
			}

			if (SerializationManager.IsEmptyXmlFile(filename))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Return the encrypted string if using a 'masterKey'
		/// </summary>
		public static string Protect(Connection[] connections, SecureString masterKey)
		{
			// The connections are serialized first; without a master key this XML is returned
			// unencrypted.
			string xml = SerializationManager.SaveObjectToString(connections);

			if (!masterKey.IsNullOrEmpty())
			{
				// When the key text decodes from Base64 to bytes it is used as a raw key,
				// otherwise as a password; either way the result is Base64 text.
				var key = masterKey.FromSecureString();
				var keyBytes = key.DecodeFromBase64();
				try
				{
					return keyBytes != null ? Managed.EncryptWithKeyAsBase64String(xml, keyBytes) : Managed.EncryptWithPasswordAsBase64String(xml, key);
				}
				catch (DaldevelCryptoException ex)
				{
					LogManager.LogDebug(ex, false, true);
					// A crypto error is passed on: the unencrypted XML is never returned in place
					// of the encrypted one.
					throw;
				}
			}
			else
			{
				return xml;
			}
		}

		/// <summary>
		/// Get a single Connection from a string.
		/// </summary>
		public static Connection ReadConnectionFromString(string str)
		{
			// Empty input gives null; a deserialization error is not caught here and reaches the
			// caller.
			if (string.IsNullOrEmpty(str))
			{
				return null;
			}

			return (Connection)SerializationManager.LoadObjectFromString(str, typeof(Connection));
		}

		public static Connection[] ReadConnectionsFromRDMFile(string fileName, string masterkey = null)
		{
			// Failures return different values: no file name, content that stays encrypted or
			// failed deserialization give an empty array, while an invalid file gives null after a
			// message. Callers such as GetVPNConnectionFromRDMFile and GetConnectionFiles test for
			// null.
			if (string.IsNullOrEmpty(fileName))
			{
				return new Connection[]{};
			}

			fileName = FileManager.GetFullPath(fileName);
			string content;
			string path;

			if (!FileUtils.FileIsValid(fileName))
			{
				path = Path.GetFileName(fileName);
				UIService.ShowErrorMessage(string.Format(MsgResources.TheFileXisEmptyOrInvalid, path));
				return null;
			}

			content = FileUtils.ReadAllText(fileName);

			// Decrypts when needed, prompting when masterkey is null. Null back means the prompt
			// was cancelled or the attempts ran out.
			content = Unprotect(content, masterkey);

			if (content == null)
			{
				return new Connection[]{}; //Repository File could not be read
			}

			try
			{
				return (Connection[])SerializationManager.LoadObjectFromString(content, typeof(Connection[]));
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				UIService.ShowErrorMessage(MsgResources.UnableToImportTheDataPleaseMakeSureTheFileIsAValidRDMFile);
				return new Connection[]{};
			}
		}

		/// <summary>
		/// Get a list of Connections from a string.
		/// </summary>
		public static Connection[] ReadConnectionsFromString(string str)
		{
			// Same contract as ReadConnectionFromString, for an array.
			if (string.IsNullOrEmpty(str))
			{
				return null;
			}

			return (Connection[])SerializationManager.LoadObjectFromString(str, typeof(Connection[]));
		}

		/// <summary>
		/// Register an ImportSession AddOn implementation 
		/// </summary>
		/// <param name="sessionImportAddOn">the Addon.</param>
		/// <param name="isAddOn">if true, it's an external addon.  If False, it's a RDM's internal importer.</param>
		public static void RegisterAddOn(ISessionImportAddOn sessionImportAddOn, bool isAddOn)
		{
			// Null add-ons and add-ons with an empty AddOnID are ignored.
			if (sessionImportAddOn == null || sessionImportAddOn.AddOnID == Guid.Empty)
			{
				return;
			}

			sessionImportAddOns.Add(sessionImportAddOn);
		}

	    public static void ShowImportStatus(ImportResult result, ImportMode importMode)
		{
			// Nothing is shown for a null result or one with no notifications.
			if (result == null)
			{
				return;
			}

			if (result.NotificationCount == 0)
			{
				return;
			}

			// Modes other than Paste and Import leave the verb empty.
			string text = string.Empty;
			switch (importMode)
			{
				case ImportMode.Paste:
					text = MsgResources.Pasted;
					break;
				case ImportMode.Import:
					text = MsgResources.Imported;
					break;
			}

			text = string.Format(MsgResources.XConnectionsWereY, result.AddCount, text) + Environment.NewLine;


			// Skip, overwrite and ignore counts each add an indented line only when non-zero; 5
			// added and 2 skipped gives the added line followed by one skipped line.
			if (result.SkipCount != 0)
			{
				text = string.Format("{0}\r\n    {1}", text, string.Format(MsgResources.XWereSkipped, result.SkipCount));
			}

			if (result.OverwriteCount != 0)
			{
				text = string.Format("{0}\r\n    {1}", text, string.Format(MsgResources.XWereOverwrites, result.OverwriteCount));
			}

			if (result.IgnoreCount != 0)
			{
				text = string.Format("{0}\r\n    {1}", text, string.Format(MsgResources.XWereIgnored, result.IgnoreCount));
			}

			UIService.ShowMessage(text);
		}

		/// <summary>
		/// Return a decrypted string.  Return null if the file contained in 'fileName' is still encrypted by user cancel
		/// </summary>
		/// <param name="masterKey">If null, will prompt for it.</param>
		public static string Unprotect(string content, string masterKey)
		{
			// Content is returned unchanged when empty, already XML, or containing a space after
			// its first character; encrypted content is Base64 text, which has no spaces.
			if (string.IsNullOrEmpty(content) || SerializationManager.IsXml(content) || content.IndexOf(" ", StringComparison.Ordinal) > 0)
			{
				return content;
			}

			// Up to four attempts. A failure clears the key so the next pass prompts again, a
			// cancelled prompt returns null at once, and null is also returned after the fourth
			// failure. A key passed in is tried first, so a wrong one is followed by up to three
			// prompts.
			for (int i = 0; i < 4; i++)
			{
				try
				{
					if (masterKey == null)
					{
						// The prompt runs through ThreadManager.Invoke, whose lambda assigns the
						// result to the captured masterKey.
						ThreadManager.Invoke(() => masterKey = GetMasterKey());

						if (masterKey == null)
						{
							LogManager.LogDebug("[ImportExportManager.Unprotect] User cancelled the form to specify masterKey so abort getting connections", DebugLevel.Debug);
							return null;
						}
					}

					var value = ImportExportHelper.Unprotect(content, masterKey);
					if (value.Result != SaveResult.Success)
					{
						// A result other than Success is turned into an exception so it takes the
						// same retry path as a decryption error.
						throw new Exception("Could not unprotect content using masterKey");
					}
					return value.Data;
				}
				catch (Exception ex)
				{
					masterKey = null;
					LogManager.LogDebug(ex, false, true);
					UIService.ShowErrorMessage(MsgResources.TheEnteredMasterkeyIsInvalid + "\r\n\r\n" + ex.Message);
				}
			}

			return null;
		}

		// Export selected connection to XML string.
		public static string WriteConnectionToString(Connection connection)
		{
			// Null gives null; otherwise the same serialization Protect uses without a key.
			if (connection == null)
			{
				return null;
			}

			return SerializationManager.SaveObjectToString(connection);
		}

		// Export selected connection to XML string.
		public static string WriteConnectionsToString(Connection[] connections)
		{
			// Null gives null; otherwise the array is serialized as in Protect without a key.
			if (connections == null)
			{
				return null;
			}

			return SerializationManager.SaveObjectToString(connections);
		}

		/// <summary>
		/// Write RDP file from connection
		/// </summary>
		/// <returns>String of resulting file.</returns>
        public static string WriteToRDP(Connection connection, OpenConnectionMode openConnectionMode)
		{
			var builder = new StringBuilder();

            // The screen chosen through DisplayMonitor supplies the sizes for full screen, display
            // size and working area.
            Core.IScreen screen = ScreenHelperService.GetDestinationScreen(connection.DisplayMonitor);

			// Full screen writes mode 2 with the screen's bounds, client size writes no mode or
			// size lines, and every other size writes mode 1.
			if (connection.ScreenSize == ScreenSize.FullScreen)
			{
				builder.AppendLine("screen mode id:i:2");
				builder.AppendLine("desktopwidth:i:" + screen.Bounds.Width);
				builder.AppendLine("desktopheight:i:" + screen.Bounds.Height);
			}
			else if (connection.ScreenSize != ScreenSize.ClientSize)
			{
				builder.AppendLine("screen mode id:i:1");
				switch (connection.ScreenSize)
				{
					case ScreenSize.CustomSize:
						builder.AppendLine("desktopwidth:i:" + connection.RDP.CustomWidth);
						builder.AppendLine("desktopheight:i:" + connection.RDP.CustomHeight);
						break;
					case ScreenSize.DisplaySize:
						builder.AppendLine("desktopwidth:i:" + screen.Bounds.Width);
						builder.AppendLine("desktopheight:i:" + screen.Bounds.Height);
						break;
					case ScreenSize.WorkingArea:
						builder.AppendLine("desktopwidth:i:" + screen.WorkingArea.Width);
						builder.AppendLine("desktopheight:i:" + screen.WorkingArea.Height);
						break;
					// Fixed resolutions end here and use the connection's RDP width and height.
					default:
						if (connection.ScreenSize != ScreenSize.ClientSize)
						{
							builder.AppendLine("desktopwidth:i:" + connection.RdpScreenWidth);
							builder.AppendLine("desktopheight:i:" + connection.RdpScreenHeight);
						}
						break;
				}
			}

			// winposstr is written unless the global option turns it off.
			if (!OptionManager.Options.DisableRDPWinposstr)
			{
				builder.AppendLine("winposstr:s:" + RDPManager.GetWinposstr(connection, openConnectionMode));
			}

			builder.AppendLine("session bpp:i:" + RDPManager.GetColorValue(connection.ScreenColor));
			// The address passes through FormatIPv6 before being written.
			builder.AppendLine("full address:s:" + connection.Url.FormatIPv6());
			builder.AppendLine("compression:i:" + RDPManager.GetBooleanValue(connection.RDP.Compression));
			builder.AppendLine("keyboardhook:i:" + RDPManager.GetKeyboardHookValue(connection.KeyboardHook));
			builder.AppendLine("audiomode:i:" + RDPManager.GetSoundHookValue(connection.SoundHook));

			// When RDPService.IsRemoteDesktop60 is true drives are written with drivestoredirect,
			// otherwise with redirectdrives.
			if (RDPService.IsRemoteDesktop60)
			{
				if (connection.UsesHardDrives)
				{
					// All drives are shared when no list is stored or its first item is the text
					// "True"; otherwise the items are joined with ';', so "C:" and "D:" give
					// "C:;D:".
					if (ArrayUtils.IsNullOrEmpty(connection.RDP.RedirectedDrives) || connection.RDP.RedirectedDrives[0] == true.ToString())
					{
						builder.AppendLine("drivestoredirect:s:*");
					}
					else
					{
						builder.AppendLine("drivestoredirect:s:" + StringUtils.Concat(connection.RDP.RedirectedDrives, ";"));
					}
				}
				else
				{
					// An empty drivestoredirect value is written when drives are not used.
					builder.AppendLine("drivestoredirect:s:");
				}
			}
			else
			{
				builder.AppendLine("redirectdrives:i:" + RDPManager.GetBooleanValue(connection.UsesHardDrives));
			}

			builder.AppendLine("redirectprinters:i:" + RDPManager.GetBooleanValue(connection.UsesPrinters));
			builder.AppendLine("redirectcomports:i:" + RDPManager.GetBooleanValue(connection.UsesSerialPorts));

			if (connection.UsesDevices)
			{
				builder.AppendLine("devicestoredirect:s:*");
			}

			builder.AppendLine("redirectsmartcards:i:" + RDPManager.GetBooleanValue(connection.UsesSmartDevices));
			builder.AppendLine("redirectclipboard:i:" + RDPManager.GetBooleanValue(connection.UsesClipboard));
			// POS device redirection is always written as off.
			builder.AppendLine("redirectposdevices:i:0");
			builder.AppendLine("displayconnectionbar:i:" + RDPManager.GetBooleanValue(connection.DisplayConnectionBar));

			// NoTransport leaves out the connection type line entirely.
			if (connection.RDP.ConnectionType != RDPNetworkConnectionType.NoTransport)
			{
				builder.AppendLine("connection type:i:" + RDPManager.GetIntValue(connection.RDP.ConnectionType));
			}

			builder.AppendLine("autoreconnection enabled:i:" + RDPManager.GetBooleanValue(connection.AutoReconnection));
			builder.AppendLine("networkautodetect:i:" + RDPManager.GetBooleanValue(connection.RDP.NetworkAutoDetect));
			builder.AppendLine("authentication level:i:" + RDPManager.GetAuthentificationLevel(connection.AuthentificationLevel));
			builder.AppendLine("enablecredsspsupport:i:" + RDPManager.GetBooleanValue(connection.RDP.NetworkLevelAuthentication));
			// Credentials are prompted when the entry asks for it or the open mode is
			// PromptCredentials, ConsoleWithoutCreds or RemoteAppCmdWithoutCreds.
			builder.AppendLine("prompt for credentials:i:" + RDPManager.GetBooleanValue(connection.PromptCredentials || openConnectionMode == OpenConnectionMode.PromptCredentials || openConnectionMode == OpenConnectionMode.ConsoleWithoutCreds || openConnectionMode == OpenConnectionMode.RemoteAppCmdWithoutCreds));

			// negotiate security layer follows the NLA setting.
			if (connection.RDP.NetworkLevelAuthentication)
			{
				builder.AppendLine("negotiate security layer:i:1");
			}
			else
			{
				builder.AppendLine("negotiate security layer:i:0");
			}

			// When ApplicationManager.IsMac is true the bare user name is written with variables
			// expanded; otherwise UserNameFull is used.
			builder.AppendLine("username:s:" + (ApplicationManager.IsMac ? connection.RDP.UserName.ExpandVariables() : connection.RDP.UserNameFull));
			builder.AppendLine("domain:s:" + VariableManager.ExpandVariables(connection.RDP.Domain));

			// RemoteApp needs both the flag and a program. The program is compared without quotes
			// and in upper case, so "notepad.exe" is written as is and also as the application
			// name, while "calc" is written as "||calc".
			if (connection.RDP.RemoteApp && !string.IsNullOrEmpty(connection.RDP.RemoteApplicationProgram))
			{
				builder.AppendLine("remoteapplicationmode:i:1");
				string program = StringUtils.NullToEmpty(connection.RDP.RemoteApplicationProgram);
				string normalizedProgram = program.RemoveQuotes().ToUpper();

				if (normalizedProgram.EndsWith(".EXE") || normalizedProgram.EndsWith(".BAT") || program.StartsWith("||"))
				{
					builder.AppendLine("remoteapplicationprogram:s:" + connection.RDP.RemoteApplicationProgram);
					builder.AppendLine("remoteapplicationname:s:" + connection.RDP.RemoteApplicationProgram);
				}
				else
				{
					builder.AppendLine("remoteapplicationprogram:s:||" + connection.RDP.RemoteApplicationProgram);
				}

				if (!string.IsNullOrEmpty(connection.RDP.RemoteApplicationCmdLine))
				{
					builder.AppendLine("remoteapplicationcmdline:s:" + connection.RDP.RemoteApplicationCmdLine);
				}

				// RemoteApp sessions always start rdpinit.exe with an empty working directory; the
				// entry's own shell settings are used only outside RemoteApp.
				builder.AppendLine("disableremoteappcapscheck:i:1");
				builder.AppendLine("alternate shell:s:rdpinit.exe");
				builder.AppendLine("shell working directory:s:");
			}
			else
			{
				builder.AppendLine("remoteapplicationmode:i:0");
				builder.AppendLine("alternate shell:s:" + connection.AlternateShell);
				builder.AppendLine("shell working directory:s:" + connection.ShellWorkingDirectory);
			}

			builder.AppendLine("disable cursor setting:i:" + RDPManager.GetBooleanValue(connection.DisableCursorSetting));

			// Console comes from the entry or a console open mode and is forced off for
			// ForceControlOrAdmin and RemoteAppCmdWithoutCreds; both console keys receive the same
			// value.
			var console = connection.Console || openConnectionMode == OpenConnectionMode.ConsoleWithCreds || openConnectionMode == OpenConnectionMode.ConsoleWithoutCreds;
			if (openConnectionMode == OpenConnectionMode.ForceControlOrAdmin || openConnectionMode == OpenConnectionMode.RemoteAppCmdWithoutCreds)
			{
				console = false;
			}

			builder.AppendLine("connect to console:i:" + RDPManager.GetBooleanValue(console));
			builder.AppendLine("administrative session:i:" + RDPManager.GetBooleanValue(console));
			builder.AppendLine("disable wallpaper:i:" + RDPManager.GetBooleanValue(connection.DisableWallpaper));
			builder.AppendLine("disable full window drag:i:" + RDPManager.GetBooleanValue(connection.DisableFullWindowDrag));
			builder.AppendLine("allow desktop composition:i:" + RDPManager.GetBooleanValue(connection.DesktopComposition));
			builder.AppendLine("allow font smoothing:i:" + RDPManager.GetBooleanValue(connection.FontSmoothing));
			builder.AppendLine("disable menu anims:i:" + RDPManager.GetBooleanValue(connection.DisableMenuAnims));
			builder.AppendLine("disable themes:i:" + RDPManager.GetBooleanValue(connection.DisableThemes));
			// Written inverted: DisableBitmapCache true gives 0.
			builder.AppendLine("bitmapcachepersistenable:i:" + RDPManager.GetBooleanValue(!connection.DisableBitmapCache));
			builder.AppendLine("BBarPinned:i:" + RDPManager.GetBooleanValue(connection.RDP.BarPinned));

			// The value 5 is the one ImportFromRDPFile reads back as Token, and only then is the
			// access token written.
			int val = RDPManager.GetIntValue(connection.RDP.GatewayCredentialsSource);
			builder.AppendLine("gatewaycredentialssource:i:" + val);

			if (val == 5)
			{
				builder.AppendLine("gatewayaccesstoken:s:" + connection.RDP.GatewayAccessToken);
			}

			builder.AppendLine("gatewayhostname:s:" + connection.RDP.GatewayHostname);
			builder.AppendLine("gatewayprofileusagemethod:i:" + RDPManager.GetIntValue(connection.RDP.GatewayProfileUsageMethod));
			builder.AppendLine("gatewayusagemethod:i:" + RDPManager.GetIntValue(connection.RDP.GatewayUsageMethod));
			builder.AppendLine("promptcredentialonce:i:" + RDPManager.GetBooleanValue(connection.RDP.PromptCredentialOnce));
			// Smart sizing is on for Resize, for the working-area size, or when the entry inherits
			// and the global option is Resize.
			builder.AppendLine("smart sizing:i:" + RDPManager.GetBooleanValue(connection.RDP.ScreenSizingMode == RDPScreenSizingMode.Resize || connection.ScreenSize == ScreenSize.WorkingArea || (connection.RDP.ScreenSizingMode == RDPScreenSizingMode.Inherit && OptionManager.Options.RDPScreenSizingMode == RDPScreenSizingMode.Resize)));
			builder.AppendLine("use multimon:i:" + RDPManager.GetBooleanValue(connection.RDP.MultiMonitors));
			builder.AppendLine("videoplaybackmode:i:" + RDPManager.GetIntValue(connection.RDP.VideoPlaybackMode));
			builder.AppendLine("audiocapturemode:i:" + RDPManager.GetBooleanValue(connection.RDP.AudioCaptureRedirectionMode));
			builder.AppendLine("redirectdirectx:i:" + RDPManager.GetBooleanValue(connection.RDP.RedirectDirectX));

			if (!string.IsNullOrEmpty(connection.RDP.AlternateFullAddress))
			{
				builder.AppendLine("alternate full address:s:" + connection.RDP.AlternateFullAddress);
			}

			// Written only when true, so the line always carries 1.
			if (connection.RDP.UseRedirectionServerName)
			{
				builder.AppendLine("use redirection server name:i:" + RDPManager.GetBooleanValue(connection.RDP.UseRedirectionServerName));
			}

			if (!string.IsNullOrEmpty(connection.RDP.WorkspaceId))
			{
				builder.AppendLine("workspace id:s:" + connection.RDP.WorkspaceId);
			}

			builder.AppendLine("bandwidthautodetect:i:" + RDPManager.GetBooleanValue(connection.RDP.BandWidthAutoDetect));

			// Add AzureRoleName and AzureInstanceID optional infos if exist
			if (!string.IsNullOrEmpty(connection.RDP.AzureRoleName))
			{
				// Azure role information takes precedence over LoadBalanceInfo; role APP01 with
				// instance 1 gives "mstshash=APP01#APP01_IN_1", the form ImportFromRDPFile parses
				// back.
				builder.AppendLine(string.Format("LoadBalanceInfo:s:Cookie: mstshash={0}#{0}_IN_{1}", connection.RDP.AzureRoleName, connection.RDP.AzureInstanceID));
			}
			else if (!string.IsNullOrEmpty(connection.RDP.LoadBalanceInfo))
			{
				builder.AppendLine("loadbalanceinfo:s:" + connection.RDP.LoadBalanceInfo);
			}

			return builder.ToString();
		}
			
		internal static void ExportRelatedConnections(List<Connection> list, List<Connection> subConnections, bool includeCredentials = true)
		{
			if (list == null)
			{
				return;
			}

			// Iterates a snapshot because linked entries are appended to list during the loop.
			// Entries appended this way are not scanned for their own links, apart from a VPN
			// entry's credential.
			foreach (Connection connection in list.ToArray())
			{
				// Credential entries referenced from five places are pulled in: the entry itself,
				// its gateway, data entry, tools and run-as settings.
				AddLinkedConnection(connection.CredentialConnectionID, list, includeCredentials);

				AddLinkedConnection(connection.RDP.GatewayCredentialConnectionID, list, includeCredentials);

				AddLinkedConnection(connection.DataEntry.CredentialConnectionID, list, includeCredentials);

				AddLinkedConnection(connection.Tools.CredentialConnectionID, list, includeCredentials);

				AddLinkedConnection(connection.RunAsConnection.CredentialConnectionID, list, includeCredentials);

				//VPN
				string vpnConnectionId = connection.VPN.ExistingSessionID;
				// The VPN entry is looked up by ID in the current data source engine, cloned once,
				// and its own credential entry is added as well.
				if (!string.IsNullOrEmpty(vpnConnectionId))
				{
					Connection c = EngineCurrencyManager.DataSourceEngine.FindConnection(vpnConnectionId);
					if (c != null)
					{
						if (!list.Exists(item => item.ID == c.ID))
						{
							var clone = c.Clone(true, true);
							list.Add(clone);
							if (!includeCredentials)
							{
								ClearCredentials(clone);
							}

							AddLinkedConnection(c.CredentialConnectionID, list, includeCredentials);
						}
					}
				}
			}
		}

		private static void AddLinkedConnection(string credentialConnectionId, List<Connection> list, bool includeCredentials)
		{
			// Empty IDs and IDs not found are ignored, and an entry already in list by ID is not
			// added again, so a credential shared by several entries appears once.
			if (!string.IsNullOrEmpty(credentialConnectionId))
			{
				Connection c = EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionId);
				if (c != null)
				{
					if (!list.Exists(item => item.ID == c.ID))
					{
						var clone = c.Clone(true, true);
						list.Add(clone);
						if (!includeCredentials)
						{
							ClearCredentials(clone);
						}
					}
				}
			}
		}

		private static void ClearCredentials(Connection connection)
		{
			// Clears credentials and password history on the entry and its direct children only.
			connection.ClearCredential();
			connection.ClearPasswordHistory();
			foreach (Connection childConnection in connection.Children)
			{
				childConnection.ClearCredential();
				childConnection.ClearPasswordHistory();
			}
		}

		/// <summary>
		/// The importers of the other formats, by file extension: generic CSV, RDCMan, a Jump Desktop
		/// export archive and visionapp files.
		/// </summary>
		private static readonly Dictionary<string, Func<string, Connection[]>> FileImporters = new Dictionary<string, Func<string, Connection[]>>
		{
			{ ".csv", ImportFromCsvFile },
			{ ".rdg", Importers.RDCMImporter.Import },
			{ ".zip", Importers.JumpDesktopImporter.Import },
			{ ".rde", Importers.VisionAppRdeImporter.Import },
			{ ".vrd", Importers.VisionAppVrdImporter.Import },
			{ ".vre", fileName => Importers.VisionAppVreImporter.Import(fileName, null) },
		};

		private static Connection[] ImportFromCsvFile(string fileName)
		{
			var connections = new List<Connection>();
			string errorMessage = null;
			// A failed import shows the returned error message but still returns whatever
			// connections were collected.
			if (!Business.CsvFormat.CsvImport.ImportFromCsv(fileName, null, null, ref errorMessage, connections))
			{
				UIService.ShowValidationMessage(errorMessage);
			}

			return connections.ToArray();
		}

	    private static Connection[] GetConnectionFiles(string[] fileNames, string currentGroup)
		{

			// Null or empty input gives an empty array, not null; null is kept for a failed .rdp
			// parse.
			if (ArrayUtils.IsNullOrEmpty(fileNames))
			{
				return new Connection[]{};
			}

			var connections = new List<Connection>();

			foreach (string fileName in fileNames)
			{
				// Empty names and names of missing files are skipped silently.
				if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
				{
					// Types are tested in order: .rdp content, RDM files, then the extension
					// table; anything else shows a message and the loop continues with the next
					// file.
					if (FileManager.IsRDPConfigurationFile(fileName))
					{
						string filenameFull = FileManager.GetFullPath(fileName);
						var connection = new Connection();
						connection.ConnectionType = ConnectionType.RDPConfigured;
						connection.Group = currentGroup;
						connection.Name = Path.GetFileNameWithoutExtension(filenameFull);
						if (!ImportFromRDPFile(connection, filenameFull))
						{
							// One unreadable .rdp file discards the whole batch, including entries
							// already collected.
							return null;
						}

						connection.ImportSource = Path.GetFileName(filenameFull);
						connections.Add(connection);
					}
					else if (FileManager.IsRDMFile(fileName))
					{
						string masterkey = null;
						var connectionsFromFile = ReadConnectionsFromRDMFile(fileName, masterkey);
						if (!ArrayUtils.IsNullOrEmpty(connectionsFromFile))
						{
							foreach (Connection c in connectionsFromFile)
							{
								// A nameless entry takes its template name.
								if (string.IsNullOrEmpty(c.Name) && !string.IsNullOrEmpty(c.TemplateName))
								{
									c.Name = c.TemplateName;
								}
								// With a target group chosen, each imported entry's own group is
								// nested under it, joined with a backslash as groups are on every
								// system. Without one, the group from the file is kept.
								if (!string.IsNullOrEmpty(currentGroup))
								{
									c.Group = GroupTypeDescriptor.Merge(currentGroup, c.Group);
								}

								c.ImportSource = Path.GetFileName(fileName);
							}
							connections.AddRange(connectionsFromFile);
						}
					}
					else if (FileImporters.TryGetValue(Path.GetExtension(fileName).ToLowerInvariant(), out var importer))
					{
						// The other formats' importers; an entry not already placed in the current
						// group by its importer is nested under it, as .rdm entries are.
						foreach (Connection c in importer(fileName) ?? new Connection[0])
						{
							if (!string.IsNullOrEmpty(currentGroup) && c.Group != currentGroup)
							{
								c.Group = GroupTypeDescriptor.Merge(currentGroup, c.Group);
							}

							c.ImportSource = Path.GetFileName(fileName);
							connections.Add(c);
						}
					}
					else
					{
						UIService.ShowValidationMessage(MsgResources.OnlyRDPAndRDMFileSupported);
					}
				}
			}

			return connections.ToArray();
		}

		private static int GetCsvRowCount(Connection connection)
		{
			// The credential descriptor decides how many rows the entry needs; without a
			// descriptor the entry gets none.
			if (connection.ConnectionType == ConnectionType.Credential)
			{
				var descriptor = CredentialTypeManager.Find(connection);

				if (descriptor == null)
				{
					return 0;
				}
				return descriptor.GetCsvRowCount(connection);
			}

			return 1; //All other connection types add 1 row per connection
		}

		private static Connection[] GetLinkedConnectionFiles(string[] fileNames, string currentGroup)
		{

			// Null or empty input gives an empty array.
			if (ArrayUtils.IsNullOrEmpty(fileNames))
			{
				return new Connection[0];
			}

			var connections = new List<Connection>();

			foreach (string fileName in fileNames)
			{
				// Each existing .rdp or VNC configuration file becomes a linked entry that stores
				// the file's full path; other files show a message and are skipped.
				if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
				{
					string filenameFull = FileManager.GetFullPath(fileName);
					var connection = new Connection();
					connection.Group = currentGroup;
					// The entry is named after the file without its extension and placed in the
					// given group.
					connection.Name = Path.GetFileNameWithoutExtension(filenameFull);

					if (FileManager.IsRDPConfigurationFile(filenameFull))
					{
						connection.RDPFileName = filenameFull;
						connection.ConnectionType = ConnectionType.LinkedRDP;
					}
					else if (FileManager.IsVNCConfigurationFile(filenameFull))
					{
						connection.VNC.ConfigFileName = filenameFull;
						connection.ConnectionType = ConnectionType.LinkedVNC;
					}
					else
					{
						UIService.ShowValidationMessage(MsgResources.OnlyRDPAndVNCFileSupported);
						continue;
					}

					connection.ImportSource = Path.GetFileName(filenameFull);
					connections.Add(connection);
				}
			}

			return connections.ToArray();
		}

		private static string GetMasterKey()
		{
			// Shows the master key form; null means the form was cancelled, which Unprotect treats
			// as abort.
			var masterKeyResult = UIService.ShowXmlMasteyKeyLogin();

			if (masterKeyResult.Canceled)
			{
				return null;
			}

			return masterKeyResult.MasterKey;
		}

		private static bool GetRDPBoolValue(string line, string propertyName)
		{
			// Prefix length, for example "bandwidthautodetect:i:" is 22 characters. A line no
			// longer than that gives false, and only a trimmed "1" gives true.
			int charNb = (propertyName + ":i:").Length;

			if (line.Length <= charNb)
			{
				return false;
			}

			return line.Substring(charNb).Trim() == "1";
		}

		private static int GetRDPIntValue(string line, string propertyName)
		{
			// Same cut; the trimmed rest goes to int.Parse, which throws on non-numeric text, and
			// ImportFromRDPFile catches that.
			int charNb = (propertyName + ":i:").Length;

			if (line.Length <= charNb)
			{
				return 0;
			}

			return int.Parse(line.Substring(charNb).Trim());
		}

		private static string GetRDPStringValue(string line, string propertyName)
		{
			// The value is not trimmed, so trailing spaces are kept.
			int charNb = (propertyName + ":s:").Length;

			if (line.Length <= charNb)
			{
				return string.Empty;
			}

			return line.Substring(charNb);
		}

		private static string GetRemoteAppString(string line, string propertyName)
		{
			// Like GetRDPStringValue, but leading '|' characters are removed.
			int charNb = (propertyName + ":s:").Length;

			if (line.Length <= charNb)
			{
				return string.Empty;
			}

			return line.Substring(charNb).TrimStart('|');
		}

		private static bool SplitImportOrLinkFiles(IEnumerable<string> fileNames, out string[] filesToImport, out string[] filesToLink, bool? forcelinkRDP = null)
		{
			var toImport = new List<string>();
			var toLink = new List<string>();

			// The answer to the first .rdp question is reused for every later .rdp file in the
			// batch, and a non-null forcelinkRDP skips the question entirely.
			var rdpShouldBeLinked = forcelinkRDP;
			foreach (string file in fileNames)
			{
				if (FileManager.IsRDPConfigurationFile(file))
				{
					if (!rdpShouldBeLinked.HasValue)
					{
                        // Yes imports the content, No links the file, Cancel aborts with both
                        // outputs null, and any other result imports.
                        switch (UIService.ShowYesNoCancelMessage(ImageResources.RibbonImportLarge, MsgResources.LinkRDPOrImportContent, MsgResources.ImportRDPcontent, MsgResources.LinkToRDPfile, UIResources.butCancel))
						{
							case DialogResult.Yes:
								rdpShouldBeLinked = false;
								break;
							case DialogResult.Cancel:
								filesToImport = null;
								filesToLink = null;
								return false;
							case DialogResult.No:
								rdpShouldBeLinked = true;
								break;
							default:
								rdpShouldBeLinked = false;
								break;
						}
					}

					if (rdpShouldBeLinked.Value)
					{
						toLink.Add(file);
					}
					else
					{
						toImport.Add(file);
					}
				}
				else if (FileManager.IsVNCConfigurationFile(file))
				{
					// VNC configuration files are always linked, never imported.
					toLink.Add(file);
				}
				else
				{
					// .rdm files, and any other file, which GetConnectionFiles refuses with its message.
					toImport.Add(file);
				}
			}

			filesToImport = toImport.ToArray();
			filesToLink = toLink.ToArray();

			return true;
		}
	}
}
