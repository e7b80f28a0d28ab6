/*
 * Describes the membership entry in the License category, searchable by CLUB and WALLET, and
 * exports the WalletMembership field to HTML, XML and CSV. The constructor adds a clipboard action
 * that copies that field. The action is enabled only when the entry matches this type and the
 * field is non-empty. Each export reads the field straight from connection.DataEntry, with no
 * type-info check.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System.Text;
using static Daldevel.RemoteDesktopManager.DataEntryConnectionType;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryMembershipConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryMembershipConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Membership, Membership, SvgNames.Membership)
        {
            // The fourth argument is the enabled check that gates the copy handler passed as the
            // third.
            this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butMembership, SvgNames.Membership, OnClipboardMembershipExecute, OnClipboardMembershipIsEnabled));
        }

        public override DataEntryCategory Category => DataEntryCategory.License;

        public override string[] Keywords => new string[] { "CLUB", "WALLET" };

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // A null parameters object short-circuits to an empty string, skipping the item
            // wrapper as well.
            if (parameters == null)
            {
                return string.Empty;
            }

            StringBuilder html = new StringBuilder();
            HtmlExportService.WriteItemContentStart(this.HtmlStyleName, html);

            // The value goes through WriteRowPassword under the membership number label, so it is
            // masked according to the export parameters, just like a password.
            HtmlExportService.WriteRowPassword("Membership", UIResources.lblMembershipNumber, connection.DataEntry.WalletMembership, parameters, html, true);

            HtmlExportService.WriteItemContentEnd(html);
            return html.ToString();
        }

        public override string ExportToXml(Connection connection)
        {
            StringBuilder xml = new StringBuilder();
            xml.AppendLine("<Wallet>");

            // The node name Membership matches the HTML row key written by ExportToHtml.
            xml.AppendLine(ExportXmlManager.GetXmlNode("Membership", connection.DataEntry.WalletMembership));


            xml.AppendLine("</Wallet>");

            return xml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // One column, whose name comes from nameof, so it matches the single value
            // GetCsvValues returns.
            return new string[] {
                nameof(DataEntryConnection.WalletMembership)
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            DataEntryConnection value = connection.DataEntry;

            return new string[]
            {
                value.WalletMembership
            };
        }
        private bool OnClipboardMembershipExecute(object sender, Connection connection)
        {
            // Copies the membership value through the shared base helper and returns that helper's
            // result.
            return DataEntryConnectionTypeDescriptor.CopyToClipboardCustomData(sender, connection, connection.DataEntry.WalletMembership);
        }

        private bool OnClipboardMembershipIsEnabled(object sender, Connection connection)
        {
            // The type and subtype must match before the field is even looked at, so a stale
            // WalletMembership value on another kind of entry does not enable the copy.
            if (connection.DataEntry.Find(this.ConnectionType, SubType) == null)
            {
                return false;
            }

            return !string.IsNullOrEmpty(connection.DataEntry.WalletMembership);
        }
    }
}
