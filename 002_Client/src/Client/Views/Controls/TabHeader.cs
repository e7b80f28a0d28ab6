/*
 * A horizontal tab header that packs an optional image, a title label that takes the spare space,
 * and an optional borderless close button. It shows all of them at once. Clicking close calls the
 * OnClose action, which the owner supplies and only this class can read.
 */
namespace Client.Views.Controls;

using System;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Image = Daldevel.Drawing.Image;
using Action = System.Action;

public class TabHeader : Box
{
    #region Constructor

    public TabHeader(string title, bool canClose = false) : base(Orientation.Horizontal, 0)
    {
        SetupHeader(title, null, canClose);
    }

    public TabHeader(string title, Image image, bool canClose = false) : base(Orientation.Horizontal, 0)
    {
        SetupHeader(title, image, canClose);
    }

    #endregion

    public Action OnClose { private get; set; }
    
    #region Methods    

    private void OnClose_Clicked(object sender, EventArgs args)
    {
        // Does nothing when no OnClose action has been set.
        OnClose?.Invoke();
    }

    private void SetupHeader(string title, Image image, bool canClose)
    {
        // Image
        if (image is not null)
        {
            // The image is converted to a Pixbuf once, when the header is built. Later changes to
            // the Image are not shown.
            var widget = new Gtk.Image(image.ToPixbuf());
            PackStart(widget, false, false, 0);
        }

        // Title
        var titleWidget = new Label(title) { Margin = 5 };
        PackStart(titleWidget, true, true, 0);
        
        // Close Button
        if (canClose)
        {
            var closeButton = new Button { Relief = ReliefStyle.None, FocusOnClick = false };
            var imageWidget = new Gtk.Image(Stock.Close, IconSize.Menu);

            closeButton.Add(imageWidget);
            closeButton.Clicked += OnClose_Clicked;
            
            PackStart(closeButton, false, false, 0);
        }
        
        ShowAll();
    }

    #endregion
}
