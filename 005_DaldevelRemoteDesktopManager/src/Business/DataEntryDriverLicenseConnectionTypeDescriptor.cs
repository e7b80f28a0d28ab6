/*
 * Describes the driver license entry, placed in the License category with the search keywords CAR
 * and WALLET, and exports its single WalletDriverLicense field to HTML, XML and CSV. The
 * constructor registers one clipboard action. Its enabled check and its copy handler read that
 * same field. The export methods read the field directly and do not first check the type info.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System.Text;
using static Daldevel.RemoteDesktopManager.DataEntryConnectionType;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryDriverLicenseConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryDriverLicenseConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_DriverLicense, DriverLicense, SvgNames.DriverLicense)
        {
            // Pairs the copy handler with its enabled check, so the clipboard action is offered
            // only when OnClipboardDriverLicenseIsEnabled returns true.
            this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butDriverLicense, SvgNames.DriverLicense, OnClipboardDriverLicenseExecute, OnClipboardDriverLicenseIsEnabled));
        }

        public override DataEntryCategory Category => DataEntryCategory.License;

        public override string[] Keywords => new string[] { "CAR", "WALLET" };

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // Without export parameters the method writes nothing, not even the item wrapper.
            if (parameters == null)
            {
                return string.Empty;
            }

            StringBuilder html = new StringBuilder();
            HtmlExportService.WriteItemContentStart(this.HtmlStyleName, html);

            // Written as a password row, so masking follows the export parameters. The trailing
            // true fills the argument position that the web descriptor computes from security
            // settings.
            HtmlExportService.WriteRowPassword("DriverLicense", UIResources.lblDriverLicense, connection.DataEntry.WalletDriverLicense, parameters, html, true);

            HtmlExportService.WriteItemContentEnd(html);
            return html.ToString();
        }

        public override string ExportToXml(Connection connection)
        {
            StringBuilder xml = new StringBuilder();
            // The single field sits inside a Wallet element, the same wrapper the membership and
            // social security descriptors use.
            xml.AppendLine("<Wallet>");

            xml.AppendLine(ExportXmlManager.GetXmlNode("DriverLicense", connection.DataEntry.WalletDriverLicense));


            xml.AppendLine("</Wallet>");

            return xml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // nameof keeps the CSV header in step with the property name if that property is
            // renamed.
            return new string[] { nameof(DataEntryConnection.WalletDriverLicense) };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            return new string[] { connection.DataEntry.WalletDriverLicense };
        }
        private bool OnClipboardDriverLicenseExecute(object sender, Connection connection)
        {
            return DataEntryConnectionTypeDescriptor.CopyToClipboardCustomData(sender, connection, connection.DataEntry.WalletDriverLicense);
        }

        private bool OnClipboardDriverLicenseIsEnabled(object sender, Connection connection)
        {
            // Find with this descriptor's ConnectionType and SubType confirms that the entry holds
            // this kind of data. Without that check, any entry that has WalletDriverLicense set
            // would enable the action.
            if (connection.DataEntry.Find(this.ConnectionType, SubType) == null)
            {
                return false;
            }

            return !string.IsNullOrEmpty(connection.DataEntry.WalletDriverLicense);
        }
    }
}
