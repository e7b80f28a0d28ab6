/*
 * Exports a deprecated credential data entry's user name, domain and password to HTML, XML and
 * CSV. The password is included only when revealing is not disabled and either the entry is not
 * restricted to administrators or SecurityManager.AllowRevealPassword permits this connection.
 * That same condition is evaluated separately in each of the three exports.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class DataEntryCredentialConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
	{
		public DataEntryCredentialConnectionTypeDescriptor()
			: base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.DataEntryConnectionType_Credential, DataEntryConnectionType.Credential,
				Daldevel.RemoteDesktopManager.Managers.SvgNames.Account) { IsDeprecated = true; }

		public override DataEntryCategory Category => DataEntryCategory.Web;

        /// <summary>
        /// Overrides the base default of false.
        /// </summary>
        public override bool SupportExternal => true;

		public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			if (parameters == null) return string.Empty;

			StringBuilder htmlString = new StringBuilder();

			HtmlExportService.WriteItemContentStart(HtmlStyleName, htmlString);


			HtmlExportService.WriteRow("UserName", UIResources.lblUserName, connection.DataEntry.UserName, htmlString);
			HtmlExportService.WriteRowHref("Domain", UIResources.lblDomain, connection.DataEntry.Domain, htmlString);

			// The password row is always written, and this flag is passed along to decide whether
			// its value may be shown.
			var showCredentials = !SecurityManager.RevealPasswordDisabled && 
				(!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection));

			HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, connection.DataEntry.Password, parameters, htmlString, showCredentials);

			HtmlExportService.WriteItemContentEnd(htmlString);

			return htmlString.ToString();
		}

		public override string ExportToXml(Connection connection)
		{
			StringBuilder xml = new StringBuilder();
			xml.AppendLine("<Credential>");
            
            // Nodes are built with ExportXmlManager.GetXmlNode rather than the base helper.
            xml.AppendLine(Managers.ExportXmlManager.GetXmlNode("UserName", connection.DataEntry.UserName));
            xml.AppendLine(Managers.ExportXmlManager.GetXmlNode("Domain", connection.DataEntry.Domain));

            // When the condition fails, the Password element is omitted entirely.
            if (!SecurityManager.RevealPasswordDisabled &&
                (!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection)))
            {
                xml.AppendLine(Managers.ExportXmlManager.GetXmlNode("Password", connection.DataEntry.Password));
            }

			xml.AppendLine("</Credential>");

			return xml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
		{
			return new string[] { "CredentialUserName", "CredentialDomain", "CredentialPassword" };
		}

		/// <summary>
		/// The password is blanked rather than dropped, so three values still line up with the
		/// three columns.
		/// </summary>
		public override string[] GetCsvValues(Connection connection)
		{
			var entry = connection.DataEntry;
			var password = string.Empty;

            if (!SecurityManager.RevealPasswordDisabled &&
                (!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection)))
            {
                password = entry.Password;
            }

            return new string[] { entry.UserName, entry.Domain, password };
		}
	}
}
