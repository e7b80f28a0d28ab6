/*
 * Describes the general web credential entry, which supports external opening, and exports user
 * name, domain, password and equivalent URLs. All three exporters apply one password rule. The
 * password is emitted only when SecurityManager.RevealPasswordDisabled is false and either
 * WebPasswordForAdministrator is off or AllowRevealPassword allows it for this connection. HTML
 * output first passes the stored fields through GetCredentialInfo with the export mode. XML and
 * CSV read the raw fields.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    using static DataEntryConnectionType;

    public class DataEntryWebConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryWebConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Web, Web, SvgNames.Web)
        {
            this.IsGeneral = true;
        }

        public override bool SupportExternal => true;

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null)
            {
                // A null parameters object returns an empty string before any wrapper or
                // credential lookup runs.
                return string.Empty;
            }


            StringBuilder html = new StringBuilder();
            HtmlExportService.WriteItemContentStart(this.HtmlStyleName, html);

            // The HTML rows show the user name, domain and password returned by GetCredentialInfo
            // for the export mode and Web type, not the entry fields directly.
            var credential = GetCredentialInfo(connection, parameters.Mode, connection.DataEntry.WebUserName, connection.DataEntry.WebDomain, connection.DataEntry.WebPassword, Web);

            HtmlExportService.WriteRow("UserName", UIResources.lblUserName, credential.UserName, html, true);

            // The domain is written with WriteRowHref, which suits the URL this entry holds.
            HtmlExportService.WriteRowHref("Domain", UIResources.lblDomain, credential.Domain, html);

            // For example, if reveal is globally allowed but the password is marked admin-only and
            // AllowRevealPassword returns false, the result is false and the row is written as not
            // revealable.
            bool canRevealPassword = !SecurityManager.RevealPasswordDisabled && (!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection, false));
            HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, credential.Password, parameters, html, canRevealPassword);

            // Equivalent URL items are collapsed into one description row.
            HtmlExportService.WriteRowDescription("EquivalentUrls", UIResources.lblEquivalentURLs, DataEntryConnection.GetEquivalentUrlDescription(connection.DataEntry.EquivalentUrlItems), html, true);

            HtmlExportService.WriteItemContentEnd(html);
            return html.ToString();

        }

        public override string ExportToXml(Connection connection)
        {
            StringBuilder xml = new StringBuilder();
            xml.AppendLine("<Web>");
            xml.AppendLine(ExportXmlManager.GetXmlNode("UserName", connection.DataEntry.WebUserName));

            // An empty domain is left out, while UserName is written even when empty.
            if (!string.IsNullOrEmpty(connection.DataEntry.WebDomain))
            {
                xml.AppendLine(ExportXmlManager.GetXmlNode("Domain", connection.DataEntry.WebDomain));
            }

            // When the reveal rule fails, the Password node is left out entirely, not written
            // empty.
            if (!SecurityManager.RevealPasswordDisabled)
            {
                if (!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection, false))
                {
                    xml.AppendLine(ExportXmlManager.GetXmlNode("Password", connection.DataEntry.WebPassword));
                }
            }

            xml.AppendLine("</Web>");

            return xml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            return new string[] {
                nameof(DataEntryConnection.WebUserName),
                nameof(DataEntryConnection.WebDomain),
                nameof(DataEntryConnection.WebPassword)
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            DataEntryConnection value = connection.DataEntry;
            // Starts empty so the row keeps three values, in step with GetCsvColumns, even when
            // the password is withheld.
            string passwordValue = string.Empty;

            if (!SecurityManager.RevealPasswordDisabled)
            {
                if (!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection, false))
                {
                    passwordValue = value.WebPassword;
                }
            }
            return new string[]
            {
                value.WebUserName,
                value.WebDomain,
                passwordValue
            };
        }
    }
}
