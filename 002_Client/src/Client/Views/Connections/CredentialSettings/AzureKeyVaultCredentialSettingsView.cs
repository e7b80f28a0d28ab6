/*
 * Edits the Azure Key Vault part of a connection's credentials through a GTK builder layout. The
 * constructor binds the builder widgets and wraps the client-secret entry, then copies the stored
 * credentials into the widgets. Save validates the widgets and writes them back. The browse
 * handler takes either the user-level settings or the client ID and secret typed here, then lets
 * the user pick a vault entry whose Id fills the secret-name box. The two toggle handlers grey out
 * the widget groups that the checked options leave unused.
 */
using System;
using Core;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Label = Gtk.Label;

namespace Client.Views.Connections.CredentialSettings
{
	[EditorForTypeDescriptor(typeof(AzureKeyVaultCredentialResolverConnectionTypeDescriptor))]
	public class AzureKeyVaultCredentialSettingsView : BaseConnectionSettingsView
	{
		/// <summary>
		/// Each [Builder.Object] field is assigned by builder.Autoconnect in the constructor and is
		/// null before that call.
		/// </summary>
		[Builder.Object] private readonly CheckButton chkUseAccountSettings;
		[Builder.Object] private readonly Entry txtClientId;
		[Builder.Object] private readonly Entry txtUsername;
		[Builder.Object] private readonly Entry txtSecret;
		[Builder.Object] private readonly CheckButton chkPromptList;
		[Builder.Object] private readonly SizeGroup sgAccountSettings;
		[Builder.Object] private readonly SizeGroup sgSecret;

		private readonly PasswordEntry txtClientSecret;
		private readonly Connection connection;

		public AzureKeyVaultCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
		{
		}

		private AzureKeyVaultCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			// Must run first, because every [Builder.Object] field used below and in LoadSettings
			// is assigned here.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.connection = connection;
			new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibility"));

			// Wraps the raw secret entry together with the visibility button created just above,
			// so the secret is read and written through Password rather than a plain Entry's Text.
			txtClientSecret = new PasswordEntry(builder.GetRawOwnedObject("txtClientSecret"), builder.GetObject("butVisibility") as Button){TouchConnection = this.connection};

			// Runs last because it sets txtClientSecret.Password, and that entry is only assigned
			// on the line before.
			LoadSettings();
		}

		/// <summary>
		/// Shows one error for the first failed check and returns false, leaving the connection
		/// untouched; the widgets are written back only when all checks pass. Client ID and secret
		/// are required only when the account-settings box is unchecked. A secret name is required
		/// only when the prompt-with-list box is unchecked, and a whitespace-only name counts as
		/// missing.
		/// </summary>
		public override bool Save()
		{
			if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtClientId.Text))
			{
				UIManager.ShowErrorMessage(MsgResources.TheClientIdIsRequired);
				return false;
			}

			if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtClientSecret.Password))
			{
				UIManager.ShowErrorMessage(MsgResources.TheClientSecretIsRequired);
				return false;
			}

			if (!chkPromptList.Active && string.IsNullOrWhiteSpace(txtSecret.Text))
			{
				UIManager.ShowErrorMessage(MsgResources.TheSecretIsRequired);
				return false;
			}

			// Options that make a field unused blank that field before saving. For example, with
			// the prompt list checked, a stored secret name of "db" is saved as an empty string.
			if (chkPromptList.Active)
			{
				txtSecret.Text = string.Empty;
			}

			if (chkUseAccountSettings.Active)
			{
				txtClientId.Text = string.Empty;
				txtClientSecret.Password = string.Empty;
			}

			connection.Credentials.AzureKeyVaultUseMyAccountSettings = chkUseAccountSettings.Active;
			connection.Credentials.AzureKeyVaultClientID = txtClientId.Text;
			connection.Credentials.AzureKeyVaultClientSecret = txtClientSecret.Password;
			connection.Credentials.AzureKeyVaultUsername = txtUsername.Text;
			connection.Credentials.AzureKeyVaultSecretName = txtSecret.Text;
			connection.Credentials.AzureKeyVaultAlwaysPromptWithList = chkPromptList.Active;

			return true;
		}

		private void LoadSettings()
		{
			chkUseAccountSettings.Active = connection.Credentials.AzureKeyVaultUseMyAccountSettings;
			txtClientId.Text = connection.Credentials.AzureKeyVaultClientID;
			txtClientSecret.Password = connection.Credentials.AzureKeyVaultClientSecret;
			txtUsername.Text = connection.Credentials.AzureKeyVaultUsername;
			txtSecret.Text = connection.Credentials.AzureKeyVaultSecretName;
			chkPromptList.Active = connection.Credentials.AzureKeyVaultAlwaysPromptWithList;
		}

		/// <summary>
		/// When account settings are used but lack a client ID or secret, their settings dialog
		/// opens first, and cancelling it aborts. The URL, client ID and secret are then checked in
		/// that order, and each empty one aborts with an error.
		/// </summary>
		private void OnBrowseSecret(object sender, EventArgs args)
		{
			// The vault URL is the entry's own, as the resolver reads it.
			var url = connection.Credentials.AzureKeyVaultURL;
			var clientId = String.Empty;
			var clientSecret = String.Empty;

			if(chkUseAccountSettings.Active)
			{
				if (string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientID) ||
				    string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientSecret))
				{
					// A confirmed dialog does not guarantee values, so the values read below still
					// go through the emptiness checks.
					if(!UIService.ShowAzureKeyVaultMyAccountSettings())
					{
						return;
					}
				}

				clientId = DataSourceService.UserSettings.AzureKeyVaultClientID;
				clientSecret = DataSourceService.UserSettings.AzureKeyVaultClientSecret;
			}
			else
			{
				clientId = txtClientId.Text;
				clientSecret = txtClientSecret.Password;
			}
			
			if (string.IsNullOrEmpty(url))
			{
				UIManager.ShowErrorMessage(MsgResources.TheUrlIsRequired);
				return;
			}

			if (string.IsNullOrEmpty(clientId))
			{
				UIManager.ShowErrorMessage(MsgResources.TheClientIdIsRequired);
				return;
			}

			if (string.IsNullOrEmpty(clientSecret))
			{
				UIManager.ShowErrorMessage(MsgResources.TheClientSecretIsRequired);
				return;
			}

			var result = UIService.ShowSelectAzureKeyVaultEntry(url, clientId, clientSecret);

			// A cancelled or empty selection leaves the secret name as it was.
			if (result.Canceled || result.SelectedItem == null)
			{
				return;
			}

			txtSecret.Text = result.SelectedItem.Id;
		}

		private void OnUseAccountSettings(object sender, EventArgs args)
		{
			// Every widget in the group is made insensitive while the box is checked and sensitive
			// while it is unchecked.
			sgAccountSettings.Widgets.ForEach((Widget widget) => widget.Sensitive = !chkUseAccountSettings.Active);
		}

		private void OnPromptWithListToggle(object sender, EventArgs args)
		{
			// Same pattern for the secret-name widgets: a checked prompt-list box disables them,
			// since Save then clears the secret name.
			sgSecret.Widgets.ForEach((Widget widget) => widget.Sensitive = !chkPromptList.Active);
		}
	}
}
