/*
 * A clickable menu entry whose layout is loaded from a builder definition. It shows an image and a
 * text label, and it re-raises its click as the Command event. IsSelected and Tag are plain stored
 * values that nothing here reads.
 */
namespace Client.Views.Controls;

using Client.Helpers;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System;

public class QuickConnectMenuItem : Button
{
    [Builder.Object] private readonly Gtk.Image imgItemImage;
    [Builder.Object] private readonly Label lblItemName;

    public QuickConnectMenuItem() : this(BuilderHelper.CreateBuilder())
    {
        return;
    }

    /// <summary>
    /// The root widget comes from the builder's "MainView" object, and Autoconnect then fills the
    /// [Builder.Object] fields. Neither field can be used until that call has run.
    /// </summary>
    private QuickConnectMenuItem(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
    {
        builder.Autoconnect(this);
        return;
    }

    public event EventHandler Command;

    public bool IsSelected { get; set; }

    public Daldevel.Drawing.Image Image
    {
        get
        {
            // Casts the current Pixbuf to the drawing library's Image, so the value is converted
            // each time it is read.
            return (Daldevel.Drawing.Image)imgItemImage.Pixbuf;
        }
        set
        {
            imgItemImage.Pixbuf = value.ToPixbuf();
            return;
        }
    }

    public string Tag { get; set; }

    public string Text
    {
        get
        {
            return lblItemName.Text;
        }
        set
        {
            lblItemName.Text = value;
            return;
        }
    }

    /// <summary>
    /// Reached through the builder's signal wiring. It forwards the click to Command subscribers,
    /// with this item as the sender, and does nothing when no one has subscribed.
    /// </summary>
    private void OnClick(Object sender, EventArgs args)
    {
        Command?.Invoke(this, args);
        return;
    }
}
