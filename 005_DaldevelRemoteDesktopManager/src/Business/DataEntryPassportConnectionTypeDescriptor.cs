/*
 * Describes passport data entries for export and for clipboard use, and files them under the
 * Identity category. The constructor registers one clipboard action whose enable check and copy
 * handler are the two methods at the bottom. ExportToHtml, ExportToXml and the CSV pair all emit
 * the same seven fields in the same order: last, first and middle name, gender, number, expiration
 * and country. Gender and country are turned into text by LocalizationService and CountryService
 * before output.
 */
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryPassportConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryPassportConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Passport, DataEntryConnectionType.Passport, SvgNames.Passport)
        {
            // OnClipboadPassportIsEnabled and OnClipboardPassportNumberExecute are passed as
            // delegates, and both match the (sender, connection) to bool shape that the action
            // expects.
            this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butPassportNumber, SvgNames.Passport, OnClipboardPassportNumberExecute, OnClipboadPassportIsEnabled));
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
            // A null parameters object returns an empty string with no item wrapper; parameters is
            // needed below, where WriteRowPassword writes the number.
            if (parameters == null) return string.Empty;

            var htmlBlock = new StringBuilder();
            HtmlExportService.WriteItemContentStart(HtmlStyleName, htmlBlock);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.PassportLastName), UIResources.lblLastName, connection.DataEntry.PassportLastName, htmlBlock);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.PassportFirstName), UIResources.lblFirstName, connection.DataEntry.PassportFirstName, htmlBlock);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.PassportMiddleName), UIResources.lblMiddleName, connection.DataEntry.PassportMiddleName, htmlBlock);
            // Gender is exported as text from LocalizationService.GetEnumText, not as the raw enum
            // value, and the same holds in XML and CSV.
            HtmlExportService.WriteRow(nameof(DataEntryConnection.PassportGender), UIResources.lblGender, LocalizationService.GetEnumText(connection.DataEntry.PassportGender), htmlBlock);
            // The passport number is the only row that goes through WriteRowPassword and the only
            // one that receives parameters.
            HtmlExportService.WriteRowPassword(nameof(DataEntryConnection.PassportNumber), UIResources.lblPassportNumber, connection.DataEntry.PassportNumber, parameters, htmlBlock);
            // The literal names PassportExpirationDate and PassportCountry differ from the source
            // properties PassportExpiration and PassportCountryCode. The same literals recur in
            // XML and CSV, so they must be changed together.
            HtmlExportService.WriteRowDate("PassportExpirationDate", UIResources.lblExpiration, connection.DataEntry.PassportExpiration, htmlBlock);
            HtmlExportService.WriteRow("PassportCountry", UIResources.lblCountryOfIssue, CountryService.GetCountryName(connection.DataEntry.PassportCountryCode), htmlBlock);

            HtmlExportService.WriteItemContentEnd(htmlBlock);
            return htmlBlock.ToString();
        }
        public override string ExportToXml(Connection connection)
        {
            var xmlBlock = new StringBuilder();
            xmlBlock.AppendLine("<Passport>");
            xmlBlock.AppendLine(GetXmlNode(nameof(DataEntryConnection.PassportLastName), connection.DataEntry.PassportLastName));
            xmlBlock.AppendLine(GetXmlNode(nameof(DataEntryConnection.PassportFirstName), connection.DataEntry.PassportFirstName));
            xmlBlock.AppendLine(GetXmlNode(nameof(DataEntryConnection.PassportMiddleName), connection.DataEntry.PassportMiddleName));
            xmlBlock.AppendLine(GetXmlNode(nameof(DataEntryConnection.PassportGender), LocalizationService.GetEnumText(connection.DataEntry.PassportGender)));
            xmlBlock.AppendLine(GetXmlNode(nameof(DataEntryConnection.PassportNumber), connection.DataEntry.PassportNumber));
            // XML formats the date with ToShortDateString, which follows the current culture's
            // short date pattern, while HTML uses WriteRowDate.
            xmlBlock.AppendLine(GetXmlNode("PassportExpirationDate", connection.DataEntry.PassportExpiration.ToShortDateString()));
            xmlBlock.AppendLine(GetXmlNode("PassportCountry", CountryService.GetCountryName(connection.DataEntry.PassportCountryCode)));
            xmlBlock.AppendLine("</Passport>");
            return xmlBlock.ToString();
        }

        /// <summary>
        /// The order must match GetCsvValues element for element; the connection argument is not
        /// read, so every passport yields the same seven headers.
        /// </summary>
        public override string[] GetCsvColumns(Connection connection)
        {
            return new[]
            {
                nameof(DataEntryConnection.PassportLastName),
                nameof(DataEntryConnection.PassportFirstName),
                nameof(DataEntryConnection.PassportMiddleName),
                nameof(DataEntryConnection.PassportGender),
                nameof(DataEntryConnection.PassportNumber),
                "PassportExpirationDate",
                "PassportCountry",
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntry = connection.DataEntry;
            // Seven values in header order; expiration and country are formatted exactly as in
            // ExportToXml.
            return new[]
            {
                dataEntry.PassportLastName,
                dataEntry.PassportFirstName,
                dataEntry.PassportMiddleName,
                LocalizationService.GetEnumText(connection.DataEntry.PassportGender),
                dataEntry.PassportNumber,
                dataEntry.PassportExpiration.ToShortDateString(),
                CountryService.GetCountryName(connection.DataEntry.PassportCountryCode),
            };
        }

        private bool OnClipboadPassportIsEnabled(object sender, Connection connection)
        {
            // The action stays disabled unless DataEntry.Find returns an entry for this
            // descriptor's type and subtype, and even then only when a passport number is stored.
            if (connection.DataEntry.Find(this.ConnectionType, base.SubType) == null) return false;
            return !string.IsNullOrEmpty(connection.DataEntry.PassportNumber);
        }
        private bool OnClipboardPassportNumberExecute(object sender, Connection connection)
        {
            // Returns whatever CopyToClipboardCustomData reports for the stored passport number.
            return CopyToClipboardCustomData(sender, connection, connection.DataEntry.PassportNumber);
        }
    }
}
