/*
 * Asks for a single password, using the "RDPCredentialsPromptWindow" builder object; only its
 * password entry is read. OK and Cancel each store the entry text in Password, set the response
 * and hide the dialog, so the caller reads Password after the dialog returns.
 */
using System;
using Gtk;
using static Gtk.Builder;

namespace Client.Windows
{
    public class WaykPasswordPromptWindow : BaseModalDialog
    {
        [ObjectAttribute] private Entry txtPassword;
        [ObjectAttribute] private Label lblTitle;
        [ObjectAttribute] private Image imgCredential;

        public string Password { get; private set; }


        public WaykPasswordPromptWindow() : this(Helpers.BuilderHelper.CreateBuilder())
        {
        }

        private WaykPasswordPromptWindow(Builder builder) : base(builder.GetRawOwnedObject("RDPCredentialsPromptWindow"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
        }

        public void OnCancel(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.Cancel);
            Password = txtPassword.Text;
            Hide();
        }

        public void OnOk(object sender, EventArgs args)
        {
            // Password is stored before Respond, so any handler of the Ok response already sees
            // it.
            Password = txtPassword.Text;
            Respond(Gtk.ResponseType.Ok);
            Hide();
        }
    }
}
