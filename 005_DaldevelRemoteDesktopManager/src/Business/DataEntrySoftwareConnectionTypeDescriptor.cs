/*
 * Describes software license entries in the Password category. The serial list is one string,
 * split on Environment.NewLine with empty entries removed. ExportToHtml shows it as tags or as a
 * password row depending on SoftwareHidden, ExportToXml emits one Serial node per entry, and the
 * CSV pair adds one column per entry. GetCsvColumns and GetCsvValues split the same string in the
 * same way, so header and value counts stay equal for a given connection, though they can differ
 * from one connection to another.
 */
using System;
using System.Collections.Generic;
using System.Text;


using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntrySoftwareConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntrySoftwareConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Serial, DataEntryConnectionType.Software, SvgNames.Software)
        {

        }

        public override DataEntryCategory Category
        {
            get
            {
                return DataEntryCategory.Password;
            }
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // A null parameters object returns an empty string; parameters is used only for the
            // serials password row.
            if (parameters == null) return string.Empty;

            DataEntryConnection entry = connection.DataEntry;

            StringBuilder html = new StringBuilder();
            HtmlExportService.WriteItemContentStart(HtmlStyleName, html);
            HtmlExportService.WriteRow(nameof(entry.Software), UIResources.lblSoftware, entry.Software, html);
            HtmlExportService.WriteRow("Version", UIResources.lblVersion, entry.SoftwareVersion, html);
            HtmlExportService.WriteRow("LicensedTo", UIResources.lblLicencedTo, entry.SoftwareUserName, html);

            // The license count appears only when it is positive; a zero or negative count leaves
            // the row out.
            if (entry.SoftwareLicenseCount > 0)
            {
                HtmlExportService.WriteRow("LicenseCount", UIResources.lblLicenseCount, entry.SoftwareLicenseCount.ToString(), html);
            }
            HtmlExportService.WriteRow("Email", UIResources.lblAssociatedEmail, entry.SoftwareEmail, html);
            HtmlExportService.WriteRowDate("Purchase", UIResources.lblPurchaseDate, entry.SoftwarePurchase, html);
            HtmlExportService.WriteRowDate("Renewal", UIResources.lblRenewalDate, entry.SoftwareExpiration, html);

            // When SoftwareHidden is DefaultBoolean.Custom, the serials are listed as separate
            // tags. Any other value writes the whole serial text, blank lines included, through
            // WriteRowPassword.
            if (entry.SoftwareHidden == DefaultBoolean.Custom)
            {
                // RemoveEmptyEntries drops blank lines, so lines A, an empty line and B give two
                // tags, A and B; lines holding only spaces are kept.
                string[] serials = entry.SoftwareSerials.Split(new string[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);

                HtmlExportService.WriteRowTags("Serials", UIResources.lblLicenses, serials, html);
            }
            else
            {
                string text = entry.SoftwareSerials;
                HtmlExportService.WriteRowPassword("Note preserveBreaks", UIResources.lblLicenses, text, parameters, html);
            }

            HtmlExportService.WriteItemContentEnd(html);
            return html.ToString();
        }
        public override string ExportToXml(Connection connection)
        {
            DataEntryConnection entry = connection.DataEntry;
            StringBuilder xml = new StringBuilder();

            xml.AppendLine("<Serial>");
            // XML leaves out the license count and the purchase and renewal dates, which only HTML
            // writes.
            xml.AppendLine(GetXmlNode(nameof(entry.Software), entry.Software));
            xml.AppendLine(GetXmlNode("Version", entry.SoftwareVersion));
            xml.AppendLine(GetXmlNode("LicensedTo", entry.SoftwareUserName));
            xml.AppendLine(GetXmlNode("Email", entry.SoftwareEmail));

            // Serials are nested in a Serials element inside Serial; empty serial text produces an
            // empty Serials element.
            string[] serials = entry.SoftwareSerials.Split(new string[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
            xml.AppendLine("<Serials>");
            foreach (var serial in serials)
            {
                xml.AppendLine(GetXmlNode("Serial", serial));
            }
            xml.AppendLine("</Serials>");

            xml.AppendLine("</Serial>");
            return xml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // Four fixed headers come before the numbered ones, so two serial lines give
            // SerialNumber1 and SerialNumber2, six columns in all. Unlike the fixed headers of the
            // other descriptors, these headers depend on the connection.
            string[] serials = connection.DataEntry.SoftwareSerials.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var columns = new List<string>(5 + serials.Length);

            columns.Add("SerialSoftware");
            columns.Add("SerialVersion");
            columns.Add("SerialLicensedTo");
            columns.Add("SerialEmail");
            for (int i = 0; i < serials.Length; i++)
            {
                // Numbering starts at 1, so index i becomes SerialNumber(i+1).
                string index = (i + 1).ToString();
                columns.Add("SerialNumber" + index);
            }
            return columns.ToArray();
        }

        public override string[] GetCsvValues(Connection connection)
        {

            var dataEntry = connection.DataEntry;
            // This is the same split as in GetCsvColumns, so each serial lands under its own
            // SerialNumber header after the four fixed values.
            string[] serials = dataEntry.SoftwareSerials.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var values = new List<string>(5 + serials.Length)
                             {
                                 dataEntry.Software,
                                 dataEntry.SoftwareVersion,
                                 dataEntry.SoftwareUserName,
                                 dataEntry.SoftwareEmail,
                             };
            values.AddRange(serials);
            return values.ToArray();
        }

    }
}
