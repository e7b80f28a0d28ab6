/*
 * Describes the door entry code data entry, files it under the Wallet category, and exports its
 * list of location and code pairs as HTML, XML and CSV. Each export that reads data first calls
 * GetDataEntryConnectionTypeInfo to check that the connection holds info for this entry type. If
 * it does not, HTML and XML fall back to the base class output and CSV values come back as null.
 * The pairs are read fresh from GetDataEntryDoorCodeValues on every call.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Daldevel.RemoteDesktopManager.Business.DataEntryConnection;
using static Daldevel.RemoteDesktopManager.DataEntryConnectionType;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryDoorCodeConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Hands the display name, the DoorEntryCode type and the door icon to the base descriptor.
        /// </summary>
        public DataEntryDoorCodeConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_DoorEntryCode, DoorEntryCode, SvgNames.Door)
        {

        }

        public override DataEntryCategory Category => DataEntryCategory.Wallet;

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (GetDataEntryConnectionTypeInfo(connection) == null)
            {
                return base.ExportToHtml(connection, parameters);
            }

            DataEntryDoorCodeValue[] doorCodes = connection.DataEntry.GetDataEntryDoorCodeValues();

            var html = new StringBuilder();
            // The start and end calls bracket the table, so the row table has to be appended
            // between them.
            HtmlExportService.WriteItemContentStart(HtmlStyleName, html);

            // Builds a two-column table with one row per door code. The location is HTML-encoded.
            // A protected code goes through GetProtectedBlock with the export parameters instead
            // of being encoded as plain text.
            html.Append(HtmlExportService.GetRowTable(new[] { UIResources.lblLocation, UIResources.lblCode }, doorCodes.Select(x => new[] { x.DoorLocation.HtmlEncode(), x.IsProtected ? HtmlExportService.GetProtectedBlock(x.DoorCode, parameters) : x.DoorCode.HtmlEncode() }).ToArray()));

            HtmlExportService.WriteItemContentEnd(html);

            return html.ToString();
        }

        private static string GetHtmlBlock(string className, string value)
        {
            return $"<td class=\"value {className}\">{value}</td>";
        }

        public override string ExportToXml(Connection connection)
        {
            if (GetDataEntryConnectionTypeInfo(connection) != null)
            {
                DataEntryDoorCodeValue[] values = connection.DataEntry.GetDataEntryDoorCodeValues();

                StringBuilder xml = new StringBuilder();

                xml.AppendLine("<DoorCodes>");
                xml.AppendLine("<Codes>");

                // A null array still yields empty Codes and DoorCodes elements rather than the
                // base output.
                if (values != null)
                {
                    values.ToList().ForEach(dataEntryDoorCodeValue =>
                    {
                        xml.AppendLine("<Code>");

                        xml.AppendLine(ExportXmlManager.GetXmlNode("DoorLocation", dataEntryDoorCodeValue.DoorLocation));
                        xml.AppendLine(ExportXmlManager.GetXmlNode("DoorCode", dataEntryDoorCodeValue.DoorCode));

                        xml.AppendLine("</Code>");
                    });
                }

                xml.AppendLine("</Codes>");
                xml.AppendLine("</DoorCodes>");
                return xml.ToString();
            }

            return base.ExportToXml(connection);
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // The column names do not depend on the connection, and their order matches the order
            // in which GetCsvValues writes each pair.
            List<string> values = new List<string> { "DoorLocation", "DoorCode" };
            return values.ToArray();
        }

        public override string[] GetCsvValues(Connection connection)
        {
            if (GetDataEntryConnectionTypeInfo(connection) != null)
            {
                DataEntryDoorCodeValue[] dataEntryDoorCodeValues = connection.DataEntry.GetDataEntryDoorCodeValues();
                // Capacity is two slots per code. For example, three codes give six values in the
                // order loc1, code1, loc2, code2, loc3, code3.
                List<string> values = new List<string>(dataEntryDoorCodeValues.Length * 2);
                dataEntryDoorCodeValues.ForEach(doorCodeValue =>
                {
                    values.Add(doorCodeValue.DoorLocation);
                    values.Add(doorCodeValue.DoorCode);
                });
                return values.ToArray();
            }

            // Returns null, not an empty array, when the connection has no info for this type.
            return null;
        }
    }
}
