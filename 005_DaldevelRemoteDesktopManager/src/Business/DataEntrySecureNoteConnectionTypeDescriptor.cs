/*
 * Describes secure notes, which are marked general and keep their text in SecureNoteRtf.
 * ExportToHtml picks the text form by note type, then writes it as a password row when the note is
 * protected and as a description row otherwise. XML and CSV always convert the stored text with
 * RtfHelperService.ToText into a single Note or SecureNote field.
 */
using System.Text;

using Daldevel.RemoteDesktopManager.Kernel;

using Daldevel.Utils;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntrySecureNoteConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntrySecureNoteConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_SecureNote, DataEntryConnectionType.SecureNote, SvgNames.SecureNote)
        {
            this.IsGeneral = true;
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // A null parameters object returns an empty string; parameters supplies the export
            // mode and feeds the password row.
            if (parameters == null) return string.Empty;

            var htmlBlock = new StringBuilder();
            HtmlExportService.WriteItemContentStart(HtmlStyleName, htmlBlock);

            // The switch below covers only RDMCustom and Plain, so any other note type keeps the
            // stored text unchanged.
            string text = connection.DataEntry.SecureNoteRtf;

            switch (connection.DataEntry.SecureNoteType)
            {
                case SecureNoteType.RDMCustom:
                    // For RDMCustom, non-RTF content is dropped in Enterprise mode and kept raw in
                    // other modes; RTF content is converted to text.
                    if (!StringUtils.IsRtf(connection.DataEntry.SecureNoteRtf))
                    {
                        text = parameters.Mode == HtmlExportMode.Enterprise ? string.Empty : connection.DataEntry.SecureNoteRtf;
                    }
                    else
                    {
                        text = RtfHelperService.ToText(connection.DataEntry.SecureNoteRtf);
                    }
                    break;
                case SecureNoteType.Plain:
                    text = RtfHelperService.ToText(connection.DataEntry.SecureNoteRtf);
                    break;
            }

            if (connection.DataEntry.SecureNoteIsProtected)
            {
                // Protected notes go through WriteRowPassword, which receives parameters.
                HtmlExportService.WriteRowPassword("Note preserveBreaks", UIResources.lblNote, text, parameters, htmlBlock);
            }
            else
            {
                // The last argument is the inverse of the SecureNoteRenderHtmlInPlaintext option,
                // so turning that option on passes false.
                HtmlExportService.WriteRowDescription("Note", UIResources.lblNote, text, htmlBlock, true, !OptionService.Options.SecureNoteRenderHtmlInPlaintext);
            }
            
            HtmlExportService.WriteItemContentEnd(htmlBlock);
            return htmlBlock.ToString();
        }
        public override string ExportToXml(Connection connection)
        {
            var xmlBlock = new StringBuilder();
            xmlBlock.AppendLine("<SecureNote>");
            // XML converts every note the same way, whatever its SecureNoteType or protection
            // flag.
            string text = RtfHelperService.ToText(connection.DataEntry.SecureNoteRtf);
            xmlBlock.AppendLine(ExportXmlManager.GetXmlNode("Note", text));
            xmlBlock.AppendLine("</SecureNote>");
            return xmlBlock.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            return new[]
            {
                "SecureNote",
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntry = connection.DataEntry;
            return new[]
            {
                RtfHelperService.ToText(dataEntry.SecureNoteRtf),
            };
        }

        private static string GetHtmlBlock(string className, string labelValue, string value)
        {
            return string.Format("<div><div class=\"label {0}\">{1}</div><div class=\"value {0}\"><pre>{2}</pre></div></div>", className, labelValue, value);
        }
    }
}
