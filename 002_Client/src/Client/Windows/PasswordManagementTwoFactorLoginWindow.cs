/*
 * Asks for a two-factor validation code under a header whose image and text depend on the
 * requested mode. The constructor picks the header once and shows or hides the
 * remember-this-device check box. After the dialog closes, the caller reads ValidationCode and
 * RememberDevice. The validate button is enabled only while a code has been typed.
 */
using System;
using System.Resources;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Task = System.Threading.Tasks.Task;

namespace Client.Windows
{
	public class PasswordManagementTwoFactorLoginWindow : BaseModalDialog
	{
		[Builder.Object] private readonly Image imgHeader;
		[Builder.Object] private readonly Label lblHeader;
		[Builder.Object] private readonly Entry txtValidationCode;
		[Builder.Object] private readonly CheckButton chkRememberThisDevice;
		[Builder.Object] private readonly Button butValidate;
		
		public PasswordManagementTwoFactorLoginWindow(PasswordManagerAccessTwoFactorMode? mode, bool rememberMeVisible) : this(mode, rememberMeVisible, BuilderHelper.CreateBuilder()) { }
		
		private PasswordManagementTwoFactorLoginWindow(PasswordManagerAccessTwoFactorMode? mode, bool rememberMeVisible, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			// The mode name is appended after the translated header text, giving "<header>: <mode
			// name>".
			lblHeader.Text += ": ";
			
			// A null mode, or any mode without its own case, falls to default: no header image and
			// a generic code label.
			switch (mode)
			{
				case PasswordManagerAccessTwoFactorMode.GoogleAuthenticator:
					imgHeader.Pixbuf = ImageResources.DashboardGoogleAuthenticatorLarge.ToPixbuf();
					lblHeader.Text += UIResources.lblGoogleAuthenticator;
					break;
				case PasswordManagerAccessTwoFactorMode.YubiKey:
					imgHeader.Pixbuf = ImageResources.DashboardYubikeyLarge.ToPixbuf();
					lblHeader.Text += UIResources.lblYubiKey;
					break;
				case PasswordManagerAccessTwoFactorMode.MicrosoftAuthenticator:
					imgHeader.Pixbuf = ImageResources.DashboardMicrosoftAuthenticatorLarge.ToPixbuf();
					lblHeader.Text += UIResources.lblMicrosoftAuthenticator;
					break;
				case PasswordManagerAccessTwoFactorMode.Duo:
					imgHeader.Pixbuf = ImageResources.DashboardDuoLarge.ToPixbuf();
					lblHeader.Text += UIResources.lblDuo;
					break;
				case PasswordManagerAccessTwoFactorMode.Email:
					imgHeader.Pixbuf = ImageResources.DashboardMailLarge.ToPixbuf();
					lblHeader.Text += UIResources.lblEmail;
					break;
				default:
					imgHeader.Pixbuf = null;
					lblHeader.Text += UIResources.lblCode;
					break;
			}

			// When rememberMeVisible is false the check box is hidden, but RememberDevice still
			// reports its Active state.
			chkRememberThisDevice.Visible = rememberMeVisible;
		}

		public string ValidationCode => txtValidationCode.Text;
		public bool RememberDevice => chkRememberThisDevice.Active;
		
		private void OnValidationCodeChange(object sender, EventArgs args)
		{
			// An empty code keeps validation disabled. Any non-empty text, even whitespace,
			// enables it.
			butValidate.Sensitive = !string.IsNullOrEmpty(txtValidationCode.Text);
		}
	}
}
