/*
 * Holds one syntax-highlighting rule for terminal output: a keyword or pattern, its colours, how
 * it is matched (case sensitivity, whole word, regex) and a sort position, in a form XmlSerializer
 * can save and load. The colour and name strings are computed for display and are never stored.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class SyntaxHighlightingItem
    {
        /// <summary>
        /// Defaults set here match the DefaultValue attributes below, so a value left out of the
        /// XML because it equals its default reloads as the same value; change both together.
        /// </summary>
        public SyntaxHighlightingItem()
        {
            Name = string.Empty;
            ID = string.Empty;
            ForegroundColor = TerminalSyntaxHighlightingColorValue.Black;
            BackgroundColor = TerminalSyntaxHighlightingColorValue.White;
            IsCompleteWord = true;
            Keyword = string.Empty;
            SortOrder = -1;
        }

        [DefaultValue("")]
        public string Name { get; set; }

        /// <summary>
        /// Display label: Name if it is set, otherwise the keyword text passed through
        /// StringUtils.ReplaceXmlLine, with any CRLF left after that replaced by ", ", so a
        /// multi-line keyword list reads as one comma-separated line. XmlSerializer skips it
        /// because it has no setter.
        /// </summary>
        public string NameString
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Name))
                    return this.Name;

                return StringUtils.ReplaceXmlLine(this.Keyword).Replace("\r\n", ", ");
            }
        }

        [DefaultValue("")]
        public string ID { get; set; }

        [DefaultValue("")]
        public string Keyword { get; set; }

        [DefaultValue(TerminalSyntaxHighlightingColorValue.Black)]
        public TerminalSyntaxHighlightingColorValue ForegroundColor { get; set; }

        /// <summary>
        /// Localised text for ForegroundColor, built from the enum on each read; XmlIgnore keeps it
        /// out of the saved XML.
        /// </summary>
        [XmlIgnore]
        public string ForegroundString
        {
            get
            {
                return LocalizationService.GetEnumText(this.ForegroundColor);
            }
        }

        [DefaultValue(TerminalSyntaxHighlightingColorValue.White)]
        public TerminalSyntaxHighlightingColorValue BackgroundColor { get; set; }

        [XmlIgnore]
        public string BackgroundString
        {
            get
            {
                return LocalizationService.GetEnumText(this.BackgroundColor);
            }
        }

        [DefaultValue(false)]
        public bool IsCaseSensitive { get; set; }

        [DefaultValue(true)]
        public bool IsCompleteWord { get; set; }

        [DefaultValue(false)]
        public bool IsRegex { get; set; }

        [DefaultValue(false)]
        public bool IsUnderlined { get; set; }

        /// <summary>
        /// -1 means no position has been assigned yet.
        /// </summary>
        [DefaultValue(-1)]
        public int SortOrder { get; set; }
    }
}
