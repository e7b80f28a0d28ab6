/*
 * Modal prompt for a share passphrase with a show/hide toggle. OK stores the entry text in
 * Passphrase and Cancel stores an empty string; both then respond and hide the dialog.
 */
using System;

using Client.Helpers;
using Client.Windows;
using Gtk;
using Client.Views.Controls;

namespace Client.Views.Login
{
    public class PromptSharePasswordView : BaseModalDialog
    {
        private readonly PasswordEntry txtPassword;

        public PromptSharePasswordView () : this (BuilderHelper.CreateBuilder ())
        {
        }

        private PromptSharePasswordView (Builder builder) : base (builder.GetRawOwnedObject ("PromptSharePassword"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);

            // The PasswordEntry is given the same toggle button that the visibility wrapper was
            // built on.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butTogglePasswordVisibility"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butTogglePasswordVisibility") as Button);
        }

        public string Passphrase { get; private set; }

        private void OnCancel (object sender, EventArgs args)
        {
            // Empty rather than null, so callers see an empty passphrase after Cancel.
            Passphrase = string.Empty;

            Respond (ResponseType.Cancel);
            Hide ();
        }

        private void OnOk (object sender, EventArgs args)
        {
            Passphrase = txtPassword.Password;

            Respond (ResponseType.Ok);
            Hide ();
        }
    }
}
