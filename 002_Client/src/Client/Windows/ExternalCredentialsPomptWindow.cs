/*
 * Fills the username field with the given name and exposes what the user types in the password
 * field through Password, to be read after the dialog runs.
 */
using Client.Controls;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows
{
    public class ExternalCredentialsPomptWindow : BaseModalDialog
    {

        public ExternalCredentialsPomptWindow(string username) : this(username, BuilderHelper.CreateBuilder())
        {

        }

        private ExternalCredentialsPomptWindow(string username, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.txtUsername.Text = username;
        }

        public string Password
        {
            // Reads the entry's current text on each access rather than a stored copy.
            get => this.txtPassword.Text;
        }
        #pragma warning disable 649
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtUsername;
		[Builder.Object] private readonly Image imgTitle;
		[Builder.Object] private readonly Label lblTitle;
	#pragma warning restore 649
	}
}
