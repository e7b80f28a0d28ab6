/*
 * Modal prompt that unlocks a named vault with a password, showing the vault's name and image and
 * offering a password show/hide toggle. OK stores the entered password in Password and Cancel
 * stores an empty string; each then responds and hides the dialog.
 */
using System;

using Client.Helpers;
using Client.Windows;
using Core.Graphics;
using Gtk;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Managers;
using Image = Gtk.Image;

namespace Client.Views.Login
{
    public class VaultLoginView : BaseModalDialog
    {
        [Builder.Object] readonly Entry txtVault;
        [Builder.Object] readonly Image imgVault;

        private readonly PasswordEntry txtPassword;

        public VaultLoginView (string vaultName, IImage vaultImage) : this (vaultName, vaultImage, BuilderHelper.CreateBuilder ())
        {
        }

        private VaultLoginView (string vaultName, IImage vaultImage, Builder builder) : base (builder.GetRawOwnedObject ("VaultLogin"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);

            txtVault.Text = vaultName;
            // vaultImage is dereferenced directly, so it must not be null.
            imgVault.Pixbuf = vaultImage.ToPixbuf ();

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butTogglePasswordVisibility"));
            // The PasswordEntry takes the same toggle button that the visibility wrapper is built
            // on.
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butTogglePasswordVisibility") as Button);
        }

        public string Password { get; private set; }

        private void OnCancel (object sender, EventArgs args)
        {
            // Empty rather than null after Cancel.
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
