/*
 * Persists only a report's Guid, written as an XML attribute, and a CSS file name that starts as
 * an empty string.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public class OptionReport
    {
        public OptionReport()
        {
            ReportID = Guid.Empty;
            CssFilename = string.Empty;
        }

        [DefaultValue("")]
        public string CssFilename { get; set; }

        /// <summary>
        /// Looked up through ReportService on every read and excluded from XML, so only ReportID is
        /// stored; a new instance asks for Guid.Empty.
        /// </summary>
        [XmlIgnore]
        public ReportDescriptor Descriptor
        {
            get
            {
                return ReportService.GetReportDescriptor(ReportID);
            }
        }

        [DefaultValue("")]
        [XmlAttribute]
        public Guid ReportID { get; set; }
    }
}
