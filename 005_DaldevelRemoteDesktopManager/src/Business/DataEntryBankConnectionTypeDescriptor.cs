/*
 * Describes a bank account data entry: it exports the account fields and adds a clipboard action
 * that copies the account number. The HTML export writes eleven fields, with the PIN passed
 * through the password writer and the phone through the phone writer. The XML and CSV exports
 * cover only six fields. The constructor registers the clipboard action in the base list, whose
 * enabled callback gates the copy done by the execute callback.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryBankConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryBankConnectionTypeDescriptor()
			: base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.DataEntryConnectionType_BankInfo, DataEntryConnectionType.BankInfo,
				Daldevel.RemoteDesktopManager.Managers.SvgNames.Bank)
        {
			// Registered at construction so that ClipboardCustomActions in the base class exposes
			// it. The enabled callback decides availability and the execute callback performs the
			// copy.
			ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butBankAccountNumber, Daldevel.RemoteDesktopManager.Managers.SvgNames.Bank,
				OnClipboardBankAccountNumberExecute, OnClipboadBankAccountNumberIsEnabled));
		}

		public override DataEntryCategory Category => DataEntryCategory.Web;

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
            // A null parameters object returns an empty string instead of partial HTML; the
            // password row below needs the parameters.
            if (parameters == null) return string.Empty;

			StringBuilder htmlString = new StringBuilder();

			HtmlExportService.WriteItemContentStart(HtmlStyleName, htmlString);

			HtmlExportService.WriteRow("BankName", UIResources.lblBankName, connection.DataEntry.BankName, htmlString);
			HtmlExportService.WriteRow("BankBranch", UIResources.lblBankBranch, connection.DataEntry.BankBranch, htmlString);
			HtmlExportService.WriteRow("BankAccountType", UIResources.lblAccountType, connection.DataEntry.BankAccountType, htmlString);
			HtmlExportService.WriteRow("BankAccountOwner", UIResources.lblAccountOwner, connection.DataEntry.BankAccountOwner, htmlString);
			HtmlExportService.WriteRow("BankAccountNumber", UIResources.lblAccountNumber, connection.DataEntry.BankAccountNumber, htmlString);
			HtmlExportService.WriteRow("BankRoutingNumber", UIResources.lblRoutingNumber, connection.DataEntry.BankRoutingNumber, htmlString);
            // Only the PIN row receives the export parameters, so that its value can be rendered
            // by the password writer.
            HtmlExportService.WriteRowPassword("BankPin", UIResources.lblPIN, connection.DataEntry.BankPin, parameters, htmlString);
            HtmlExportService.WriteRow("BankSWIFT", UIResources.lblSWIFT, connection.DataEntry.BankSWIFT, htmlString);
			HtmlExportService.WriteRowPhone("BankPhone", UIResources.lblPhone, connection.DataEntry.BankPhone, htmlString);
			HtmlExportService.WriteRow("BankAccountAddress", UIResources.lblAddress, connection.DataEntry.BankAccountAddress, htmlString);
			HtmlExportService.WriteRow("BankContact", UIResources.lblContact, connection.DataEntry.BankContact, htmlString);

			HtmlExportService.WriteItemContentEnd(htmlString);

			return htmlString.ToString();
		}

		/// <summary>
		/// Unlike the alarm descriptor, there is no type-info check here, so the six nodes are
		/// always written, each escaped by GetXmlNode.
		/// </summary>
		public override string ExportToXml(Connection connection)
		{
			StringBuilder xml = new StringBuilder();
			xml.AppendLine("<Bank>");

			xml.AppendLine(GetXmlNode("BankName", connection.DataEntry.BankName));
			xml.AppendLine(GetXmlNode("BankAccountNumber", connection.DataEntry.BankAccountNumber));
            xml.AppendLine(GetXmlNode("BankPin", connection.DataEntry.BankPin));
			xml.AppendLine(GetXmlNode("BankPhone", connection.DataEntry.BankPhone));
			xml.AppendLine(GetXmlNode("BankAccountAddress", connection.DataEntry.BankAccountAddress));
			xml.AppendLine(GetXmlNode("BankContact", connection.DataEntry.BankContact));

			xml.AppendLine("</Bank>");

			return xml.ToString();
        }

        /// <summary>
        /// Fixed column order that must stay aligned index by index with the array returned by
        /// GetCsvValues.
        /// </summary>
        public override string[] GetCsvColumns(Connection connection)
		{
			return new string[] { "BankName", "BankAccountNumber", "BankPin", "BankPhone", "BankAccountAddress", "BankContact" };
		}

		public override string[] GetCsvValues(Connection connection)
		{
			var entry = connection.DataEntry;
			// Same six fields in the same order as GetCsvColumns.
			return new string[] { entry.BankName, entry.BankAccountNumber, entry.BankPin, entry.BankPhone, 
				entry.BankAccountAddress, entry.BankContact };
		}

		/// <summary>
		/// Builds one table row with a "label" cell and a "value" cell, each carrying the given
		/// class; both texts are inserted without encoding.
		/// </summary>
		private static string GetHtmlBlock(string className, string labelValue, string value)
        {
            return $"<tr><td class=\"label {className}\">{labelValue}</td><td class=\"value {className}\">{value}</td></tr>";
        }
		/// <summary>
		/// The action is enabled only when the data entry contains this descriptor's type and
		/// subtype and the account number is non-empty.
		/// </summary>
		private bool OnClipboadBankAccountNumberIsEnabled(object sender, Connection connection)
		{
			if (connection.DataEntry.Find(ConnectionType, SubType) == null)
			{
				return false;
			}

			return (string.IsNullOrEmpty(connection.DataEntry.BankAccountNumber)) == false;
		}

		private bool OnClipboardBankAccountNumberExecute(object sender, Connection connection)
		{
			// The shared helper returns false without copying when the sender is not a
			// ConnectionCustomAction.
			return CopyToClipboardCustomData(sender, connection, connection.DataEntry.BankAccountNumber);
		}
    }
}
