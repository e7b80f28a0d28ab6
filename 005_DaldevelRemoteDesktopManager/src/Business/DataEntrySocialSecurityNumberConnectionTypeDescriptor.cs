/*
 * Describes the social security number entry in the License category, with the search keywords SSN
 * and WALLET, and exports WalletSocialSecurityNumber as HTML, XML or CSV. The constructor
 * registers a clipboard action whose copy handler and enabled check both use that field. The check
 * requires both a matching type and subtype and a non-empty number. The exports read the field
 * without consulting the type info.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System.Text;
using static Daldevel.RemoteDesktopManager.DataEntryConnectionType;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntrySocialSecurityNumberConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntrySocialSecurityNumberConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_SocialSecurityNumber, SocialSecurityNumber, SvgNames.SocialNumber)
        {
            // Registers the copy action together with its enabled predicate. The icon is the same
            // SocialNumber image used for the descriptor itself.
            this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butSocialSecurityNumber, SvgNames.SocialNumber, OnClipboardSocialSecurityNumberExecute, OnClipboardSocialSecurityNumberIsEnabled));
        }

        public override DataEntryCategory Category => DataEntryCategory.License;

        public override string[] Keywords => new string[] { "SSN", "WALLET" };

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null)
            {
                // Returns an empty string when no export parameters are given, so the entry
                // contributes no HTML at all.
                return string.Empty;
            }

            StringBuilder html = new StringBuilder();
            HtmlExportService.WriteItemContentStart(this.HtmlStyleName, html);

            // Uses the password row writer, so the number is masked or shown according to the
            // export parameters. The final true is the reveal argument.
            HtmlExportService.WriteRowPassword("SocialSecurityNumber", UIResources.lblSocialSecurityNumber, connection.DataEntry.WalletSocialSecurityNumber, parameters, html, true);

            HtmlExportService.WriteItemContentEnd(html);
            return html.ToString();
        }

        public override string ExportToXml(Connection connection)
        {
            StringBuilder xml = new StringBuilder();
            // Wraps the single node in a Wallet element, the same wrapper the other wallet-style
            // descriptors use.
            xml.AppendLine("<Wallet>");

            xml.AppendLine(ExportXmlManager.GetXmlNode("SocialSecurityNumber", connection.DataEntry.WalletSocialSecurityNumber));
            xml.AppendLine("</Wallet>");

            return xml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // The CSV header is the property name taken through nameof, and it pairs with the
            // single value from GetCsvValues.
            return new string[] {
                nameof(DataEntryConnection.WalletSocialSecurityNumber)
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            DataEntryConnection value = connection.DataEntry;

            return new string[]
            {
                value.WalletSocialSecurityNumber
            };
        }
        private bool OnClipboardSocialSecurityNumberExecute(object sender, Connection connection)
        {
            // Delegates to the shared base copy helper with the number, and passes its boolean
            // result back to the action.
            return DataEntryConnectionTypeDescriptor.CopyToClipboardCustomData(sender, connection, connection.DataEntry.WalletSocialSecurityNumber);
        }

        private bool OnClipboardSocialSecurityNumberIsEnabled(object sender, Connection connection)
        {
            // Find returns null when this entry does not carry the SocialSecurityNumber type and
            // subtype, and in that case the action stays disabled.
            if (connection.DataEntry.Find(this.ConnectionType, SubType) == null)
            {
                return false;
            }

            return !string.IsNullOrEmpty(connection.DataEntry.WalletSocialSecurityNumber);
        }
    }
}
