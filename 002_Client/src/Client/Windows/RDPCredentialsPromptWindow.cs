/*
 * Prompts for the RDP credentials of one connection in a modal dialog. The constructor puts the
 * connection name into the title and prefills user name and domain from the connection's RDP
 * settings; the password starts empty. On OK or Cancel the entry texts are copied into Username,
 * Password and Domain and the dialog is hidden, so the caller reads these properties after the
 * response.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using Gtk;
using Daldevel.RemoteDesktopManager;

namespace Client.Windows
{
    public class RDPCredentialsPromptWindow : BaseModalDialog
    {

#pragma warning disable CS0649
#pragma warning disable CS0169

        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Image imgCredential;
        private readonly Connection connection;

        public RDPCredentialsPromptWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private RDPCredentialsPromptWindow(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("RDPCredentialsPromptWindow"))
        {
            builder.Autoconnect(this);
         
            BuilderHelper.Translate(this);

            this.connection = connection;
            lblTitle.Text = string.Format(MsgResources.PleaseEnterYourCredentialsForX, connection.Name);
            txtUsername.Text = this.connection.RDP.UserName;
            txtDomain.Text = this.connection.RDP.Domain;
        }

        /// <summary>
        /// These stay null until OK or Cancel copies the entries into them.
        /// </summary>
        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Domain { get; private set; }

        public void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Username = txtUsername.Text;
            Password = txtPassword.Text;
            Domain = txtDomain.Text;
            Hide();
        }

        public void OnOk(object sender, EventArgs args)
        {
            // Copied before Respond, so the values are already set when the response is handled.
            Username = txtUsername.Text;
            Password = txtPassword.Text;
            Domain = txtDomain.Text;
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
