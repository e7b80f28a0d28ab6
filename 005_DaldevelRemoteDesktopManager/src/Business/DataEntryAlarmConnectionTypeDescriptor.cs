/*
 * Exports an alarm data entry's list of employee, alarm code and employee code values to HTML, XML
 * and CSV. Each export first checks GetDataEntryConnectionTypeInfo for alarm type info on the
 * connection. It then reads the values once through GetDataEntryAlarmValues. When that info is
 * missing, HTML and XML fall back to the base descriptor's empty output and the CSV methods return
 * null.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryAlarmConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryAlarmConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.DataEntryConnectionType_Alarm, DataEntryConnectionType.Alarm,
                Daldevel.RemoteDesktopManager.Managers.SvgNames.Alarm)
        { }

        public override DataEntryCategory Category => DataEntryCategory.Web;

        /// <summary>
        /// Builds a three-column table with one row per alarm value. A protected code goes through
        /// GetProtectedBlock with the export parameters, and every other cell is HTML-encoded. When
        /// the value list is null, the null-conditional Select passes null rows to GetRowTable.
        /// </summary>
        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // GetDataEntryConnectionTypeInfo matches on the enum only, so alarm info with any
            // subtype enables this branch.
            if(GetDataEntryConnectionTypeInfo(connection) != null)
            {
                var alarmCodes = connection.DataEntry.GetDataEntryAlarmValues();

                StringBuilder htmlString = new StringBuilder();

                HtmlExportService.WriteItemContentStart(HtmlStyleName, htmlString);

                htmlString.Append(HtmlExportService.GetRowTable(new[]
                {
                    UIResources.lblName, UIResources.lblAlarmCode, UIResources.lblEmployeeCode
                }, alarmCodes?.Select(x => new[]
                {
                    HtmlUtils.HtmlEncode(x.Employee),
                    (x.IsProtected ? HtmlExportService.GetProtectedBlock(x.AlarmCode, parameters) : HtmlUtils.HtmlEncode(x.AlarmCode)),
                    HtmlUtils.HtmlEncode(x.EmployeeCode)
                }).ToArray(), false));

                HtmlExportService.WriteItemContentEnd(htmlString);

                return htmlString.ToString();
            }
            // The base version writes only the empty item wrapper named after HtmlStyleName.
            return base.ExportToHtml(connection, parameters);

        }

        /// <summary>
        /// The Alarm and Codes wrapper is always written when alarm info exists, so a null list
        /// yields an empty Codes element. Each value becomes a Code element whose names and text
        /// are escaped by GetXmlNode.
        /// </summary>
        public override string ExportToXml(Connection connection)
        {
            if (GetDataEntryConnectionTypeInfo(connection) != null)
            {
                var alarmCodes = connection.DataEntry.GetDataEntryAlarmValues();

                var xml = new StringBuilder();
                xml.AppendLine("<Alarm>");
                xml.AppendLine("<Codes>");

                if(alarmCodes != null)
                {
                    // ToList gives a List so that List.ForEach can be used on the array.
                    alarmCodes.ToList().ForEach(dataEntryAlarmValue =>
                    {
                        xml.AppendLine("<Code>");
                        xml.AppendLine(GetXmlNode("AlarmEmployee", dataEntryAlarmValue.Employee));
                        xml.AppendLine(GetXmlNode("AlarmCode", dataEntryAlarmValue.AlarmCode));
                        xml.AppendLine(GetXmlNode("AlarmEmployeeCode", dataEntryAlarmValue.EmployeeCode));
                        xml.AppendLine("</Code>");
                    });
                }
                xml.AppendLine("</Codes>");
                xml.AppendLine("</Alarm>");
                return xml.ToString();

            }
            return base.ExportToXml(connection);
        }

        /// <summary>
        /// Columns are numbered from 1 in triples so they line up with GetCsvValues. For example,
        /// two values give AlarmEmployee1, AlarmCode1, AlarmEmployeeCode1, AlarmEmployee2,
        /// AlarmCode2, AlarmEmployeeCode2, which is six columns.
        /// </summary>
        public override string[] GetCsvColumns(Connection connection)
        {
            if (GetDataEntryConnectionTypeInfo(connection) != null)
            {
                DataEntryAlarmValue[] alarmCodes = connection.DataEntry.GetDataEntryAlarmValues();
                // The capacity is three entries per alarm value, matching the three columns added
                // in each pass.
                var columns = new List<string>(alarmCodes.Length * 3);
                for (int i = 0; i < alarmCodes.Length; i++)
                {
                    string suffix = (i + 1).ToString();
                    columns.Add("AlarmEmployee" + suffix);
                    columns.Add("AlarmCode" + suffix);
                    columns.Add("AlarmEmployeeCode" + suffix);
                }
                return columns.ToArray();
            }
            return null;
        }

        public override string[] GetCsvValues(Connection connection)
        {
            if (GetDataEntryConnectionTypeInfo(connection) != null)
            {
                DataEntryAlarmValue[] alarmCodes = connection.DataEntry.GetDataEntryAlarmValues();
                var values = new List<string>(alarmCodes.Length * 3);
                // Values are appended in the same employee, code, employee-code order as the
                // column triples, so index i of values belongs to column i.
                alarmCodes.ForEach(a =>
                {
                    values.Add(a.Employee);
                    values.Add(a.AlarmCode);
                    values.Add(a.EmployeeCode);
                });
                return values.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Wraps the value in a table cell with the class "value" plus the given class; the value
        /// is inserted without encoding.
        /// </summary>
        private static string GetHtmlBlock(string className, string value)
        {
            return $"<td class=\"value {className}\">{value}</td>";
        }
    }
}
