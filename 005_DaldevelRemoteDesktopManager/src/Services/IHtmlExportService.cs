/*
 * Builds HTML export text. Export turns a list of connections, a title and HtmlExportParameters
 * into one string. The Get helpers return HTML fragments as strings, while the Write helpers
 * append to a StringBuilder the caller supplies. WriteItemContentStart and WriteItemContentEnd
 * both take the div builder, so content written between the two calls goes into the same builder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IHtmlExportService : IService
    {
        string Export(List<Connection> connections, string title, HtmlExportParameters parameters);
        string GetLabelValueRow(string className, string labelValue);
        string GetImageFromConnection(Connection connection);
        /// <summary>
        /// Needs the export parameters as well as the data, so how a block is protected can depend
        /// on export settings.
        /// </summary>
        string GetProtectedBlock(string data, HtmlExportParameters parameters);
        /// <summary>
        /// ClassName and title default to empty strings, not null.
        /// </summary>
        string GetRowLabel(string label, string className = "", string title = "");
        /// <summary>
        /// Value defaults to null, while icon and action default to empty strings.
        /// </summary>
        string GetRow(string label, string value = null, string icon = "", string action = "");
        /// <summary>
        /// Takes column headers plus a jagged array of rows. ShowWhenNoData defaults to false, so
        /// an empty table is not rendered by default.
        /// </summary>
        string GetRowTable(string[] cols, string[][] rows, bool showWhenNoData = false);
        string GetRowValueDate(DateTime? dateTime, bool longDateFormat = false);
        /// <summary>
        /// Text defaults to null, targetBlank to true and isEmail to false, so a bare call produces
        /// a link that opens in a new target.
        /// </summary>
        string GetRowValueHref(string href, string text = null, bool targetBlank = true, bool isEmail = false);
        string ToDateString(Nullable<DateTime> dateTime);
        /// <summary>
        /// This overload takes an extra imageStyleName, and the next one omits it.
        /// </summary>
        void WriteItemContent(StringBuilder section, string htmlStyleName, string imageStyleName, StringBuilder div);
        void WriteItemContent(StringBuilder sectionGeneral, string htmlStyleName, StringBuilder div);
        void WriteItemContentEnd(StringBuilder div);
        void WriteItemContentStart(string htmlStyleName, StringBuilder div);
        /// <summary>
        /// SkipEmpty defaults to true, so rows with empty values are left out unless the caller
        /// passes false.
        /// </summary>
        void WriteRow(string className, string label, string value, StringBuilder body, bool skipEmpty = true);
        void WriteRowDate(string className, string label, DateTime? date, StringBuilder body, bool longDateFormat = false);
        /// <summary>
        /// Adds htmlEncode, which defaults to true. Passing false leaves the value unencoded.
        /// </summary>
        void WriteRowDescription(string className, string label, string value, StringBuilder body, bool skipEmpty = true, bool htmlEncode = true);
        /// <summary>
        /// SvgName defaults to an empty string and palette to ImagePaletteType.Flat.
        /// </summary>
        void WriteRowHref(string className, string label, string href, StringBuilder body, string svgName = "", ImagePaletteType palette = ImagePaletteType.Flat);
        /// <summary>
        /// AllowRevealPassword defaults to false. Unlike the other row writers, this one also takes
        /// the export parameters.
        /// </summary>
        void WriteRowPassword(string className, string label, string value, HtmlExportParameters parameters, StringBuilder body, bool allowRevealPassword = false);
        void WriteRowPhone(string className, string label, string phone, StringBuilder body);
        void WriteRowSkype(string className, string label, string phoneOrUsername, StringBuilder body);
        /// <summary>
        /// Tags come as any IEnumerable of strings.
        /// </summary>
        void WriteRowTags(string className, string label, IEnumerable<string> ilist, StringBuilder body);
        void WriteTitleSection(string title, string subTitle, string image, StringBuilder body);
    }
}
