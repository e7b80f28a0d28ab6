/*
 * A flow-box tile for an embedded session in a thumbnail overview. It shows a still image and the
 * connection name, plus a start/stop button when the controller supports live display. Inside the
 * tile, a stack swaps between the still image and a detached live view. HasDetachedControl records
 * which of the two is showing, and the button image follows it.
 */
namespace Client.Views.Controls;

using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Stack = Gtk.Stack;

public class ThumbnailView : FlowBoxChild
{
    [Builder.Object] private readonly Label title;
    [Builder.Object] private readonly Image image;
    [Builder.Object] private readonly Button butStartStop;
    [Builder.Object] private readonly Image imgStartStop;
    [Builder.Object] private readonly Stack stack;
    public bool HasDetachedControl { get; private set; } = false;

    public IEmbeddedView Controller { get; }

    public ThumbnailView(ThumbnailInfo info) : this(info, BuilderHelper.CreateBuilder())
    {

    }

    private ThumbnailView(ThumbnailInfo info, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
    {
        builder.Autoconnect(this);

        Controller = info.Controller;
        image.Pixbuf = info.Image;
        title.Text = info.Controller.Connection.Name;
        // The start/stop button is shown only when the controller can display live.
        butStartStop.Visible = Controller.CanLiveDisplay;
        imgStartStop.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonTVPlaySmall;
    }

    /// <summary>
    /// Adds the live widget under the name "liveView" and shows it at once, with no transition.
    /// </summary>
    public void Attach(Widget detachedView)
    {
        stack.AddNamed(detachedView, "liveView");
        stack.SetVisibleChildFull("liveView", StackTransitionType.None);
        HasDetachedControl = true;
        imgStartStop.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonTVStopSmall;
    }

    public void CancelLivePreview()
    {
        // Removes whatever child is visible, which in live mode is the attached live view. The
        // controller then takes its view back.
        stack.Remove(stack.VisibleChild);
        Controller.Attach();
        HasDetachedControl = false;
        imgStartStop.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonTVPlaySmall;
    }

    public void LivePreview()
    {
        // Only asks the controller to detach and refreshes the overview. This tile switches to
        // live mode once Attach receives the widget.
        Controller.RequestDetach();
        EmbeddedViewManager.ThumbnailOverview?.RefreshThumbnails();
    }
    
    public void UpdateImage(Gdk.Pixbuf img)
    {
        image.Pixbuf = img;
    }

    /// <summary>
    /// The button toggles between the two modes based on HasDetachedControl.
    /// </summary>
    private void OnStartStop(Object sender, EventArgs args)
    {
        if (HasDetachedControl)
        {
            CancelLivePreview();
        }
        else
        {
            LivePreview();
        }
    }
}
