/*
 * Describes Wi-Fi entries in the Identity category. It exports nine fields in the same order to
 * HTML, XML and CSV: base station name and password, server IP address, AirPort ID, network name,
 * wireless security, wireless network password, attached storage password and support phone
 * number. HTML sends the three passwords through WriteRowPassword with the export parameters and
 * the phone number through WriteRowPhone. XML and CSV write each stored value as is. Unlike the
 * passport and safe deposit descriptors, it registers no clipboard action.
 */
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryWifiConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Passes only the name, type and icon to the base; it adds no clipboard action and does
        /// not set IsGeneral.
        /// </summary>
        public DataEntryWifiConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Wifi, DataEntryConnectionType.Wifi, SvgNames.Wifi)
        {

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
            // A null parameters object returns an empty string, because the three password rows
            // need it.
            if (parameters == null) return string.Empty;

            var htmlBlock = new StringBuilder();
            HtmlExportService.WriteItemContentStart(HtmlStyleName, htmlBlock);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.WifiBaseStationName), UIResources.lblBaseStationName, connection.DataEntry.WifiBaseStationName, htmlBlock);
            // The base station password is the first of three rows sent through WriteRowPassword;
            // the other two are the wireless network password and the attached storage password.
            HtmlExportService.WriteRowPassword(nameof(DataEntryConnection.WifiBaseStationPassword), UIResources.lblBaseStationPassword, connection.DataEntry.WifiBaseStationPassword, parameters, htmlBlock);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.WifiServerIpAddress), UIResources.lblServerIpAddress, connection.DataEntry.WifiServerIpAddress, htmlBlock);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.WifiAirPortId), UIResources.lblAirPortId, connection.DataEntry.WifiAirPortId, htmlBlock);
            HtmlExportService.WriteRow(nameof(DataEntryConnection.WifiNetworkName), UIResources.lblNetworkName, connection.DataEntry.WifiNetworkName, htmlBlock);
            // Wireless security is exported as LocalizationService.GetEnumText output, not as the
            // raw enum, here and in XML and CSV.
            HtmlExportService.WriteRow(nameof(DataEntryConnection.WifiWirelessSecurity), UIResources.lblWirelessSecurity, LocalizationService.GetEnumText(connection.DataEntry.WifiWirelessSecurity), htmlBlock);
            HtmlExportService.WriteRowPassword(nameof(DataEntryConnection.WifiWirelessNetworkPassword), UIResources.lblWirelessNetworkPassword, connection.DataEntry.WifiWirelessNetworkPassword, parameters, htmlBlock);
            HtmlExportService.WriteRowPassword(nameof(DataEntryConnection.WifiAttachedStoragePassword), UIResources.lblAttachedStoragePassword, connection.DataEntry.WifiAttachedStoragePassword, parameters, htmlBlock);
            // The support phone number is the only row written with WriteRowPhone.
            HtmlExportService.WriteRowPhone(nameof(DataEntryConnection.WifiSupportPhoneNumber), UIResources.lblSupportPhoneNumber, connection.DataEntry.WifiSupportPhoneNumber, htmlBlock);

            HtmlExportService.WriteItemContentEnd(htmlBlock);
            return htmlBlock.ToString();
        }
        /// <summary>
        /// Wraps the nine nodes in a Wifi element, with one AppendLine per node.
        /// </summary>
        public override string ExportToXml(Connection connection)
        {
            var xmlBlock = new StringBuilder();
            xmlBlock.AppendLine("<Wifi>");
            // Element names come from nameof on DataEntryConnection, so renaming a property also
            // renames its XML element and its CSV header.
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.WifiBaseStationName), connection.DataEntry.WifiBaseStationName));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.WifiBaseStationPassword), connection.DataEntry.WifiBaseStationPassword));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.WifiServerIpAddress), connection.DataEntry.WifiServerIpAddress));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.WifiAirPortId), connection.DataEntry.WifiAirPortId));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.WifiNetworkName), connection.DataEntry.WifiNetworkName));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.WifiWirelessSecurity), LocalizationService.GetEnumText(connection.DataEntry.WifiWirelessSecurity)));
            // XML carries the password values as stored; the export parameters play no part
            // outside HTML.
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.WifiWirelessNetworkPassword), connection.DataEntry.WifiWirelessNetworkPassword));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.WifiAttachedStoragePassword), connection.DataEntry.WifiAttachedStoragePassword));
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode(nameof(DataEntryConnection.WifiSupportPhoneNumber), connection.DataEntry.WifiSupportPhoneNumber));
            xmlBlock.AppendLine("</Wifi>");
            return xmlBlock.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // The same nine nameof names in XML order. GetCsvValues must follow this order, and
            // the connection argument is not read.
            return new[]
            {
                nameof(DataEntryConnection.WifiBaseStationName),
                nameof(DataEntryConnection.WifiBaseStationPassword),
                nameof(DataEntryConnection.WifiServerIpAddress),
                nameof(DataEntryConnection.WifiAirPortId),
                nameof(DataEntryConnection.WifiNetworkName),
                nameof(DataEntryConnection.WifiWirelessSecurity),
                nameof(DataEntryConnection.WifiWirelessNetworkPassword),
                nameof(DataEntryConnection.WifiAttachedStoragePassword),
                nameof(DataEntryConnection.WifiSupportPhoneNumber),
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            // Nine values aligned with GetCsvColumns, with security as enum text and passwords as
            // stored.
            return new[]
            {
                connection.DataEntry.WifiBaseStationName,
                connection.DataEntry.WifiBaseStationPassword,
                connection.DataEntry.WifiServerIpAddress,
                connection.DataEntry.WifiAirPortId,
                connection.DataEntry.WifiNetworkName,
                LocalizationService.GetEnumText(connection.DataEntry.WifiWirelessSecurity),
                connection.DataEntry.WifiWirelessNetworkPassword,
                connection.DataEntry.WifiAttachedStoragePassword,
                connection.DataEntry.WifiSupportPhoneNumber,
            };
        }
    }
}
