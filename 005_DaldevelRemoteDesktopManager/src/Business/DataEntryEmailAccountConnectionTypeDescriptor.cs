/*
 * Describes the email-account kind of data entry and exports it as HTML, XML and CSV. The HTML
 * export writes name, email and the S/MIME flag as rows. If any POP3, IMAP or SMTP host name is
 * set, it starts a second block holding a table with one row per configured protocol. The XML
 * export always writes all three protocol sections and skips the SMTP credentials when SMTP reuses
 * the incoming settings. The CSV pair always lists the same twenty-three fields in matching order.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using System.Linq;
using System.Text;
using Properties = Daldevel.RemoteDesktopManager.Properties;
using Utils = Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryEmailAccountConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryEmailAccountConnectionTypeDescriptor() :
            base(Properties.BusinessResources.DataEntryConnectionType_EmailAccount, DataEntryConnectionType.EmailAccount, SvgNames.Email)
        {

        }

        /// <summary>
        /// Email accounts are grouped under personal information rather than the base category.
        /// </summary>
        public override DataEntryCategory Category
        {
            get
            {
                return DataEntryCategory.PersonalInformation;
            }
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // A null parameters object returns an empty string; connection and DataEntry are not
            // checked.
            if (parameters == null)
                return string.Empty;

            StringBuilder html = new StringBuilder();
            HtmlExportService.WriteItemContentStart(HtmlStyleName, html);

            HtmlExportService.WriteRow(nameof(connection.DataEntry.EmailYourName), Properties.UIResources.lblYourName, connection.DataEntry.EmailYourName, html);

            HtmlExportService.WriteRow(nameof(connection.DataEntry.Email), Properties.UIResources.lblEmail, connection.DataEntry.Email, html);

            // A true S/MIME flag prints the localized "yes" text, and false prints nothing.
            HtmlExportService.WriteRow(nameof(connection.DataEntry.EmailSMIME), Properties.UIResources.lblUseSMIME, connection.DataEntry.EmailSMIME ? Properties.UIResources.lblYes : string.Empty, html);

            // The protocol table is wanted only if at least one of the three host names is
            // non-empty; ports and credentials alone do not count.
            var emailSettingCondition = !string.IsNullOrEmpty(connection.DataEntry.EmailPOP3HostName) || !string.IsNullOrEmpty(connection.DataEntry.EmailIMAPHostName) ||
                                        !string.IsNullOrEmpty(connection.DataEntry.EmailSMTPHostName);
            if (emailSettingCondition)
            {
                // The general block is closed and a new one with the "SmtpPopImap" style is
                // opened. The single WriteItemContentEnd near the end then closes whichever block
                // is open, so start and end stay paired on both paths.
                HtmlExportService.WriteItemContentEnd(html);
                HtmlExportService.WriteItemContentStart("SmtpPopImap", html);

                html.Append("<table class=\"data-section\">");

                html.Append("<thead><tr>");
                // The first header cell is empty because each body row starts with a protocol
                // label.
                html.AppendFormat("<th>{0}</th>", string.Empty);
                html.AppendFormat("<th>{0}</th>", Properties.UIResources.lblPOP3HostName);
                html.AppendFormat("<th>{0}</th>", Properties.UIResources.lblPOP3Port);
                html.AppendFormat("<th>{0}</th>", Properties.UIResources.lblPOP3UserName);
                html.AppendFormat("<th>{0}</th>", Properties.UIResources.lblPOP3Password);
                html.AppendFormat("<th>{0}</th>", Properties.UIResources.lblUseSSL);
                html.AppendFormat("<th>{0}</th>", Properties.UIResources.lblPOP3Authentication);
                html.Append("</tr></thead>");
                html.Append("<tbody>");
                // Each protocol gets a row only when its host name is set. For example, if only an
                // SMTP host is filled in, the table has the header and one SMTP row.
                if (!string.IsNullOrEmpty(connection.DataEntry.EmailPOP3HostName))
                {
                    html.Append("<tr>");
                    html.AppendFormat("<td class=\"data-section--label\">{0}</td>", Properties.UIResources.gbPOP3);
                    // The host, port and user name are HTML-encoded.
                    html.AppendFormat("<td>{0}</td>", Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailPOP3HostName));
                    html.AppendFormat("<td>{0}</td>", Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailPOP3Port.ToString()));
                    html.AppendFormat("<td>{0}</td>", Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailPOP3UserName));
                    // The password is HTML-encoded first and then wrapped by GetProtectedBlock
                    // together with the export parameters.
                    html.AppendFormat("<td>{0}</td>", HtmlExportService.GetProtectedBlock(Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailPOP3Password), parameters));
                    html.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailPOP3SSL ? Properties.UIResources.lblYes : string.Empty);
                    // The authentication value is inserted through its own formatting, without
                    // HTML encoding.
                    html.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailPOP3Authentication);
                    html.Append("</tr>");
                }

                if (!string.IsNullOrEmpty(connection.DataEntry.EmailIMAPHostName))
                {
                    html.Append("<tr>");
                    html.AppendFormat("<td class=\"data-section--label\">{0}</td>", Properties.UIResources.gbIMAP);
                    html.AppendFormat("<td>{0}</td>", Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailIMAPHostName));
                    html.AppendFormat("<td>{0}</td>", Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailIMAPPort.ToString()));
                    html.AppendFormat("<td>{0}</td>", Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailIMAPUserName));
                    html.AppendFormat("<td>{0}</td>", HtmlExportService.GetProtectedBlock(Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailIMAPPassword), parameters));
                    html.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailIMAPSSL ? Properties.UIResources.lblYes : string.Empty);
                    html.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailIMAPAuthentication);
                    html.Append("</tr>");
                }

                if (!string.IsNullOrEmpty(connection.DataEntry.EmailSMTPHostName))
                {
                    html.Append("<tr>");
                    html.AppendFormat("<td class=\"data-section--label\">{0}</td>", Properties.UIResources.gbSMTP);
                    html.AppendFormat("<td>{0}</td>", Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailSMTPHostName));
                    html.AppendFormat("<td>{0}</td>", Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailSMTPPort.ToString()));
                    html.AppendFormat("<td>{0}</td>", Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailSMTPUserName));
                    html.AppendFormat("<td>{0}</td>", HtmlExportService.GetProtectedBlock(Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailSMTPPassword), parameters));
                    html.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailSMTPSSL ? Properties.UIResources.lblYes : string.Empty);
                    html.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailSMTPAuthentication);
                    html.Append("</tr>");
                }
                html.Append("</tbody>");
                html.Append("</table>");

            }

            HtmlExportService.WriteItemContentEnd(html);

            return html.ToString();
        }

        /// <summary>
        /// Unlike the HTML export, every protocol section is written even when its host name is
        /// empty. Null parameters are not involved here.
        /// </summary>
        public override string ExportToXml(Connection connection)
        {
            StringBuilder xml = new StringBuilder();
            xml.AppendLine("<EmailAccount>");
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Name", connection.DataEntry.EmailYourName));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Email", connection.DataEntry.Email));
            // The boolean and numeric fields are written with ToString, so the flags appear as
            // "True" or "False".
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("SMIME", connection.DataEntry.EmailSMIME.ToString()));
            xml.AppendLine("<POP3>");
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("HostName", connection.DataEntry.EmailPOP3HostName));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Port", connection.DataEntry.EmailPOP3Port.ToString()));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("UserName", connection.DataEntry.EmailPOP3UserName));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Password", connection.DataEntry.EmailPOP3Password));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("SSL", connection.DataEntry.EmailPOP3SSL.ToString()));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Authentication", connection.DataEntry.EmailPOP3Authentication.ToString()));
            xml.AppendLine("</POP3>");
            xml.AppendLine("<IMAP>");
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("HostName", connection.DataEntry.EmailIMAPHostName));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Port", connection.DataEntry.EmailIMAPPort.ToString()));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("UserName", connection.DataEntry.EmailIMAPUserName));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Password", connection.DataEntry.EmailIMAPPassword));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("SSL", connection.DataEntry.EmailIMAPSSL.ToString()));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Authentication", connection.DataEntry.EmailIMAPAuthentication.ToString()));
            xml.AppendLine("</IMAP>");
            xml.AppendLine("<SMTP>");
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("HostName", connection.DataEntry.EmailSMTPHostName));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Port", connection.DataEntry.EmailSMTPPort.ToString()));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("RequiresAuthentication", connection.DataEntry.EmailSMTPRequiresAuthentication.ToString()));

            // When SMTP reuses the incoming settings, only that flag is written, and the SMTP user
            // name, password, SSL and authentication are left out.
            if (connection.DataEntry.EmailSMTPUseSamesAsIncoming)
            {
                xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("UseSamesAsIncoming", connection.DataEntry.EmailSMTPUseSamesAsIncoming.ToString()));
            }
            else
            {
                xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("UserName", connection.DataEntry.EmailSMTPUserName));
                xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Password", connection.DataEntry.EmailSMTPPassword));
                // This SSL element is named "EmailSMTPSSL", while the POP3 and IMAP sections use
                // "SSL". Readers of this XML see these names as they are.
                xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("EmailSMTPSSL", connection.DataEntry.EmailSMTPSSL.ToString()));
                xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("Authentication", connection.DataEntry.EmailSMTPAuthentication.ToString()));
            }
            xml.AppendLine("</SMTP>");

            xml.AppendLine("</EmailAccount>");

            return xml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // There are twenty-three columns, and each position pairs with the same position in
            // GetCsvValues. Unlike the XML export, the SMTP credential columns are present
            // whatever UseSamesAsIncoming holds.
            return new string[] {"EmailYourName", "Email", "EmailSMIME", "EmailPOP3HostName", "EmailPOP3Port", "EmailPOP3UserName", "EmailPOP3Password", "EmailPOP3SSL", "EmailPOP3Authentication", "EmailIMAPHostName", "EmailIMAPPort", "EmailIMAPUserName", "EmailIMAPPassword", "EmailIMAPSSL", "EmailIMAPAuthentication", "EmailSMTPHostName", "EmailSMTPPort", "EmailSMTPRequiresAuthentication", "EmailSMTPUseSamesAsIncoming", "EmailSMTPUserName", "EmailSMTPPassword", "EmailSMTPSSL", "EmailSMTPAuthentication" };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            DataEntryConnection dataEntry = connection.DataEntry;
            // This has the same order as GetCsvColumns. Booleans, ports and authentication values
            // are converted with ToString.
            return new string[] { dataEntry.EmailYourName, dataEntry.Email, dataEntry.EmailSMIME.ToString(), dataEntry.EmailPOP3HostName, dataEntry.EmailPOP3Port.ToString(), dataEntry.EmailPOP3UserName, dataEntry.EmailPOP3Password, dataEntry.EmailPOP3SSL.ToString(), dataEntry.EmailPOP3Authentication.ToString(), dataEntry.EmailIMAPHostName, dataEntry.EmailIMAPPort.ToString(), dataEntry.EmailIMAPUserName, dataEntry.EmailIMAPPassword, dataEntry.EmailIMAPSSL.ToString(), dataEntry.EmailIMAPAuthentication.ToString(), dataEntry.EmailSMTPHostName, dataEntry.EmailSMTPPort.ToString(), dataEntry.EmailSMTPRequiresAuthentication.ToString(), dataEntry.EmailSMTPUseSamesAsIncoming.ToString(), dataEntry.EmailSMTPUserName, dataEntry.EmailSMTPPassword, dataEntry.EmailSMTPSSL.ToString(), dataEntry.EmailSMTPAuthentication.ToString() };
        }
    }
}
