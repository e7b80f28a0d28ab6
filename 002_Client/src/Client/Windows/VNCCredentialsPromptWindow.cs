/*
 * Asks for the user name, password and domain for one connection in a modal dialog. The dialog is
 * built from the "RDPCredentialsPromptWindow" builder object, and its fields are pre-filled from
 * the connection's RDP user name and domain. The OK and Cancel handlers copy the entry texts into
 * the public properties and then set the dialog's response, so the caller reads Username, Password
 * and Domain after the dialog returns.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using static Gtk.Builder;

namespace Client.Windows
{
    public class VNCCredentialsPromptWindow : BaseModalDialog
    {
        [ObjectAttribute] private readonly Gtk.Entry txtUsername;
        [ObjectAttribute] private readonly Gtk.Entry txtDomain;
        [ObjectAttribute] private readonly Gtk.Entry txtPassword;
        [ObjectAttribute] private readonly Gtk.Label lblTitle;
        [ObjectAttribute] private readonly Gtk.Image imgCredential;
        private readonly Connection connection;

        public string Username { get; private set; }

        public string Password { get; private set; }

        public string Domain { get; private set; }


        public VNCCredentialsPromptWindow(Connection connection) : this(connection, Helpers.BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect must run first, because it binds the ObjectAttribute fields that the lines
        /// below write to. The password entry is never pre-filled.
        /// </summary>
        private VNCCredentialsPromptWindow(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("RDPCredentialsPromptWindow"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            this.connection = connection;

            lblTitle.Text = string.Format(MsgResources.PleaseEnterYourCredentialsForX, connection.Name);
            txtUsername.Text = this.connection.RDP.UserName;
            txtDomain.Text = this.connection.RDP.Domain;
            // The cast requires LargeImage to hold a Gdk.Pixbuf; any other object throws
            // InvalidCastException here.
            imgCredential.Pixbuf = (Gdk.Pixbuf)connection.LargeImage;
        }

        public void OnCancel(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.Cancel);

            Username = txtUsername.Text;
            Password = txtPassword.Text;
            Domain = txtDomain.Text;

            Hide();
        }

        public void OnOk(object sender, EventArgs args)
        {
            // The values are copied before Respond, so anything that handles the Ok response can
            // already read them.
            Username = txtUsername.Text;
            Password = txtPassword.Text;
            Domain = txtDomain.Text;

            Respond(Gtk.ResponseType.Ok);

            Hide();
        }
    }
}
