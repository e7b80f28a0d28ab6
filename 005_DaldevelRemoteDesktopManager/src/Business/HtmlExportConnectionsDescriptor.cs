/*
 * Registers the HTML export of connections as an Export-category report that keeps the base
 * GetData and Generate but sets CssName to the embedded light stylesheet resource.
 */
using System;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlExportConnectionsDescriptor : ReportDescriptor
    {
        public HtmlExportConnectionsDescriptor()
        {
            this.ReportID = new Guid("66079BB7-D174-4E0A-895B-CC9025F52975");
            this.ReportType = ReportType.HtmlExportConnection;
            this.Name = BusinessResources.ReportType_HtmlExportConnection;
            this.SvgName = SvgNames.Session;
            this.Category = ReportCategory.Export;
            CssName = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
        }
    }
}
