/*
 * Lets the user choose credentials from three notebook pages: shared vault entries, private vault
 * entries, or a custom user name, domain and password. The constructor loads both trees, and each
 * tree is filtered by its own search box to non-group entries whose name contains the text. Page
 * switches and tree selection changes feed SetControlState, which decides whether OK is enabled.
 * OnOk turns the active page into SelectedConnection before answering Accept. CurrentPage starts
 * at 0, so the credentials page is assumed until the notebook reports a switch.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;
using Action = System.Action;
using Notebook = Gtk.Notebook;

namespace Client.Windows.Select
{
	public class SelectCredentialWindow : BaseModalDialog
	{
		/// <summary>
		/// Notebook page indices compared against CurrentPage; they must match the page order in
		/// the UI definition.
		/// </summary>
		private const int PAGE_CREDENTIALS = 0;
		private const int PAGE_PRIVATEVAULT = 1;
		private const int PAGE_CUSTOM = 2;

		[Builder.ObjectAttribute]
		private readonly Button butOk;

		[Builder.ObjectAttribute]
		private readonly Entry txtDomain;

		[Builder.ObjectAttribute]
		private readonly SearchEntry txtSearch;

		[Builder.ObjectAttribute]
		private readonly SearchEntry txtSearchPrivateVault;

		[Builder.ObjectAttribute]
		private readonly Entry txtUsername;

		[Builder.ObjectAttribute]
		private readonly Box boxCredentials;

		[Builder.ObjectAttribute]
		private readonly Box boxPrivateVault;

		private readonly PasswordEntry txtPassword;

		private readonly Connection[] credentials;
		private readonly Connection[] privateVaultCredentials;

		private readonly ConnectionTreeView treeVault;
		private readonly ConnectionTreeView treePrivateVault;

		public SelectCredentialWindow(Connection[] credentials, string groupName, bool hideUseMyPersonalCredentials, bool hideUseSessionCredentials = true, bool hideUseDefaultCredentials = true)
			: this(credentials, groupName, BuilderHelper.CreateBuilder())
		{
		}
		
		private SelectCredentialWindow(Connection[] credentials, string groupName, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.credentials = credentials;

            new Client.Views.Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butShowPassword"));
            // The password entry is wrapped together with the show-password button taken from the
            // same builder.
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), (builder.GetObject("butShowPassword")) as Button);

            txtSearch.PlaceholderText = Daldevel.RemoteDesktopManager.Properties.UIResources.mnuSearch;
            txtSearchPrivateVault.PlaceholderText = Daldevel.RemoteDesktopManager.Properties.UIResources.mnuSearch;
            treeVault = new ConnectionTreeView(builder.GetRawOwnedObject("treeVault"));
            treePrivateVault = new ConnectionTreeView(builder.GetRawOwnedObject("treePrivateVault"));

            treeVault.UseOptionFilter = false;
            treePrivateVault.UseOptionFilter = false;

            treePrivateVault.ViewMode = ConnectionViewMode.Credentials;

            treeVault.OnDoubleClick += OnDoubleClick;
            treeVault.OnSelectionChange += OnSelectionChange;

            treePrivateVault.OnDoubleClick += OnDoubleClick;
            treePrivateVault.OnSelectionChange += OnSelectionChange;

            // When the private vault is the active data source, shared credentials are hidden
            // unless the data source settings allow the credential repository there.
            if (PrivateConnectionManager.IsCurrent)
            {
                HideSharedCredentials = !ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault;
            }

            // Without private vault support, the private page stays hidden and
            // privateVaultCredentials stays null, so RefreshPrivateConnections returns early.
            if (!PrivateConnectionManager.IsSupported()) 
            {
                boxPrivateVault.Visible = false;
            } 
            else 
            {
                // Keeps private entries whose group contains the group name, ignoring case; a null
                // or empty group name matches every entry. If none match, all private credential
                // entries are shown instead.
                privateVaultCredentials = PrivateConnectionManager.Engine.CredentialsAndCredentialDataEntries.Where(c => c.Group.ToLowerInvariant().Contains(StringUtils.NullToEmpty(groupName).ToLowerInvariant())).ToArray();
                if (privateVaultCredentials.Length < 1) 
                {
                    privateVaultCredentials = PrivateConnectionManager.Engine.CredentialsAndCredentialDataEntries;
                }
                
                RefreshPrivateConnections();
            }

            RefreshConnections();
        }

        public bool HideSharedCredentials
        {
            // Backed directly by the visibility of the shared credentials box.
            get => !boxCredentials.Visible;
            set => boxCredentials.Visible = !value;
        }
        
        public Connection SelectedConnection { get; private set; }
        
        private uint CurrentPage { get; set; }

		private void OnDoubleClick(IConnectionSource source)
		{
			if (butOk.Sensitive)
			{
				butOk.Click();
			}
		}

		private void OnPasswordGenerator(object sender, System.EventArgs args)
		{
			var result = UIManager.ShowPasswordGenerator(true);

			if (!string.IsNullOrEmpty(result))
			{
				txtPassword.Password = result;
			}
		}

		private void OnModeChanged(object sender, SwitchPageArgs args)
		{
			CurrentPage = args.PageNum;
			SetControlState();
		}

        private void OnOk(object sender, System.EventArgs args)
        {
            if (CurrentPage == PAGE_CREDENTIALS)
            {
                // Each page supplies the selection differently: the shared tree's current
                // connection, a new credential built from the custom fields, or the private tree's
                // current connection. Any other page yields null but still answers Accept.
                SelectedConnection = treeVault.CurrentConnection;
            }
            else if (CurrentPage == PAGE_CUSTOM)
            {
                // The custom credential always gets the same fixed ID and the name "Custom", so
                // callers see one identity for every custom entry.
                SelectedConnection = new Connection
                {
                    ID = new Guid("2904ECF2-D3B5-4912-95DC-93F091CA032D"),
                    Name = "Custom",
                    ConnectionType = ConnectionType.Credential,
                    Credentials = 
                    {
                        UserName = txtUsername.Text, 
                        Domain = txtDomain.Text, 
                        Password =  txtPassword.Password
                    }
                };
            }
            else if (CurrentPage == PAGE_PRIVATEVAULT)
            {
                SelectedConnection = treePrivateVault.CurrentConnection;
            }
            else
            {
                SelectedConnection = null;
            }

            Respond(ResponseType.Accept);
        }

		private void OnSearchChange(object sender, System.EventArgs args)
		{
			// Ignores change signals not raised by an entry widget.
			if (!(sender is Entry))
			{
				return;
			}

			RefreshConnections();
		}
		
		private void OnPrivateSearchChange(object sender, System.EventArgs args)
		{
			if (!(sender is Entry))
			{
				return;
			}
		
			RefreshPrivateConnections();
		}

		private void OnSelectionChange(IConnectionSource source)
		{
			SetControlState();
		}

		private void RefreshConnections()
		{
			if (credentials == null)
			{
				return;
			}

			// Null search text becomes empty, and an empty filter matches every name because
			// IndexOf returns 0 for an empty string.
			var filter = StringUtils.NullToEmpty(txtSearch.Text);

			// Group entries are dropped. The match is a case-insensitive substring test on the
			// expanded name, so the filter "adm" keeps "Domain Admin".
			var matchingCredentials = credentials.Where(x => x.ConnectionType != ConnectionType.Group && x.NameExpanded.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0).
				ToArray();
			
			treeVault.LoadConnectionList(matchingCredentials, true);
			// Every node is expanded after each reload, so matches are not left inside collapsed
			// folders.
			treeVault.ExpandAll();
		}
		
		private void RefreshPrivateConnections()
		{
			if (privateVaultCredentials == null)
			{
				return;
			}

			var filter = StringUtils.NullToEmpty(txtSearchPrivateVault.Text);

			var matchingCredentials = privateVaultCredentials.Where(x => x.ConnectionType != ConnectionType.Group && x.NameExpanded.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0).
				ToArray();
			
			treePrivateVault.LoadConnectionList(matchingCredentials, true);
			treePrivateVault.ExpandAll();
		}

		private void SetControlState()
		{
			if (CurrentPage == PAGE_CREDENTIALS)
			{
				// OK requires a real credential: a selection that is neither the root node nor a
				// group.
				butOk.Sensitive = treeVault.CurrentConnection != null && !treeVault.IsConnectionRootSelected && !treeVault.IsGroupSelected;
			}
			else if (CurrentPage == PAGE_CUSTOM)
			{
				// The custom page is always accepted, even with empty fields.
				butOk.Sensitive = true;
			}
			else if (CurrentPage == PAGE_PRIVATEVAULT)
			{
				butOk.Sensitive = treePrivateVault.CurrentConnection != null && !treePrivateVault.IsConnectionRootSelected && !treePrivateVault.IsGroupSelected;
			}
		}
	}
}
