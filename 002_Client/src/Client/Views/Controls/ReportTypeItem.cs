/*
 * A flow-box tile for one report type, built from a builder layout. It copies the descriptor's
 * name, large image and category onto the tile and keeps the descriptor for whoever handles the
 * selection.
 */
namespace Client.Views.Controls;

using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

public class ReportTypeItem : FlowBoxChild
{
    [Builder.Object] readonly Image imgReportType;
    [Builder.Object] readonly Label lblName;

    public ReportTypeItem(ReportDescriptor reportDescriptor) : this(BuilderHelper.CreateBuilder())
    {
        // When the descriptor is null, the label keeps its built-in text and both ReportCategory
        // and ReportDescriptor stay null.
        if (reportDescriptor is not null)
        {
            lblName.Text = reportDescriptor.Name;
            imgReportType.Pixbuf = (Gdk.Pixbuf)reportDescriptor.ImageLarge;
            ReportCategory = reportDescriptor.Category;
            ReportDescriptor = reportDescriptor;
        }
    }

    private ReportTypeItem(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
    {
        builder.Autoconnect(this);
    }

    public Daldevel.RemoteDesktopManager.Business.ReportCategory? ReportCategory { get; set; } = null;

    public ReportDescriptor ReportDescriptor { get; set; }
}
