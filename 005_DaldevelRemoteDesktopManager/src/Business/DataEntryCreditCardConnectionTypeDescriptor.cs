/*
 * Describes the credit-card kind of data entry for export and clipboard use, reading every value
 * from connection.DataEntry. The constructor registers one clipboard action that copies the card
 * number. The action is enabled only when the entry matches this descriptor's type and subtype and
 * the number is non-empty. ExportToHtml writes labelled rows between a start and an end call, and
 * masks eight sensitive fields when the entry asks for it. The XML and CSV exports write a
 * smaller, fixed set of seven fields, and GetCsvColumns and GetCsvValues must keep the same order.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using System.Text;
using Properties = Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryCreditCardConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryCreditCardConnectionTypeDescriptor() :
            base(Properties.BusinessResources.DataEntryConnectionType_CreditCard, DataEntryConnectionType.PaymentCreditCardAccount, SvgNames.CreditCard)
        {
            // The callbacks are passed as method groups: the first runs the copy, and the second
            // decides whether the action is available for a given connection.
            ClipboardCustomActionList.Add(new ConnectionCustomAction(Properties.UIResources.butCreditCardNumber, SvgNames.CreditCard, OnClipboardCreditCardExecute, OnClipboadCreditCardIsEnabled));

            // The cryptocurrency descriptor sets this flag to false instead.
            IsGeneral = true;
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // A null parameters object yields an empty string rather than an exception. The
            // connection is not checked, and both it and its DataEntry are dereferenced below.
            if (parameters == null)
                return string.Empty;

            StringBuilder html = new StringBuilder();

            HtmlExportService.WriteItemContentStart(HtmlStyleName, html);

            HtmlExportService.WriteRow(nameof(connection.DataEntry.CreditCardOwner), Properties.UIResources.lblCardOwner, connection.DataEntry.CreditCardOwner, html);

            HtmlExportService.WriteRow(nameof(connection.DataEntry.CreditCardType), Properties.UIResources.lblCardType, connection.DataEntry.CreditCardType, html);

            // The valid-from text is built only when the year is non-empty, so a month without a
            // year is dropped. For example, month "03" with year "2027" gives "03-2027", while
            // month "03" with year "" gives "".
            string validfrom = string.Empty;
            if (!string.IsNullOrEmpty(connection.DataEntry.CreditCardValidFromYear))
            {
                validfrom = string.Format("{0}-{1}", connection.DataEntry.CreditCardValidFromMonth, connection.DataEntry.CreditCardValidFromYear);
            }

            // The expiration text follows the same rule as valid-from: it stays empty unless the
            // expiration year is set.
            string expiration = string.Empty;
            if (!string.IsNullOrEmpty(connection.DataEntry.CreditCardExpirationYear))
            {
                expiration = string.Format("{0}-{1}", connection.DataEntry.CreditCardExpirationMonth, connection.DataEntry.CreditCardExpirationYear);
            }

            // When CreditCardHideSensitive is set, the eight sensitive fields go through
            // WriteRowPassword, which also receives parameters. Otherwise they are written as
            // plain rows. The keys "CreditCardPIN", "CreditCardValidFrom" and
            // "CreditCardExpiration" are literals, because nameof(CreditCardPin) would give
            // "CreditCardPin" and the two date rows have no single backing property.
            if (connection.DataEntry.CreditCardHideSensitive)
            {
                HtmlExportService.WriteRowPassword(nameof(connection.DataEntry.CreditCardNumber), Properties.UIResources.lblCardNumber, connection.DataEntry.CreditCardNumber, parameters, html);

                HtmlExportService.WriteRowPassword("CreditCardValidFrom", Properties.UIResources.lblValidFrom, validfrom, parameters, html);

                HtmlExportService.WriteRowPassword("CreditCardExpiration", Properties.UIResources.lblExpiration, expiration, parameters, html);

                HtmlExportService.WriteRowPassword(nameof(connection.DataEntry.CreditCardSecurity), Properties.UIResources.lblValidationCVC, connection.DataEntry.CreditCardSecurity, parameters, html);

                HtmlExportService.WriteRowPassword("CreditCardPIN", Properties.UIResources.lblPIN, connection.DataEntry.CreditCardPin, parameters, html);

                HtmlExportService.WriteRowPassword(nameof(connection.DataEntry.CreditCardPassword), Properties.UIResources.lblPassword, connection.DataEntry.CreditCardPassword, parameters, html);

                HtmlExportService.WriteRowPassword(nameof(connection.DataEntry.CreditCardVerifiedBy), Properties.UIResources.lblVerifiedBy, connection.DataEntry.CreditCardVerifiedBy, parameters, html);

                HtmlExportService.WriteRowPassword(nameof(connection.DataEntry.CreditCardSecureCode), Properties.UIResources.lblSecureCode, connection.DataEntry.CreditCardSecureCode, parameters, html);
            }
            else
            {
                HtmlExportService.WriteRow(nameof(connection.DataEntry.CreditCardNumber), Properties.UIResources.lblCardNumber, connection.DataEntry.CreditCardNumber, html);

                HtmlExportService.WriteRow("CreditCardValidFrom", Properties.UIResources.lblValidFrom, validfrom, html);

                HtmlExportService.WriteRow("CreditCardExpiration", Properties.UIResources.lblExpiration, expiration, html);

                HtmlExportService.WriteRow(nameof(connection.DataEntry.CreditCardSecurity), Properties.UIResources.lblValidationCVC, connection.DataEntry.CreditCardSecurity, html);

                HtmlExportService.WriteRow("CreditCardPIN", Properties.UIResources.lblPIN, connection.DataEntry.CreditCardPin, html);

                HtmlExportService.WriteRow(nameof(connection.DataEntry.CreditCardPassword), Properties.UIResources.lblPassword, connection.DataEntry.CreditCardPassword, html);

                HtmlExportService.WriteRow(nameof(connection.DataEntry.CreditCardVerifiedBy), Properties.UIResources.lblVerifiedBy, connection.DataEntry.CreditCardVerifiedBy, html);

                HtmlExportService.WriteRow(nameof(connection.DataEntry.CreditCardSecureCode), Properties.UIResources.lblSecureCode, connection.DataEntry.CreditCardSecureCode, html);
            }

            // The issuing bank and both phone rows are written the same way whether or not
            // sensitive data is hidden.
            HtmlExportService.WriteRow(nameof(connection.DataEntry.CreditCardIssuingBank), Properties.UIResources.lblIssuingBank, connection.DataEntry.CreditCardIssuingBank, html);

            // The phone numbers use WriteRowPhone instead of WriteRow.
            HtmlExportService.WriteRowPhone(nameof(connection.DataEntry.CreditCardCustomerServicePhone), Properties.UIResources.lblCustomerServicePhone, connection.DataEntry.CreditCardCustomerServicePhone, html);

            HtmlExportService.WriteRowPhone(nameof(connection.DataEntry.CreditCardInternationalServicePhone), Properties.UIResources.lblInternationalServicePhone, connection.DataEntry.CreditCardInternationalServicePhone, html);

            // This closes the block opened by WriteItemContentStart at the top, so the two calls
            // stay paired.
            HtmlExportService.WriteItemContentEnd(html);

            return html.ToString();
        }

        /// <summary>
        /// Unlike the HTML export, this has no hide-sensitive branch. It writes only owner, type,
        /// number, expiration, security code, PIN and password.
        /// </summary>
        public override string ExportToXml(Connection connection)
        {
            StringBuilder xml = new StringBuilder();
            xml.AppendLine("<CreditCard>");
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode(nameof(connection.DataEntry.CreditCardOwner), connection.DataEntry.CreditCardOwner));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode(nameof(connection.DataEntry.CreditCardType), connection.DataEntry.CreditCardType));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("CreditCardNumber", connection.DataEntry.CreditCardNumber));
            // The month and year are joined unconditionally, so an entry with no expiration
            // produces "-" here, whereas the HTML export leaves the value empty.
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("CreditCardExpiration", connection.DataEntry.CreditCardExpirationMonth + "-" + connection.DataEntry.CreditCardExpirationYear));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("CreditCardSecurity", connection.DataEntry.CreditCardSecurity));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("CreditCardPIN", connection.DataEntry.CreditCardPin));
            xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("CreditCardPassword", connection.DataEntry.CreditCardPassword));
            xml.AppendLine("</CreditCard>");

            return xml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // The column list is fixed whatever the entry holds, and its positions must match the
            // array from GetCsvValues.
            return new string[] { "CreditCardOwner", "CreditCardType", "CreditCardNumber", "CreditCardExpiration", "CreditCardSecurity", "CreditCardPIN", "CreditCardPassword" };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            DataEntryConnection dataEntry = connection.DataEntry;
            // The fourth value joins month and year the same way as the XML export, so month "11"
            // and year "2026" give "11-2026".
            return new string[] { dataEntry.CreditCardOwner, dataEntry.CreditCardType, dataEntry.CreditCardNumber, dataEntry.CreditCardExpirationMonth + "-" + dataEntry.CreditCardExpirationYear, dataEntry.CreditCardSecurity, dataEntry.CreditCardPin, dataEntry.CreditCardPassword };
        }

        private bool OnClipboadCreditCardIsEnabled(object sender, Connection connection)
        {
            // Find returns null when the entry is not of this descriptor's ConnectionType and
            // SubType, which disables the action before the card number is read.
            if (connection.DataEntry.Find(ConnectionType, SubType) == null)
                return false;

            return !string.IsNullOrEmpty(connection.DataEntry.CreditCardNumber);
        }

        private bool OnClipboardCreditCardExecute(object sender, Connection connection)
        {
            DataEntryConnection dataEntry = connection.DataEntry;
            // The result of CopyToClipboardCustomData becomes the action's result.
            return CopyToClipboardCustomData(sender, connection, dataEntry.CreditCardNumber);
        }
    }
}
