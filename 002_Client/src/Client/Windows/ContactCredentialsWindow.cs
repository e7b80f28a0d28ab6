/*
 * Modal dialog that edits a CredentialInfo in place. The constructor builds the password entry,
 * visibility button and strength widgets from the builder and copies the username, domain and
 * password into them. OK writes the three values back onto the same object and hides the dialog.
 */
using Client.Views.Controls;
using RemoteDesktopManager.AddOn;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
	public partial class ContactCredentialsWindow : BaseModalDialog
	{
		[Builder.ObjectAttribute] private readonly Entry txtUsername;
		[Builder.ObjectAttribute] private readonly Entry txtDomain;

		private readonly PasswordEntry txtPassword;
		private readonly CredentialInfo credentialInfo;

		public ContactCredentialsWindow(CredentialInfo credentialInfo, bool isViewMode) : this(credentialInfo,isViewMode, BuilderHelper.CreateBuilder())
		{
			
		}
		private ContactCredentialsWindow(CredentialInfo credentialInfo,bool isViewMode, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			
			BuilderHelper.Translate(this);
			
			// The visibility button and strength entry are built around builder widgets but not
			// kept in fields. The strength entry is given txtPassword.
			new PasswordVisibilityButton(builder.GetRawOwnedObject("butHidePassword"));
			this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butHidePassword") as Button);
			new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), this.txtPassword);
			
			this.credentialInfo = credentialInfo;
			this.txtUsername.Text = this.credentialInfo.UserName;
			this.txtDomain.Text = this.credentialInfo.Domain;
			this.txtPassword.Password = this.credentialInfo.Password;
			// View mode only stops the fields from taking focus. OnOk does not check it and still
			// copies the values back when run.
			this.txtUsername.CanFocus = !isViewMode;
			this.txtDomain.CanFocus = !isViewMode;
			this.txtPassword.CanFocus = !isViewMode;
		}

		public void OnOk(object sender, System.EventArgs args)
		{
			this.credentialInfo.UserName = this.txtUsername.Text;
			this.credentialInfo.Domain = this.txtDomain.Text;
			this.credentialInfo.Password = this.txtPassword.Password;
			Hide();
		}
	}
}
