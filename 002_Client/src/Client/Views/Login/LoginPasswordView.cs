/*
 * Modal prompt that collects a single password with a show/hide toggle, optionally retitled,
 * relabeled and given an icon by the caller. OK copies the entry into Password, and Cancel sets it
 * to empty. Either way the dialog then responds and hides, so the caller reads Password after the
 * run returns.
 */
using System;

using Client.Helpers;
using Client.Windows;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Services;
using Image = Gtk.Image;

namespace Client.Views.Login
{
    public class LoginPasswordView : BaseModalDialog
    {
        [Builder.Object] readonly Label lblTitle;
        [Builder.Object] readonly Label lblPassword;
        [Builder.Object] readonly Image imgLogo;
        private readonly PasswordEntry txtPassword;

        public LoginPasswordView (string title, IImage icon, string passwordLabel = null) : this (title, icon, passwordLabel, BuilderHelper.CreateBuilder ())
        {
        }

        private LoginPasswordView (string title, IImage icon, string passwordLabel, Builder builder) : base (builder.GetRawOwnedObject ("LoginPasswordWindow"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);

            // The toggle wrapper is not stored; the PasswordEntry is handed the same builder
            // button.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butTogglePasswordVisibility"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butTogglePasswordVisibility") as Button);

            if (!string.IsNullOrEmpty (title))
            {
                lblTitle.Text = title;
            }
            // A null or empty title keeps the label text from the builder, and the window title
            // mirrors the label.
            Title = lblTitle.Text;

            if (icon is { })
            {
                imgLogo.Pixbuf = icon.ToPixbuf ();
            }

            // Only null keeps the default label; an empty string blanks it.
            if (passwordLabel != null)
            {
                lblPassword.Text = passwordLabel;
            }
        }

        public string Password { get; private set; }

        private void OnCancel (object sender, EventArgs args)
        {
            Password = string.Empty;

            Respond (ResponseType.Cancel);
            Hide ();
        }

        private void OnOk (object sender, EventArgs args)
        {
            Password = txtPassword.Password;

            Respond (ResponseType.Ok);
            Hide ();
        }
    }
}
