/*
 * Edits a root connection's name, default credentials and credential source. The constructor
 * builds the widgets, loads the name and root credentials, then fills the credential-source combo
 * with the modes allowed here and preselects the one derived from the stored credential ID.
 * Changing the source toggles which controls are visible and reloads the credential list. The
 * settings button opens the browser or editor for that source. Save clears every credential field
 * on the connection and then sets only those that belong to the source selected at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.RootSettings
{
    public class RootGeneralSettingsView : BaseConnectionSettingsView
    {
        #region Constants

        /// <summary>
        /// Both combos keep their value in column 1: the credential connection in cbCredentials and
        /// the enum value in cbCredentialSource. Column 0 of the credential store holds the display
        /// name, as LoadCredentials appends it.
        /// </summary>
        private const int COLUMN_CREDENTIAL_VALUE = 1;
        private const int COLUMN_CREDENTIAL_SOURCE_VALUE = 1;

        #endregion

        #region Fields

        [Builder.Object]
        private readonly Box boxCreds;

        [Builder.Object]
        private readonly Button butCredentialSettings;

        [Builder.Object]
        private readonly ComboBox cbCredentials;

        [Builder.Object]
        private readonly ComboBox cbCredentialSource;

        [Builder.Object]
        private readonly Entry txtRootName;

        [Builder.Object]
        private readonly Entry txtUserVaultSearch;

        [Builder.Object]
        private readonly Frame frameDefault;

        [Builder.Object]
        private readonly Entry txtDomain;

        [Builder.Object]
        private readonly Entry txtUsername;

        private readonly PasswordEntry txtPassword;

        #endregion

        #region Constructors

        public RootGeneralSettingsView(Connection connection, bool isNew)
            : this(connection, isNew, BuilderHelper.CreateBuilder())
        {
        }

        private RootGeneralSettingsView(Connection connection, bool isNew, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            this.Connection = connection;

            var button = new PasswordVisibilityButton(builder.GetRawOwnedObject("butShowPassword"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butShowPassword") as Button);

            // The strength indicator is bound to txtPassword when it is constructed; no reference
            // to it is kept here.
            var _ = new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), this.txtPassword);

            this.LoadSettings();
            // FillCredentialSource reads CredentialConnectionID to choose the preselected mode, so
            // it must run after Connection is set.
            this.FillCredentialSource();
            this.txtUserVaultSearch.Text = this.Connection.CredentialPrivateVaultSearchString;
            
        }

        #endregion

        #region Properties

        private Connection Connection { get; }

        #endregion

        #region Public methods

        public override bool Save()
        {
            // Every credential field is reset first, so switching source leaves nothing from the
            // previous mode. The switch below then sets only the fields of the selected mode.
            this.Connection.Name = txtRootName.Text;
            this.Connection.Group = string.Empty;
            this.Connection.ConnectionType = ConnectionType.Root;
            this.Connection.CredentialConnectionID = string.Empty;
            this.Connection.CredentialConnectionSavedPath = string.Empty;
            this.Connection.CredentialConnectionGroup = string.Empty;
            this.Connection.PersonalConnectionID = string.Empty;
            this.Connection.CredentialDynamicValue = string.Empty;
            this.Connection.CredentialDynamicDescription = string.Empty;
            this.Connection.CredentialPrivateVaultSearchString = string.Empty;
            this.Connection.CredentialInheritedMode = CredentialInheritedMode.None;
            this.Connection.PamCredentialID = string.Empty;
            this.Connection.PamCredentialName = string.Empty;

            // Modes with no case here, such as None, UserIdentity, AskUser or Inherited, keep the
            // empty credential ID set above.
            switch (this.GetCurrentCredentialSourceMode())
            {
                case CredentialSourceMode.Embedded:
                    this.Connection.CredentialConnectionID = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                    break;
                case CredentialSourceMode.RDG:
                    this.Connection.CredentialConnectionID = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                    break;
                case CredentialSourceMode.FolderCredential:
                    this.Connection.CredentialConnectionID = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                    break;
                // For the personal vault, the fixed ID marks the mode and the chosen credential's
                // ID goes in PersonalConnectionID. If no row is selected, that ID stays empty.
                case CredentialSourceMode.PersonalVault:
                    this.Connection.CredentialConnectionID = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                    TreeIter iterPersonal;

                    if (this.cbCredentials.GetActiveIter(out iterPersonal))
                    {
                        var item = this.cbCredentials.Model.GetValue(iterPersonal, COLUMN_CREDENTIAL_VALUE) as Connection;
                        this.Connection.PersonalConnectionID = item?.ID.ToString() ?? string.Empty;
                    }
                    break;
                case CredentialSourceMode.Credential:
                    this.Connection.CredentialConnectionID =
                        "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                    // Only this mode keeps the search text; every other mode has already saved it
                    // as empty.
                    this.Connection.CredentialPrivateVaultSearchString = this.txtUserVaultSearch.Text;
                    break;
                // A repository credential has no fixed ID, so the selected entry's own ID and full
                // name are stored. GetCredentialSource maps any unknown ID back to this mode. If
                // nothing is selected, both stay empty, and the source reads back as None.
                case CredentialSourceMode.CredentialRepository:
                    TreeIter iter;

                    if (this.cbCredentials.GetActiveIter(out iter))
                    {
                        var item = this.cbCredentials.Model.GetValue(iter, COLUMN_CREDENTIAL_VALUE) as Connection;
                        this.Connection.CredentialConnectionID = item?.ID.ToString() ?? string.Empty;
                        this.Connection.CredentialConnectionSavedPath = item?.NameFull ?? string.Empty;
                    }

                    break;
            }

            // The default frame is visible only for the None source. For any other source the
            // three fields are blanked before being copied, so the root keeps no username,
            // password or domain. The chained assignment sets all three to the empty string.
            if (!this.frameDefault.Visible)
            {
                this.txtPassword.Password = this.txtUsername.Text = this.txtDomain.Text = string.Empty;
            }
            this.Connection.Root.UserName = this.txtUsername.Text;
            this.Connection.Root.Password = this.txtPassword.Password;
            this.Connection.HostDomain = this.txtDomain.Text;

            return true;
        }
        #endregion

        #region Private methods

        private void BrowseCredentials()
        {
            TreeIter iter;
            // The browser gets entries from the current UI engine for repository mode and entries
            // from the private connection engine otherwise.
            var credential = ActionManager.BrowseCredentials(this.GetCurrentCredentialSourceMode() == CredentialSourceMode.CredentialRepository ? EngineCurrencyManager.CurrentUIEngine.CredentialsAndCredentialDataEntries : PrivateConnectionManager.Engine.CredentialsAndCredentialDataEntries);

            if (credential != null)
            {
                var store = this.cbCredentials.Model as ListStore;

                if (store == null)
                    return;

                TreeIter activeIter;

                // If the picked credential is already active, nothing changes.
                if (this.cbCredentials.GetActiveIter(out activeIter))
                {
                    var activeCredential = (Connection) store.GetValue(activeIter, COLUMN_CREDENTIAL_VALUE);

                    if (credential.ID == activeCredential.ID)
                        return;
                }

                var i = 0;

                // Rows are walked by index until IterNthChild fails past the last row. The first
                // row with a matching ID becomes active; if none matches, the selection is left
                // alone.
                while (store.IterNthChild(out iter, i++))
                {
                    var currentCredential = (Connection) store.GetValue(iter, COLUMN_CREDENTIAL_VALUE);

                    if (credential.ID != currentCredential.ID)
                        continue;

                    this.cbCredentials.SetActiveIter(iter);

                    break;
                }
            }
        }

        private void EditEmbeddedCredentialEntry()
        {   
            // The editor works on a clone typed as a username-and-password entry, so cancelling at
            // any step leaves this connection's credentials untouched.
            var connection = this.Connection.Clone(true);
            connection.ConnectionType = ConnectionType.UsernameAndPasswordOrUserKey;

            // With no embedded credentials yet, the user first picks an authentication type, and
            // cancelling returns before the editor opens. Only the credential type and subtype are
            // taken from that pick.
            if (this.Connection.Credentials.IsEmptyEmbeddedCredentials)
            {
                var selector = new AddConnectionWindow {AddConnectionType = AddConnectionType.OnlyAuthenticationConnection};

                try
                {
                    if (selector.Run() != (int) ResponseType.Accept)
                        return;

                    connection.Credentials.CredentialType = selector.SelectedConnection.Credentials.CredentialType;
                    connection.Credentials.ConnectionSubType = selector.SelectedConnection.Credentials.ConnectionSubType;
                }
                finally
                {
                    // Both dialogs are destroyed in finally blocks, so they close even on an early
                    // return or an exception.
                    selector.Destroy();
                }
            }

            var editor = ConnectionEditorManager.GetEditor(connection, ConnectionEditMode.AuthenticationCredentialEntry, false);

            try
            {
                if (editor.Run() != (int)ResponseType.Accept)
                    return;

                // Credentials are copied back only on Accept. Save does not touch this property.
                this.Connection.Credentials = connection.Credentials;
            }
            finally
            {
                editor.Destroy();
            }
        }

        private void FillCredentialSource()
        {
            // Inside the private vault, Credential is offered and PersonalVault is not. Outside
            // it, Credential is offered only when the private service is unsupported, while
            // PersonalVault is always offered.
            var source = new List<CredentialSourceMode>();
            if (PrivateConnectionService.IsCurrent || !PrivateConnectionService.IsSupported())
                source.Add(CredentialSourceMode.Credential);

            // The condition reads as IsCurrent || (Parent != null && Parent.IsPrivate). Within
            // that case the repository mode is added only while
            // AllowCredentialRepositoryInPrivateVault is false.
            if (PrivateConnectionService.IsCurrent || this.Connection.Parent != null && this.Connection.Parent.IsPrivate)
            {
                if (!ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault)
                    source.Add(CredentialSourceMode.CredentialRepository);
            }

            if (!PrivateConnectionService.IsCurrent)
            {
                source.Add(CredentialSourceMode.PersonalVault);
            }

            source.Add(CredentialSourceMode.UserIdentity);
            source.Add(CredentialSourceMode.InheritFromConnection);
            source.Add(CredentialSourceMode.AskUser);
            source.Add(CredentialSourceMode.UserToken);
            source.Add(CredentialSourceMode.InheritFromContact);
            source.Add(CredentialSourceMode.PamCredential);
            source.Add(CredentialSourceMode.Inherited);

            // The preselected mode comes from the stored ID. For example, an empty ID gives None,
            // and an ID matching no fixed value gives CredentialRepository.
            var credMode = this.GetCredentialSource(this.Connection.CredentialConnectionID);

            EnumHelper.PopulateLocalized<CredentialSourceMode>(this.cbCredentialSource, value => value == credMode, source.ToArray());
        }

        /// <summary>
        /// Maps a mode to its fixed credential ID, the reverse of the table in GetCredentialSource;
        /// unlisted modes give an empty string. The round trip is not exact: the ID for
        /// InheritFromConnection reads back as Inherited.
        /// </summary>
        private string GetCredentialID(CredentialSourceMode mode)
        {
            switch (mode)
            {
                case CredentialSourceMode.Embedded:
                    return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                case CredentialSourceMode.RDG:
                    return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                case CredentialSourceMode.Inherited:
                    return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
                case CredentialSourceMode.InheritFromConnection:
                    return "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";
                case CredentialSourceMode.FolderCredential:
                    return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                case CredentialSourceMode.PersonalVault:
                    return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                case CredentialSourceMode.CredentialRepository:
                    {
                        Guid unsavedGuid = Guid.Empty;
                        return unsavedGuid.ToString();
                    }
                case CredentialSourceMode.Credential:
                    return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                case CredentialSourceMode.UserIdentity:
                    return "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
                default:
                    return string.Empty;
            }
        }

        private CredentialSourceMode GetCredentialSource(string id)
        {
            // A null or empty ID means None, the only mode for which the default credentials frame
            // is shown.
            if (string.IsNullOrEmpty(id))
                return CredentialSourceMode.None;

            switch (id)
            {
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    return CredentialSourceMode.Embedded;
                case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                    return CredentialSourceMode.Inherited;
                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    return CredentialSourceMode.RDG;
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    return CredentialSourceMode.FolderCredential;
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    return CredentialSourceMode.PersonalVault;
                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    return CredentialSourceMode.Credential;
                case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
                    return CredentialSourceMode.UserIdentity;
                // Any other non-empty ID is taken as the ID of a stored credential entry, which is
                // what Save writes for the repository mode.
                default:
                    return CredentialSourceMode.CredentialRepository;
            }
        }

        private CredentialSourceMode GetCurrentCredentialSourceMode()
        {
            TreeIter iter;

            // With no active row the view acts as FolderCredential, so Save writes that mode's
            // fixed ID.
            if (!this.cbCredentialSource.GetActiveIter(out iter))
                return CredentialSourceMode.FolderCredential;

            return (CredentialSourceMode) this.cbCredentialSource.Model.GetValue(iter, COLUMN_CREDENTIAL_SOURCE_VALUE);
        }

        private void LoadSettings()
        {
            this.txtRootName.Text = this.Connection.Name;
            this.txtUsername.Text = this.Connection.Root.UserName;
            this.txtPassword.Password = this.Connection.Root.Password;
            this.txtDomain.Text = this.Connection.Root.Domain;
        }

        private void LoadCredentials(CredentialSourceMode mode)
        {
            var store = this.cbCredentials.Model as ListStore;
            // The list is cleared and rebuilt on each mode change, so rows from the other mode
            // never remain.
            store?.Clear();

            // Repository mode lists the available credentials and personal vault mode lists
            // personal ones. OnCredentialModeChanged calls this only for those two modes.
            var credentials = mode == CredentialSourceMode.CredentialRepository ? UIHelper.GetAvailableCredentials() : UIHelper.GetAvailablePersonalCredentials();
            var first = true;

            foreach (var credential in credentials)
            {
                var iter = store?.AppendValues(credential.NameFull, credential) ?? TreeIter.Zero;

                // The first row is activated, and any row whose full name equals the saved path
                // overrides it, so a later match wins. For rows A, B and a saved path of B, B ends
                // up active.
                if (first || credential.NameFull == this.Connection.CredentialConnectionSavedPath)
                    this.cbCredentials.SetActiveIter(iter);

                first = false;
            }
        }

        private void OnCredentialModeChanged(object sender, EventArgs args)
        {
            var mode = this.GetCurrentCredentialSourceMode();

            // The credential list shows for repository and personal vault, the search box for
            // Credential, and the settings button for exactly the modes OnCredentialSettings
            // handles. The default frame shows only for None.
            this.cbCredentials.Visible = mode == CredentialSourceMode.CredentialRepository || mode == CredentialSourceMode.PersonalVault;
            this.txtUserVaultSearch.Visible = mode == CredentialSourceMode.Credential;
            this.butCredentialSettings.Visible = mode == CredentialSourceMode.Embedded || mode == CredentialSourceMode.RDG || mode == CredentialSourceMode.CredentialRepository ||
                                                 mode == CredentialSourceMode.PersonalVault;
            // The box holding both controls is hidden when neither control is shown.
            this.boxCreds.Visible = this.cbCredentials.Visible || this.txtUserVaultSearch.Visible;
            this.frameDefault.Visible = mode == CredentialSourceMode.None;
            
            if (mode == CredentialSourceMode.CredentialRepository || mode == CredentialSourceMode.PersonalVault)
            {
                this.LoadCredentials(mode);

            }
        }

        /// <summary>
        /// Only the modes the settings button is shown for are handled; any other mode does
        /// nothing.
        /// </summary>
        private void OnCredentialSettings(object sender, EventArgs args)
        {
            switch (this.GetCurrentCredentialSourceMode())
            {
                case CredentialSourceMode.CredentialRepository:
                case CredentialSourceMode.PersonalVault:
                    this.BrowseCredentials();
                    break;
                case CredentialSourceMode.Embedded:
                    this.EditEmbeddedCredentialEntry();
                    break;
                case CredentialSourceMode.RDG:
                    ActionManager.EditMyPersonalCredentials();
                    break;
            }
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            var pwd = UIManager.ShowPasswordGenerator(true);
            // A null or empty result leaves the current password in place.
            this.txtPassword.Password = !string.IsNullOrEmpty(pwd) ? pwd : this.txtPassword.Password;
        }

        #endregion
    }
}
