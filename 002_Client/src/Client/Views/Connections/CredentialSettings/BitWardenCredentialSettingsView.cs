/*
 * Edits the Bitwarden part of a connection's credentials: host mode and custom URL, account
 * source, email, master password and the chosen vault entry. The constructor binds the builder
 * widgets, wraps the master-password entry with its visibility button and a strength indicator,
 * then loads the stored values. The browse handler logs in through BitwardenManager, using either
 * the user-level settings or the entered email and password. It then lets the user pick an entry
 * and writes that entry's Id straight into the credentials, where Save requires it unless the
 * prompt-with-list box is checked. The toggle handlers keep field sensitivity in step with the
 * checkboxes.
 */
using System;
using Core;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Kernel = Daldevel.RemoteDesktopManager.Kernel.Kernel;

namespace Client.Views.Connections.CredentialSettings
{
	[EditorForTypeDescriptor(typeof(BitwardenCredentialResolverConnectionTypeDescriptor))]
	public class BitWardenCredentialSettingsView : BaseConnectionSettingsView
	{
		[Builder.Object] private readonly ComboBox cbHost;
		[Builder.Object] private readonly ListStore storeHost;
		[Builder.Object] private readonly Entry txtUrl;
		[Builder.Object] private readonly CheckButton chkUseMyAccountSettings;
		[Builder.Object] private readonly Entry txtEmail;
		[Builder.Object] private readonly Button butPasswordVisibility;
		[Builder.Object] private readonly CheckButton chkAskPassword;
		[Builder.Object] private readonly Entry txtCredentials;
		[Builder.Object] private readonly Button butBrowseCredentials;
		[Builder.Object] private readonly CheckButton chkPromptWithList;
		[Builder.Object] private readonly SizeGroup sgUrl;

		private readonly PasswordEntry txtMasterPassword;
		/// <summary>
		/// The edited connection; OnBrowseCredentials writes BitwardenAccountId into its
		/// credentials directly, before Save runs.
		/// </summary>
		private readonly Connection credentialsConnection;

		public BitWardenCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder())
		{
		}

		private BitWardenCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.credentialsConnection = credentialsConnection;

			new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));

			// Created before the strength entry because that entry takes it as its source, and it
			// must exist before LoadSettings sets its Password.
			txtMasterPassword = new PasswordEntry(builder.GetRawOwnedObject("txtMasterPassword"), butPasswordVisibility){TouchConnection = this.credentialsConnection};

			new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), txtMasterPassword);

			LoadSettings(credentialsConnection);
		}

		/// <summary>
		/// Checks run in this order: the email unless account settings are used; the master
		/// password unless account settings are used or the password is asked each time; and a
		/// selected entry Id unless the list prompt is on. The first failure shows a message and
		/// returns false with nothing written.
		/// </summary>
		public override bool Save()
		{
			if (!chkUseMyAccountSettings.Active && string.IsNullOrEmpty(txtEmail.Text))
			{
				UIManager.ShowValidationMessage(MsgResources.TheEmailIsRequired);
				return false;
			}

			if (!chkUseMyAccountSettings.Active && !chkAskPassword.Active && string.IsNullOrEmpty(txtMasterPassword.Password))
			{
				UIManager.ShowValidationMessage(MsgResources.ThePasswordIsRequired);
				return false;
			}

			// Reads the Id stored by OnBrowseCredentials, not the text box, so typing an entry
			// name by hand does not pass this check.
			if (!chkPromptWithList.Active && string.IsNullOrEmpty(credentialsConnection.Credentials.BitwardenAccountId))
			{
				UIManager.ShowErrorMessage(MsgResources.YouMustSelectABitwardenCredentialEntry);
				return false;
			}

			if(cbHost.GetActiveIter(out var iter))
			{
				// Column 1 of the host store holds the BitwardenHostMode value; with no active
				// row, the previously stored mode is kept.
				credentialsConnection.Credentials.BitwardenHostMode = (BitwardenHostMode) storeHost.GetValue(iter, 1);
			}

			// Any mode other than Custom saves an empty URL. For example, if a custom URL is typed
			// and the host is then switched back away from Custom, the URL is discarded.
			var url = credentialsConnection.Credentials.BitwardenHostMode == BitwardenHostMode.Custom ? txtUrl.Text : string.Empty;

			credentialsConnection.Credentials.BitwardenCustomUrl = url;
			// A policy that disables My Account Settings forces this flag to false even when the
			// box is checked.
			credentialsConnection.Credentials.BitwardenUseMyAccountSettings = chkUseMyAccountSettings.Active && !PolicyManager.Policy.DisableMyAccountSettings;
			if (credentialsConnection.Credentials.BitwardenUseMyAccountSettings)
			{
				txtEmail.Text = string.Empty;
				txtMasterPassword.Password = string.Empty;
				chkAskPassword.Active = false;
			}
			credentialsConnection.Credentials.BitwardenEmail = txtEmail.Text;
			credentialsConnection.Credentials.BitwardenAlwaysPromptForPassword = chkAskPassword.Active;
			// With ask-password on, no master password is stored, whatever the entry contains.
			credentialsConnection.Credentials.BitwardenPassword = chkAskPassword.Active ? string.Empty : txtMasterPassword.Password;
			credentialsConnection.Credentials.BitwardenAlwaysPromptWithList = chkPromptWithList.Active;
			// Prompting with the list at each use makes a fixed entry pointless, so both its Id
			// and the shown name are cleared.
			if (credentialsConnection.Credentials.BitwardenAlwaysPromptWithList)
			{
				credentialsConnection.Credentials.BitwardenAccountId = string.Empty;
				txtCredentials.Text = string.Empty;
			}
			credentialsConnection.Credentials.BitwardenAccountName = txtCredentials.Text;

			return true;
		}

		private void LoadSettings(Connection connection)
		{
			// Fills the host combo with the localized enum values and selects the one equal to the
			// stored mode.
			EnumHelper.PopulateLocalized<BitwardenHostMode>(cbHost, value => value == credentialsConnection.Credentials.BitwardenHostMode);
			txtUrl.Text = credentialsConnection.Credentials.BitwardenCustomUrl;
			chkUseMyAccountSettings.Active = credentialsConnection.Credentials.BitwardenUseMyAccountSettings;
			txtEmail.Text = credentialsConnection.Credentials.BitwardenEmail;
			txtMasterPassword.Password = credentialsConnection.Credentials.BitwardenPassword;
			chkAskPassword.Active = credentialsConnection.Credentials.BitwardenAlwaysPromptForPassword;
			txtCredentials.Text = credentialsConnection.Credentials.BitwardenAccountName;
			chkPromptWithList.Active = credentialsConnection.Credentials.BitwardenAlwaysPromptWithList;
		}

		/// <summary>
		/// Credentials come from the user-level settings when the box is checked and policy allows
		/// it, and otherwise from this view. With ask-password on, a login prompt supplies the
		/// password, and an empty answer aborts.
		/// </summary>
		private void OnBrowseCredentials(object sender, EventArgs args)
		{
			string email;
			string password;
			if(chkUseMyAccountSettings.Active && !PolicyManager.Policy.DisableMyAccountSettings) //user account settings
			{
				// An empty username opens the account-settings dialog. Declining it aborts;
				// accepting it continues with whatever the settings then hold.
				if (string.IsNullOrEmpty(DataSourceManager.UserSettings.BitwardenUsername) &&
				    !Kernel.UIService.ShowBitwardenMyAccountSettings())
				{
					return;
				}

				email = DataSourceManager.UserSettings.BitwardenUsername;
				password = DataSourceManager.UserSettings.BitwardenPassword;
			}
			else
			{
				email = txtEmail.Text;
				password = txtMasterPassword.Password;

				if (chkAskPassword.Active)
				{
					password = UIManager.ShowLoginPassword(UIResources.gbBitwardenPassword, ImageResources.CredentialBitwardenLarge);
					if (string.IsNullOrEmpty(password))
					{
						return;
					}
				}
			}

			var url = string.Empty;

			// Same rule as Save: only the Custom host mode sends the typed URL, and any other mode
			// passes an empty URL.
			if(cbHost.GetActiveIter(out var iter) && storeHost.GetValue(iter, 1) is BitwardenHostMode mode && mode == BitwardenHostMode.Custom)
			{
				url = txtUrl.Text;
			}

			// A failed initialization shows an error naming Bitwarden and stops before the
			// selection dialog opens.
			if (!BitwardenManager.Initialize(email, password, url))
			{
				UIManager.ShowErrorMessage(String.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_Bitwarden));
				return;
			}
			
			var result = Kernel.UIService.ShowSelectBitwardenEntry();

			if (result.Canceled || result.SelectedAccount == null)
			{
				return;
			}

			txtCredentials.Text = result.SelectedAccount.Name;
			// Written to the credentials immediately rather than in Save, while the entry name
			// goes only to the text box.
			credentialsConnection.Credentials.BitwardenAccountId = result.SelectedAccount.Id;
		}

		private void OnUseMyAccountSettingsToggle(object sender, EventArgs args)
		{
			txtEmail.Sensitive = chkAskPassword.Sensitive = !chkUseMyAccountSettings.Active;
			// The password entry and its visibility button stay enabled only when neither account
			// settings nor ask-password is checked.
			txtMasterPassword.Sensitive = butPasswordVisibility.Sensitive = !chkUseMyAccountSettings.Active && !chkAskPassword.Active;
		}

		private void OnAlwaysAskPasswordToggle(object sender, EventArgs args)
		{
			butPasswordVisibility.Sensitive = txtMasterPassword.Sensitive = !chkAskPassword.Active;
		}

		private void OnPromptWithListToggle(object sender, EventArgs args)
		{
			// With the list prompt on, the fixed entry name and its browse button are disabled.
			butBrowseCredentials.Sensitive = txtCredentials.Sensitive = !chkPromptWithList.Active;
		}
	}
}
