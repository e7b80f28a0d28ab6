/*
 * Edits the credential settings of a connection that takes its credentials from a Daldevel Hub
 * vault: the server, vault, entry and username, and whether the My Account settings or an
 * always-prompt list are used. The constructor loads the stored values into the widgets, and Save
 * validates them and writes them back onto connection.Credentials. Each browse button resolves a
 * username and makes sure a hub client exists for the selected host, signing in through a web
 * login if not. It then opens a picker, and the choice updates the vault or entry name together
 * with the Guid held in repositoryID or entryID. Refresh gets a bearer token and fills the host
 * list with the hub URLs returned for the user.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Windows.MyAccountSettings;
using Client.Windows.Select;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Core;
using Daldevel.Hub.Interoperability.Exceptions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using static Daldevel.RemoteDesktopManager.Extensions;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Entry = Gtk.Entry;

namespace Client.Views.Connections.CredentialSettings
{
	/// <summary>
	/// Settings editor for connections that resolve credentials from a Daldevel Hub vault. The
	/// host list can be refreshed after an online sign-in.
	/// </summary>
	[EditorForTypeDescriptor(typeof(DaldevelHubCredentialResolverConnectionTypeDescriptor))]
	public class DaldevelHubCredentialSettingsView : BaseConnectionSettingsView
	{
		/// <summary>
		/// Column layout of storeHosts: column 0 holds the host URL that Host reads, and column 1
		/// holds the service object appended by RefreshHosts.
		/// </summary>
		private const int COLUMN_HOST_NAME = 0;
		private const int COLUMN_HOST_OBJECT = 1;
		private const string USE_PASSWORD_PERMISSION = "!UsePwd";

		[Builder.Object] private readonly Button butBrowseEntry;
		[Builder.Object] private readonly Button butBrowseVault;
		[Builder.Object] private readonly Button butRefresh;
		[Builder.Object] private readonly CheckButton chkPromptList;
		[Builder.Object] private readonly CheckButton chkUseMyAccountSettings;
		[Builder.Object] private readonly ComboBox cbHost;
		[Builder.Object] private readonly Entry txtEntryName;
		[Builder.Object] private readonly Entry txtUsername;
		[Builder.Object] private readonly Entry txtVaultName;
		[Builder.Object] private readonly ListStore storeHosts;
		[Builder.Object] private readonly SizeGroup sgAlwaysPromptList;
		[Builder.Object] private readonly SizeGroup sgUseMyAccountSettings;

		private readonly Connection connection;
		/// <summary>
		/// IDs of the chosen entry and vault, kept beside the visible names because the text boxes
		/// only show names; Save stores them as strings.
		/// </summary>
		private Guid entryID;
		private Guid repositoryID;

		public DaldevelHubCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
		{
		}

		private DaldevelHubCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			// Autoconnect binds the [Builder.Object] fields and the handlers, so it must run
			// before LoadSettings touches any widget.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connection = connection;

			LoadSettings();
			SetControlStates();
		}

		/// <summary>
		/// Host URL of the active combo row, or null when no row is active; every browse and
		/// validation step reads the host through this property.
		/// </summary>
		private string Host
		{
			get
			{
				if (!cbHost.GetActiveIter(out var iter))
				{
					return null;
				}

				return cbHost.Model.GetValue(iter, COLUMN_HOST_NAME) as string;
			}
		}

		public override bool Save()
		{
			// Checks run in the order username, host, vault, entry, and the first failing widget
			// gets focus. Nothing is written to the connection unless all checks pass, and the
			// username is only required when My Account settings are off.
			if (string.IsNullOrEmpty(txtUsername.Text) && !chkUseMyAccountSettings.Active)
			{
				UIManager.ShowValidationMessage(MsgResources.TheUserNameIsRequired);
				txtUsername.HasFocus = true;
				return false;
			}

			if (string.IsNullOrEmpty(Host))
			{
				UIManager.ShowValidationMessage(MsgResources.TheHostIsRequired);
				cbHost.HasFocus = true;
				return false;
			}

			if (string.IsNullOrEmpty(txtVaultName.Text))
			{
				UIManager.ShowValidationMessage(MsgResources.TheRepositoryIsRequired);
				txtVaultName.HasFocus = true;
				return false;
			}

			if (!chkPromptList.Active && string.IsNullOrEmpty(txtEntryName.Text))
			{
				UIManager.ShowValidationMessage(MsgResources.EntryIsRequired);
				txtEntryName.HasFocus = true;
				return false;
			}

			connection.Credentials.DaldevelHubServer = Host;
			connection.Credentials.DaldevelHubVaultName = txtVaultName.Text;
			connection.Credentials.DaldevelHubVaultID = repositoryID.ToString();
			// With the always-prompt list on, the entry name and ID are stored empty, so no
			// specific entry is kept.
			connection.Credentials.DaldevelHubEntryName = chkPromptList.Active ? string.Empty : txtEntryName.Text;
			connection.Credentials.DaldevelHubEntryID = chkPromptList.Active ? string.Empty : entryID.ToString();
			connection.Credentials.DaldevelHubAlwaysPromptWithList = chkPromptList.Active;
			connection.Credentials.DaldevelHubUsername = chkUseMyAccountSettings.Active ? string.Empty : txtUsername.Text.Trim();
			// The My Account flag is stored only when the policy allows it, so a checked box under
			// a disabling policy saves false.
			connection.Credentials.DaldevelHubUseMyAccountSettings = chkUseMyAccountSettings.Active && !PolicyManager.Policy.DisableMyAccountSettings;

			return true;
		}

		/// <summary>
		/// Returns the username to browse with: the My Account hub username when that option is on
		/// and allowed, otherwise the text box. If no hub username is stored yet, the My Account
		/// window is shown first. Cancelling it returns an empty string, which every caller treats
		/// as an abort.
		/// </summary>
		private string InitialiseBrowse()
		{
			string username;

			if (chkUseMyAccountSettings.Active && !PolicyManager.Policy.DisableMyAccountSettings)
			{
				if (string.IsNullOrEmpty(DataSourceManager.UserSettings.HubUsername))
				{
					var myAccountSettingsWindowHub = new HubMyAccountSettingsWindow();
					if (myAccountSettingsWindowHub.Run() != (int)ResponseType.Ok)
					{
						return string.Empty;
					}
					myAccountSettingsWindowHub.Destroy();
				}

				username = DataSourceManager.UserSettings.HubUsername;
			}
			else
			{
				username = txtUsername.Text;
			}

			return username;
		}


		/// <summary>
		/// Lets the user pick an entry in the current vault. If the hub client is null right after
		/// a successful sign-in check, the method calls itself once with isRetry true; a second
		/// null shows a generic error.
		/// </summary>
		private void BrowseEntries(bool isRetry)
		{
			string username = InitialiseBrowse();

			if (string.IsNullOrEmpty(username))
			{
				return;
			}

			if (!ConnectToHubWithLucid(username))
			{
				return;
			}

			var client = DaldevelHubCredentialManager.GetHubClient(Host, username);

			if (client == null)
			{
				if (isRetry)
				{
					UIManager.ShowErrorMessage(MsgResources.AnUnexpectedErrorOccured);
					return;
				}
				else
				{
					BrowseEntries(true);
					return;
				}

			}

			if (string.IsNullOrWhiteSpace(txtVaultName.Text))
			{
				UIManager.ShowValidationMessage(MsgResources.TheRepositoryIsRequired);
				return;
			}

			// The vault is looked up by repositoryID rather than by the displayed name.
			var vault = DaldevelHubCredentialManager.GetVault(Host, username, repositoryID);

			if (vault == null)
			{
				UIManager.ShowErrorMessage(MsgResources.UnableToFindRepositoryPleaseVerifyYourSettings);
				return;
			}

			using (var win = new SelectDaldevelHubEntryWindow(Host, username, vault))
			{
				if (win.Run() == (int)ResponseType.Ok)
				{
					// OK with no selection leaves the current entry unchanged.
					var entry = win.SelectedEntry;
					if (entry == null)
					{
						return;
					}

					entryID = entry.ID;
					txtEntryName.Text = entry.Name;
				}

				win.Destroy();
			}
		}

		/// <summary>
		/// Lets the user pick a vault, with the same sign-in check and single retry as
		/// BrowseEntries. The hub vaults are then turned into RepositoryEntity items for the
		/// picker.
		/// </summary>
		private async void BrowseRepositories(bool isRetry)
		{
			string username = InitialiseBrowse();

			if (string.IsNullOrEmpty(username))
			{
				return;
			}

			if (!ConnectToHubWithLucid(username))
			{
				return;
			}

			var client = DaldevelHubCredentialManager.GetHubClient(Host, username);

			if (client == null)
			{
				if (isRetry)
				{
					UIManager.ShowErrorMessage(MsgResources.AnUnexpectedErrorOccured);
					return;
				}
				else
				{
					BrowseRepositories(true);
					return;
				}
			}


			var vaults = DaldevelHubCredentialManager.GetVaults(Host, username);

			if (vaults == null)
			{
				UIManager.ShowErrorMessage(MsgResources.UnableToFindRepositoryPleaseVerifyYourSettings);
				return;
			}

			var webAuthentication = new WebAuthentication(CloudManager.CreateAuthenticationContext());

			string currentUserId = webAuthentication.GetUserIDFromUsername(username);

			if (string.IsNullOrEmpty(currentUserId))
			{
				return;
			}

			// Non-administrators only see vaults where their permission grants ViewPassword, plus
			// any Shared vault. For example, a non-shared vault with no permission record for the
			// user is dropped.
			if (!(await client.GetCurrentUserAsync()).IsAdministrator)
			{
				vaults = vaults.Select(vault => new { vault = vault, vaultPermission = HubClientUtils.GetUserVaultPermission(currentUserId, HubClientUtils.GetGroups(client), vault) })
							   .Where(a => (a.vaultPermission != null && a.vaultPermission.ViewPassword) || a.vault.Type == VaultType.Shared)
							   .Select(a => a.vault).ToArray();
			}

			// An empty list after filtering ends the browse without a message.
			if (vaults.Length < 1)
			{
				return;
			}

			var repoList = new System.Collections.Generic.List<RepositoryEntity>();

			foreach (var vault in vaults)
			{
				var repo = new RepositoryEntity { ID = vault.Id, Name = vault.Name, Description = vault.Description };
				repoList.Add(repo);
			}

			// The first vault is passed to the picker as the initial choice.
			using (var win = new SelectRepositoryWindow(repoList.ToArray(), repoList[0]))
			{
				if (win.Run() != (int)ResponseType.Ok)
				{
					return;
				}

				// Picking a different vault clears the entry, since the old entry ID belongs to
				// the previous vault.
				if (repositoryID != win.Repository.ID)
				{
					txtEntryName.Text = string.Empty;
					entryID = Guid.Empty;
				}

				txtVaultName.Text = win.Repository.Name;
				repositoryID = win.Repository.ID;
			}
		}

		/// <summary>
		/// Returns true when a hub client exists for the host, creating one through a web login if
		/// needed. The three action buttons are disabled during the call and re-enabled in finally
		/// on every exit path. A cancelled login is thrown as UserCancelConnectionException and
		/// ends without a message; other failures show one, and every failure returns false.
		/// </summary>
		private bool ConnectToHubWithLucid(string username)
		{
			try
			{
				butRefresh.Sensitive = false;
				butBrowseEntry.Sensitive = false;
				butBrowseVault.Sensitive = false;

				if (string.IsNullOrEmpty(Host))
				{
					UIManager.ShowValidationMessage(MsgResources.TheHostIsRequired);
					return false;
				}

				string host = Host;

				var hubClient = DaldevelHubCredentialManager.GetHubClient(host, username);

				if (hubClient == null)
				{
					var webClient = new HubCredentialWebAuthentication(host, username);
					webClient.Login();
					if (!webClient.IsLogged)
					{
						throw new UserCancelConnectionException();
					}
				}

				return true;
			}
			catch (LucidTokensIsInvalidHubException)
			{
				UIManager.ShowErrorMessage(MsgResources.FailedToConnectToDaldevelCloud);
			}
			catch (Exception e)
			{
				if (!(e is UserCancelConnectionException))
				{
					UIManager.ShowErrorMessage(e.Message);
				}
			}
			finally
			{
				butRefresh.Sensitive = true;
				butBrowseEntry.Sensitive = true;
				butBrowseVault.Sensitive = true;
			}

			return false;
		}

		/// <summary>
		/// Returns a bearer token for the hub, or an empty string after showing an error. With no
		/// stored refresh token, a full authentication runs; otherwise the refresh token is
		/// exchanged. If the exchange returns an empty access or refresh token, the stored token is
		/// removed and the method calls itself once with isRetry true. If that call again gets
		/// empty tokens, LucidTokensIsInvalidHubException is thrown and caught below.
		/// </summary>
		private string GetAccessToken(string username, bool isRetry = false)
		{
			var webAuthentication = new WebAuthentication(CloudManager.CreateAuthenticationContext());
			try
			{
				var refreshToken = LucidManager.GetRefreshToken(username);

				string bearerToken;
				if (string.IsNullOrEmpty(refreshToken))
				{
					bearerToken = webAuthentication.Authenticate(username).BearerToken;
				}
				else
				{
					var refreshTokenResponse = webAuthentication.RefreshToken(refreshToken);

					if (string.IsNullOrEmpty(refreshTokenResponse.accessToken) || string.IsNullOrEmpty(refreshTokenResponse.refreshToken))
					{
						if (isRetry)
						{
							throw new LucidTokensIsInvalidHubException("Invalid lucid tokens");
						}
						LucidManager.RemoveRefreshToken(username);

						return GetAccessToken(username, true);
					}

					// The response's refreshToken is stored as the refresh token and its
					// accessToken is returned as the bearer.
					LucidManager.AddRefreshToken(username, refreshTokenResponse.refreshToken);

					bearerToken = refreshTokenResponse.accessToken;
				}

				return bearerToken;
			}
			catch (LucidTokensIsInvalidHubException)
			{
				UIManager.ShowErrorMessage(MsgResources.FailedToConnectToDaldevelCloud);
				return string.Empty;
			}
			catch (Exception e)
			{
				if (!(e is UserCancelConnectionException))
				{
					UIManager.ShowErrorMessage(e.Message);
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Until a refresh, the host list holds one row, the saved server, so the combo shows it.
		/// Guid.TryParse leaves an ID at Guid.Empty when the stored text is empty or not a Guid.
		/// </summary>
		private void LoadSettings()
		{
			var iter = storeHosts.AppendValues(connection.Credentials.DaldevelHubServer);
			cbHost.SetActiveIter(iter);
			txtVaultName.Text = connection.Credentials.DaldevelHubVaultName;
			Guid.TryParse(connection.Credentials.DaldevelHubVaultID, out repositoryID);
			txtEntryName.Text = connection.Credentials.DaldevelHubEntryName;
			Guid.TryParse(connection.Credentials.DaldevelHubEntryID, out entryID);
			chkPromptList.Active = connection.Credentials.DaldevelHubAlwaysPromptWithList;
			txtUsername.Text = connection.Credentials.DaldevelHubUsername;
			// This matches Save: the flag shows as off when the policy disables My Account
			// settings.
			chkUseMyAccountSettings.Active = connection.Credentials.DaldevelHubUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings;
		}

		private void OnAlwaysPromptListToggle(object sender, EventArgs args)
		{
			SetControlStates();
		}

		private void OnBrowseEntry(object sender, EventArgs args)
		{
			BrowseEntries(false);
		}

		private void OnBrowseVault(object sender, EventArgs args)
		{
			BrowseRepositories(false);
		}

		private void OnHostChanged(object sender, EventArgs arg)
		{
			SetControlStates();
		}

		private void OnRefresh(object sender, EventArgs args)
		{
			RefreshHosts();
		}

		private void OnUseMyAccountToggle(object sender, EventArgs args)
		{
			SetControlStates();
		}

		/// <summary>
		/// Replaces the host list with the hub URLs returned for the user. The host that was active
		/// stays selected when a returned URL matches it, ignoring case. Otherwise the first row
		/// becomes active, and an empty result leaves no active row.
		/// </summary>
		private async void RefreshHosts()
		{

			string username = InitialiseBrowse();

			if (string.IsNullOrEmpty(username))
			{
				return;
			}

			string bearerToken = GetAccessToken(username, false);

			if (string.IsNullOrEmpty(bearerToken))
			{
				return;
			}

			// Failures come back in the tuple. A non-null exception is reported and logged
			// silently, while a null list is only reported.
			var (userServices, ex) = await HubClientUtils.GetPasswordHubUrls(OptionManager.Options.RDMOUrl, username, bearerToken);

			if (ex != null)
			{
				UIManager.ShowErrorMessage(MsgResources.FailedToGetHubUrls);
				LogManager.LogSilentErrorWithoutErrorHandling(ex);
				return;
			}

			if (userServices == null)
			{
				UIManager.ShowErrorMessage(MsgResources.FailedToGetHubUrls);
				return;
			}

			SetControlStates();


			// Host is read before Clear, because clearing the store removes the active row it is
			// read from.
			string currentHost = Host;
			storeHosts.Clear();

			var currentIter = TreeIter.Zero;

			foreach (var userService in userServices)
			{
				var iter = storeHosts.AppendValues(userService.Url, userService);
				if (userService.Url.Equals(currentHost, StringComparison.InvariantCultureIgnoreCase))
				{
					currentIter = iter;
					cbHost.SetActiveIter(iter);
				}
			}

			if (currentIter.Equals(TreeIter.Zero))
			{
				if (storeHosts.GetIterFirst(out var firstIter))
				{
					cbHost.SetActiveIter(firstIter);
				}
			}
		}

		private void OnTxtUsernameChanged(object sender, EventArgs args)
		{
			// Keeps the username free of leading and trailing spaces as it is typed.
			txtUsername.Text = txtUsername.Text.Trim();
			SetControlStates();
		}

		/// <summary>
		/// Sets widget sensitivity from the current values. Entry browsing needs both a host and a
		/// vault name, and it stays off while the prompt list is on.
		/// </summary>
		private void SetControlStates()
		{
			chkUseMyAccountSettings.Visible = !PolicyManager.Policy.DisableMyAccountSettings;
			butBrowseVault.Sensitive = !string.IsNullOrEmpty(Host);
			txtEntryName.Sensitive = !chkPromptList.Active;
			butBrowseEntry.Sensitive = !chkPromptList.Active && !string.IsNullOrEmpty(txtVaultName.Text) && !string.IsNullOrEmpty(Host);
			txtUsername.Sensitive = !chkUseMyAccountSettings.Active;

			sgAlwaysPromptList.Widgets.ForEach(widget => widget.Sensitive = !chkPromptList.Active);
		}
	}
}
