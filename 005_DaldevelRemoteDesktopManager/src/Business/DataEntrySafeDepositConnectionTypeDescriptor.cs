/*
 * Describes safe deposit box entries, filed under the Identity category, for HTML, XML and CSV
 * export and for copying the passcode to the clipboard. The five fields are institution, address,
 * box number, customer service number and passcode. XML and CSV use that order, while HTML puts
 * the customer service number before the box number. In HTML the box number and passcode pass
 * through GetProtectedBlock with the export parameters; XML and CSV write all five stored values
 * as they are.
 */
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntrySafeDepositConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntrySafeDepositConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_SafetyDeposit, DataEntryConnectionType.SafeDeposit, SvgNames.SafeDeposit)
        {
            // Adds one clipboard action for the passcode. Its enable check and copy handler are
            // the two methods at the bottom, passed as delegates.
            this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butSafetyDepositPasscode, SvgNames.SafeDeposit, OnClipboardSafetyDepositPasscodeExecute, OnClipboadSafetyDepositIsEnabled));
        }
        public override DataEntryCategory Category
        {
            get
            {
                return DataEntryCategory.Identity;
            }
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            var htmlBlock = new StringBuilder();
            HtmlExportService.WriteItemContentStart(HtmlStyleName, htmlBlock);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.SafeDepositInstitution), UIResources.lblInstitution, connection.DataEntry.SafeDepositInstitution, htmlBlock);
            // The address alone uses WriteRowDescription instead of WriteRow.
            HtmlExportService.WriteRowDescription(nameof(DataEntryConnection.SafeDepositAddress), UIResources.lblAddress, connection.DataEntry.SafeDepositAddress, htmlBlock);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.SafeDepositCustomerServiceNumber), UIResources.lblCustomerServiceNumber, connection.DataEntry.SafeDepositCustomerServiceNumber, htmlBlock);
            // GetProtectedBlock wraps the box number and the passcode using parameters before
            // WriteRow receives them. These calls pass a final false argument that the other
            // WriteRow calls here leave out.
            HtmlExportService.WriteRow(nameof(DataEntryConnection.SafeDepositBoxNumber), UIResources.lblBoxNumber, HtmlExportService.GetProtectedBlock(connection.DataEntry.SafeDepositBoxNumber, parameters), htmlBlock, false);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.SafeDepositPasscode), UIResources.lblPasscode, HtmlExportService.GetProtectedBlock(connection.DataEntry.SafeDepositPasscode, parameters), htmlBlock, false);
            HtmlExportService.WriteItemContentEnd(htmlBlock);
            return htmlBlock.ToString();
        }
        public override string ExportToXml(Connection connection)
        {
            var xmlBlock = new StringBuilder();
            xmlBlock.AppendLine("<SafeDeposit>");
            // Element names come from nameof on DataEntryConnection properties, so renaming a
            // property changes the exported element name.
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.SafeDepositInstitution), connection.DataEntry.SafeDepositInstitution));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.SafeDepositAddress), connection.DataEntry.SafeDepositAddress));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.SafeDepositBoxNumber), connection.DataEntry.SafeDepositBoxNumber));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.SafeDepositCustomerServiceNumber), connection.DataEntry.SafeDepositCustomerServiceNumber));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.SafeDepositPasscode), connection.DataEntry.SafeDepositPasscode));
            xmlBlock.AppendLine("</SafeDeposit>");
            return xmlBlock.ToString();
        }

        /// <summary>
        /// Headers are the same nameof names in XML order, and GetCsvValues must keep this order.
        /// The connection argument is not read.
        /// </summary>
        public override string[] GetCsvColumns(Connection connection)
        {
            return new[]
            {
                nameof(DataEntryConnection.SafeDepositInstitution),
                nameof(DataEntryConnection.SafeDepositAddress),
                nameof(DataEntryConnection.SafeDepositBoxNumber),
                nameof(DataEntryConnection.SafeDepositCustomerServiceNumber),
                nameof(DataEntryConnection.SafeDepositPasscode),
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntry = connection.DataEntry;
            // Raw stored values, passcode included, placed to match GetCsvColumns position by
            // position.
            return new[]
            {
                dataEntry.SafeDepositInstitution,
                dataEntry.SafeDepositAddress,
                dataEntry.SafeDepositBoxNumber,
                dataEntry.SafeDepositCustomerServiceNumber,
                dataEntry.SafeDepositPasscode,
            };
        }

        private static string GetHtmlBlock(string className, string labelValue, string value)
        {
            return string.Format("<tr><td class=\"label {0}\">{1}</td><td class=\"value {0}\">{2}</td></tr>", className, labelValue, value);
        }

        private static string GetHtmlBlockWithReturns(string className, string labelValue, string value)
        {
            return string.Format("<tr><td class=\"label {0}\">{1}</td><td class=\"value {0}\"><pre>{2}</pre></td></tr>", className, labelValue, value);
        }

        private bool OnClipboadSafetyDepositIsEnabled(object sender, Connection connection)
        {
            // Enabled only when DataEntry.Find returns an entry for this descriptor's type and
            // subtype and a passcode is stored; a null or empty passcode disables the action.
            if (connection.DataEntry.Find(this.ConnectionType, base.SubType) == null) return false;
            return !string.IsNullOrEmpty(connection.DataEntry.SafeDepositPasscode);
        }
        private bool OnClipboardSafetyDepositPasscodeExecute(object sender, Connection connection)
        {
            // Copies the stored passcode through CopyToClipboardCustomData and returns its result.
            return CopyToClipboardCustomData(sender, connection, connection.DataEntry.SafeDepositPasscode);
        }
    }
}
