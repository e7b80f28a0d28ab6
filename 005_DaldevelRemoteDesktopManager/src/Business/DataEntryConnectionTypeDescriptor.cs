/*
 * Serves as the abstract base for data entry type descriptors. It maps the stored type value to
 * DataEntryConnectionType and matches entries by enum and case-insensitive subtype. It supplies
 * empty default HTML, XML and CSV exports for subclasses to override. Subclasses add clipboard
 * actions to the protected list in their constructors, and callers read them as array copies.
 * Shared helpers build escaped XML nodes, locate type info on a connection, resolve credentials
 * for export, encrypt data for HTML, and copy custom data to the clipboard with a usage record and
 * a notification.
 */
using System;
using System.Collections.Generic;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Text;
using System.Xml;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
	[System.Reflection.Obfuscation]
	public abstract class DataEntryConnectionTypeDescriptor : BaseConnectionTypeDescriptor
	{
		/// <summary>
		/// The reference is readonly and the list is filled by subclasses through
		/// ClipboardCustomActionList.
		/// </summary>
		private readonly List<ConnectionCustomAction> clipboardCustomActionList = new List<ConnectionCustomAction>();

		protected DataEntryConnectionTypeDescriptor(string name, DataEntryConnectionType connectionType, string svgName)
			: base(name, connectionType, null, null, svgName)
		{ }

		public virtual DataEntryCategory Category => DataEntryCategory.None;

		/// <summary>
		/// A new array is returned on each read, so callers cannot change the registered actions
		/// through it.
		/// </summary>
		public ConnectionCustomAction[] ClipboardCustomActions => ClipboardCustomActionList.ToArray();

		public DataEntryConnectionType ConnectionType
		{
			// The cast assumes TypeValue holds a DataEntryConnectionType, which the protected
			// setter keeps.
			get => (DataEntryConnectionType)TypeValue;
			protected set => TypeValue = value;
		}

		public virtual string HelpDescription => "This entry is used to store a '" + Name + "' data entry.";

		/// <summary>
		/// Concatenates the enum name with SubType; a null SubType adds nothing, so Alarm with no
		/// subtype gives "Alarm". It also serves as the element name in the default ExportToXml.
		/// </summary>
		public string HtmlStyleName => ConnectionType + SubType;

		public override ImagePaletteType ImagePaletteType => ImagePaletteType.DataEntry;

		/// <summary>
		/// Strips both fragments from the class name; for example,
		/// DataEntryBankConnectionTypeDescriptor becomes "Bank".
		/// </summary>
		public override string NameID => GetType().Name.Replace("ConnectionTypeDescriptor", string.Empty).Replace("DataEntry", string.Empty);

		public virtual bool SupportExternal => false;

		public override string TypeID => DataEntryConnectionTypeService.GetTypeID(ConnectionType, SubType);

		protected List<ConnectionCustomAction> ClipboardCustomActionList => clipboardCustomActionList;

		public static DataEntryConnectionType ToDataEntryConnectionType(object connectionTypeValue)
		{
			// A null value maps to None; a boxed value of another enum is taken by its number.
			return connectionTypeValue == null ? DataEntryConnectionType.None : (DataEntryConnectionType)Convert.ToInt32(connectionTypeValue);
		}

		public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
            StringBuilder htmlString = new StringBuilder();

            HtmlExportService.WriteItemContentStart(HtmlStyleName, htmlString);

            HtmlExportService.WriteItemContentEnd(htmlString);

            return htmlString.ToString();
		}

		/// <summary>
		/// Writes a self-closing element named by HtmlStyleName, for example "&lt;Alarm/&gt;".
		/// </summary>
		public virtual string ExportToXml(Connection connection)
		{
			return $"<{HtmlStyleName}/>";
		}

        /// <summary>
        /// Three paths are possible. In overview mode with ResolveCredentialsInOverview, processed
        /// credentials are returned if they carry a user name or password; otherwise the given
        /// userName, domain and password fill the info. A credential of vault category returns an
        /// empty info. Every other case reads host values through ConnectionTypeService.
        /// </summary>
        public global::RemoteDesktopManager.AddOn.CredentialInfo GetCredentialInfo(Connection connection, HtmlExportMode exportMode, string userName, string domain, string password, DataEntryConnectionType dataEntryConnectionType)
        {
            var info = new global::RemoteDesktopManager.AddOn.CredentialInfo();

            if (exportMode == HtmlExportMode.Overview && ConnectionManager.DataSourceSettings.ResolveCredentialsInOverview)
            {
                info = CredentialTypeManager.GetProcessedCredentials(connection, dataEntryConnectionType);
                if (!string.IsNullOrEmpty(info.UserName) || !string.IsNullOrEmpty(info.Password))
                {
                    return info;
                }
                info.UserName = userName;
                info.Domain = domain;
                info.Password = password;
                return info;
            }
            else if (CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType).Category ==
                     CredentialCategory.Vault)
            {
                return info;
            }
            info.UserName = ConnectionTypeService.GetHostUserName(connection, false);
            info.Domain = ConnectionTypeService.GetHostDomain(connection, false);
            info.Password = ConnectionTypeService.GetHostPassword(connection, false);
            return info;
        }

        /// <summary>
        /// Returns null by default; overrides return columns and values of equal length in the same
        /// order.
        /// </summary>
        public virtual string[] GetCsvColumns(Connection connection)
		{
			return null;
		}

		public virtual string[] GetCsvValues(Connection connection)
		{
			return null;
		}

		/// <summary>
		/// A fresh GUID per call ties the link to its span, so several protected values on one page
		/// stay distinct. The span's data attribute holds the output of GibberishAesEncrypt, and
		/// the link shows asterisks and passes the id to decryptText.
		/// </summary>
		public virtual string HtmlExportProtectedData(string data, string password)
		{
            var id = Guid.NewGuid();
            return $"<span id=\"{id}\" data=\"{UnsafeEncryptionUtils.GibberishAesEncrypt(data, password)}\"><a class=\"encrypted\" onclick=\"javascript:decryptText('{id}')\">******</a></span>";
		}

		/// <summary>
		/// The object is converted with ToDataEntryConnectionType. Subtypes compare
		/// case-insensitively with null treated as empty, so null matches "" and "abc" matches
		/// "ABC".
		/// </summary>
		public override bool IsOfType(object connectionType, string connectionSubType)
		{
			return ConnectionType == ToDataEntryConnectionType(connectionType)
				&& StringUtils.NullToEmpty(SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
		}

		public bool IsOfType(DataEntryConnectionType connectionType, string connectionSubType)
		{
			return ConnectionType == connectionType && StringUtils.NullToEmpty(SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
		}

		/// <summary>
		/// Starts from "Data" and appends the names of the descriptors found for the entry's type
		/// infos, for example "Data (Bank, Alarm)". Unknown infos are skipped, and with none found
		/// the result stays "Data".
		/// </summary>
		public override string TypeName(Connection connection)
		{
			string value = "Data";
			if (connection != null)
			{
				List<string> stringList = new List<string>(connection.DataEntry.ConnectionTypeInfos.Length);
				foreach (DataEntryConnectionTypeInfo dataEntryConnectionTypeInfo in connection.DataEntry.ConnectionTypeInfos)
				{
					DataEntryConnectionTypeDescriptor connectionType = DataEntryConnectionTypeService.Find(dataEntryConnectionTypeInfo.DataEntryConnectionType, dataEntryConnectionTypeInfo.SubConnectionType);
					if (connectionType != null)
					{
						stringList.Add(connectionType.Name);
					}
				}
				if (stringList.Count > 0)
				{
					value = value + " (" + StringUtils.Concat(stringList.ToArray(), ", ") + ")";
				}
			}
			return value;
		}

		internal static string GetXmlNode(string name, string value)
		{
			// EncodeName escapes characters that are invalid in element names, and XmlEncode
			// escapes the text content.
			return $"<{XmlConvert.EncodeName(name)}>{StringUtils.XmlEncode(value)}</{XmlConvert.EncodeName(name)}>";
		}

		internal DataEntryConnectionTypeInfo GetDataEntryConnectionTypeInfo(Connection connection)
		{
			// Returns the first info whose enum equals ConnectionType, ignoring subtype, or null
			// when none matches.
			return connection.DataEntry.ConnectionTypes.Where(ct => ct.DataEntryConnectionType == ConnectionType).FirstOrDefault();
		}

		protected static bool CopyToClipboardCustomData(object sender, Connection connection, string value)
		{
			// Only a ConnectionCustomAction sender supplies the label and icon used in the
			// notification, so anything else returns false without copying.
			if (!(sender is ConnectionCustomAction clipboardCustomAction))
			{
				return false;
			}

			ClipboardService.Copy(value);
			// Records the copy under the action's text after the value is on the clipboard.
			DataEntryConnectionTypeService.TouchCopyCustomData(connection, clipboardCustomAction.Text);
			UserNotificationService.ShowStatusToolTip(MsgResources.ClipboardNotification,
				string.Format(MsgResources.CustomDataCopiedInTheClipboard, clipboardCustomAction.Text),
				ImageResources.GetSvgLargeImage(clipboardCustomAction.SvgName, ImagePaletteType.Color));

			return true;
		}
	}
}
