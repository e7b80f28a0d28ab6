/*
 * Describes the custom data-entry kind, whose content is a list of name and value pairs from
 * GetDataEntryOtherValues. Each export first calls GetDataEntryConnectionTypeInfo. When that
 * returns null, HTML and XML fall back to the base descriptor and CSV returns null. HTML renders a
 * two-column table in which protected values go through GetProtectedBlock. The CSV column names
 * are numbered from 1 in step with the values.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Properties = Daldevel.RemoteDesktopManager.Properties;
using Utils = Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryOtherConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryOtherConnectionTypeDescriptor() :
            base(Properties.BusinessResources.DataEntryConnectionType_Custom, DataEntryConnectionType.Other, SvgNames.Other)
        {

        }

        public override DataEntryCategory Category
        {
            get
            {
                return DataEntryCategory.PersonalInformation;
            }
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null)
                return string.Empty;

            // Without type info, the base export is used instead of the name and value table.
            if (null == GetDataEntryConnectionTypeInfo(connection))
                return base.ExportToHtml(connection, parameters);

            var items = connection.DataEntry.GetDataEntryOtherValues();
            StringBuilder html = new StringBuilder();
            HtmlExportService.WriteItemContentStart(HtmlStyleName, html);
            // Each pair becomes one table row. Names are always HTML-encoded; protected values are
            // handed to GetProtectedBlock with parameters, and the others are encoded.
            html.Append(HtmlExportService.GetRowTable(new string[] { Properties.UIResources.lblName, Properties.UIResources.lblValue }, items.Select(x => new string[] { Utils.HtmlUtils.HtmlEncode(x.Name), x.IsProtected ? HtmlExportService.GetProtectedBlock(x.Value, parameters) : Utils.HtmlUtils.HtmlEncode(x.Value) }).ToArray()));
            HtmlExportService.WriteItemContentEnd(html);
            return html.ToString();
        }

        public override string ExportToXml(Connection connection)
        {
            if (GetDataEntryConnectionTypeInfo(connection) == null)
                return base.ExportToXml(connection);

            var items = connection.DataEntry.GetDataEntryOtherValues();
            StringBuilder xml = new StringBuilder();
            xml.AppendLine("<Other>");
            xml.AppendLine("<Items>");
            // A null list still produces empty Items and Other elements. Values are written
            // whether or not they are marked protected.
            if (items != null)
            {
                items.ToList().ForEach(dataEntryOtherValue =>
                {
                    xml.AppendLine("<Item>");
                    xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("OtherName", dataEntryOtherValue.Name));
                    xml.AppendLine(DataEntryConnectionTypeDescriptor.GetXmlNode("OtherValue", dataEntryOtherValue.Value));
                    xml.AppendLine("</Item>");
                });
            }
            xml.AppendLine("</Items>");
            xml.AppendLine("</Other>");
            return xml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            if (GetDataEntryConnectionTypeInfo(connection) != null)
            {
                DataEntryOtherValue[] items = connection.DataEntry.GetDataEntryOtherValues();
                // Each item adds a name column and a value column. For example, two items give
                // OtherName1, OtherValue1, OtherName2, OtherValue2.
                List<string> columns = new List<string>(items.Length * 2);
                for (int i = 0; i < items.Length; i++)
                {
                    string number = (i + 1).ToString();
                    columns.Add("OtherName" + number);
                    columns.Add("OtherValue" + number);
                }

                return columns.ToArray();
            }

            // Returning null rather than an empty array signals that there is no type info for
            // this entry.
            return null;
        }

        public override string[] GetCsvValues(Connection connection)
        {
            if (GetDataEntryConnectionTypeInfo(connection) != null)
            {
                DataEntryOtherValue[] items = connection.DataEntry.GetDataEntryOtherValues();
                List<string> values = new List<string>(items.Length * 2);
                // Names and values are added alternately, matching the column order built by
                // GetCsvColumns.
                items.ForEach(a =>
                {
                    values.Add(a.Name);
                    values.Add(a.Value);
                });
                return values.ToArray();
            }
            return null;
        }
    }
}
