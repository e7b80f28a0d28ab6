/*
 * Edits the Dashlane credential settings of a connection: an email, password and device ID, or the
 * My Account settings instead, plus either a chosen vault account or an always-prompt list. The
 * constructor wires the widgets, wraps the password and device ID fields in PasswordEntry controls
 * and loads the stored values; Save validates them and writes them back onto
 * connection.Credentials. Browsing opens the Dashlane vault with the chosen login and copies the
 * picked account's name and ID into the fields.
 */
using System;
using Client.Views.Connections.CredentialSettings;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using PasswordManagerAccess.Dashlane;

namespace Client.Views.Connections.CredentialSettings
{
	[EditorForTypeDescriptor(typeof(DashlaneCredentialResolverConnectionTypeDescriptor))]
	public class DashlaneCredentialSettingsView : BaseConnectionSettingsView
	{
		[Builder.Object] private readonly Button butPasswordGeneratorDeviceID;
		[Builder.Object] private readonly CheckButton chkUseMyAccount;
		[Builder.Object] private readonly CheckButton chkPromptWithList;
		[Builder.Object] private readonly Entry txtAccountName;
		[Builder.Object] private readonly Entry txtAccountID;
		[Builder.Object] private readonly Entry txtEmail;
		[Builder.Object] private readonly SizeGroup groupAlwaysPromptList;
		[Builder.Object] private readonly SizeGroup groupUseMyAccount;

		private readonly Views.Controls.PasswordEntry txtPassword;
		private readonly Views.Controls.PasswordEntry txtDeviceID;
		private readonly Connection connection;
		private Account account;

		public DashlaneCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
		{
		}

		private DashlaneCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.connection = connection;

			new Views.Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
			new Views.Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butDeviceIDVisibility"));

			// The password and device ID are read and written through the PasswordEntry Password
			// property rather than an Entry's Text.
			txtPassword = new Views.Controls.PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button) { TouchConnection = this.connection };
			txtDeviceID = new Views.Controls.PasswordEntry(builder.GetRawOwnedObject("txtDeviceID"), builder.GetObject("butDeviceIDVisibility") as Button) { TouchConnection = this.connection };

			LoadSettings();
		}

		public override bool Save()
		{
			// The email is only required without My Account settings, and the account name is only
			// required without the prompt list.
			if (!chkUseMyAccount.Active && string.IsNullOrEmpty(txtEmail.Text))
			{
				UIService.ShowValidationMessage(MsgResources.RequiredDashlaneUsername);
				return false;
			}

			if (!chkPromptWithList.Active && string.IsNullOrEmpty(txtAccountName.Text))
			{
				UIService.ShowValidationMessage(MsgResources.RequiredDashlaneEntryName);
				return false;
			}

			// Fields that an active option replaces are cleared in the widgets first, so the
			// assignments below store empty strings for them. For example, with My Account on, the
			// username, password and device ID are saved empty.
			if (chkPromptWithList.Active)
			{
				txtAccountName.Text = string.Empty;
				txtAccountID.Text = string.Empty;
			}
			if (chkUseMyAccount.Active)
			{
				txtEmail.Text = string.Empty;
				txtPassword.Password = string.Empty;
				txtDeviceID.Password = string.Empty;
			}

			connection.Credentials.DashlaneAlwaysPromptWithList = chkPromptWithList.Active;
			connection.Credentials.DashlaneUseMyAccountSettings = chkUseMyAccount.Active;
			connection.Credentials.DashlaneUsername = txtEmail.Text;
			connection.Credentials.DashlanePassword = txtPassword.Password;
			// The device ID field is stored as DashlaneUKI.
			connection.Credentials.DashlaneUKI = txtDeviceID.Password;
			connection.Credentials.DashlaneAccountName = txtAccountName.Text;
			connection.Credentials.DashlaneAccountID = txtAccountID.Text;

			return true;
		}

		private void LoadSettings()
		{
			txtEmail.Text = connection.Credentials.DashlaneUsername;
			txtPassword.Password = connection.Credentials.DashlanePassword;
			txtDeviceID.Password = connection.Credentials.DashlaneUKI;
			txtAccountName.Text = connection.Credentials.DashlaneAccountName;
			txtAccountID.Text = connection.Credentials.DashlaneAccountID;
			chkPromptWithList.Active = connection.Credentials.DashlaneAlwaysPromptWithList;
			chkUseMyAccount.Active = connection.Credentials.DashlaneUseMyAccountSettings;
		}

		private void OnButBrowseDashlaneAccounts(object sender, EventArgs args)
		{
			string email;
			string password;
			string uki;

			// With My Account on, the stored user settings are used. If the email, password or
			// device ID is missing, the My Account dialog is shown, and a false result aborts.
			if (chkUseMyAccount.Active)
			{
				if ((string.IsNullOrEmpty(DataSourceManager.UserSettings.DashlaneUsername) || string.IsNullOrEmpty(DataSourceManager.UserSettings.DashlanePassword) || string.IsNullOrEmpty(DataSourceManager.UserSettings.DashlaneUki)) && !UIService.ShowDashlaneMyAccountSettings())
				{
					return;
				}

				email = DataSourceManager.UserSettings.DashlaneUsername;
				password = DataSourceManager.UserSettings.DashlanePassword;
				uki = DataSourceManager.UserSettings.DashlaneUki;
			}
			else
			{
				email = txtEmail.Text;
				password = txtPassword.Password;
				uki = txtDeviceID.Password;
			}

			try
			{
				// A missing device ID is derived from the email and password before the vault is
				// opened.
				uki = string.IsNullOrEmpty(uki)
					? DashlaneHelper.GetDeviceID(email, password)
					: uki;

				var vault = Vault.Open(email, password, uki, new DashlaneUI());

				var account = DashlaneHelper.BrowseVault(vault);

                // Closing the picker without a choice keeps the current fields.
                if (account == null)
                    return;

				txtAccountName.Text = account.Name;
				txtAccountID.Text = account.Id;

            }
            catch (Exception e)
			{
				// Any failure shows a generic message and logs only the exception message.
				UIManager.ShowErrorMessage(MsgResources.AnUnknownErrorOccuredPleaseCheckTheApplicationLogsForMoreInformation);
				LogManager.LogError(e.Message);
			}
		}

		private void OnUseMyAccountToggled(object sender, EventArgs args)
		{
			// The grouped widgets are sensitive only while the matching check box is off; the
			// prompt-list handler below works the same way.
			groupUseMyAccount.Widgets.ForEach(widget => widget.Sensitive = !chkUseMyAccount.Active);
		}

		private void OnPromptWithListToggled(object sender, EventArgs args)
		{
			groupAlwaysPromptList.Widgets.ForEach(widget => widget.Sensitive = !chkPromptWithList.Active);
		}

		private void OnButGenerateDeviceID(object sender, EventArgs args)
		{
			txtDeviceID.Password = DashlaneHelper.GetDeviceID(txtEmail.Text, txtPassword.Password);
		}

		private void OnButPasswordGenerator(object sender, EventArgs args)
		{
			var generatedPassword = UIManager.ShowPasswordGenerator();
			if (string.IsNullOrEmpty(generatedPassword))
			{
				return;
			}

			// The sender decides the target: the device ID generator button fills the device ID,
			// and any other sender fills the password.
			if (sender as Button == butPasswordGeneratorDeviceID)
			{
				txtDeviceID.Password = generatedPassword;
			}
			else
			{
				txtPassword.Password = generatedPassword;
			}
		}
	}
}
