/*
 * Modal prompt for a username and password that can be pre-filled, with a password show/hide
 * toggle. Pre-fill values only go into the widgets. Username and Password stay unset until OK
 * copies the fields in or Cancel sets both to empty, after which the dialog responds and hides.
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
    public class LoginUsernamePasswordView : BaseModalDialog
    {
        [Builder.Object] readonly Label lblTitle;
        [Builder.Object] readonly Image imgLogo;
        [Builder.Object] readonly Entry txtUsername;
        private readonly PasswordEntry txtPassword;

        public LoginUsernamePasswordView (string title, IImage icon, string username = null, string password = null) : this (title, icon, BuilderHelper.CreateBuilder ())
        {
            // Runs after the private constructor has bound the widgets; a null username becomes an
            // empty entry.
            txtUsername.Text = username ?? string.Empty;
            txtPassword.Password = password;
        }

        private LoginUsernamePasswordView (string title, IImage icon, Builder builder) : base (builder.GetRawOwnedObject ("LoginUsernamePasswordWindow"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butTogglePasswordVisibility"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butTogglePasswordVisibility") as Button);

            // A null or empty title keeps the builder's label text, which also becomes the window
            // title.
            if (!string.IsNullOrEmpty (title))
            {
                lblTitle.Text = title;
            }
            Title = lblTitle.Text;

            // Without an icon, the builder's image is kept.
            if (icon is { })
            {
                imgLogo.Pixbuf = icon.ToPixbuf ();
            }
        }

        public string Password { get; private set; }
        public string Username { get; private set; }

        private void OnCancel (object sender, EventArgs args)
        {
            // Both are cleared, so after Cancel each reads as an empty string rather than null.
            Password = string.Empty;
            Username = string.Empty;

            Respond (ResponseType.Cancel);
            Hide ();
        }

        private void OnOk (object sender, EventArgs args)
        {
            Password = txtPassword.Password;
            Username = txtUsername.Text;

            Respond (ResponseType.Ok);
            Hide ();
        }
    }
}
