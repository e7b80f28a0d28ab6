/*
 * Edits the general settings of a group entry in a GTK settings page: its name, parent folder,
 * whether entries may be added to it, the jump label and where its credentials come from. The
 * constructor binds the builder widgets, copies the dynamic credential value and description into
 * view properties, fills the folder and credential-source combos, then calls SetControlStates. A
 * change of credential source runs OnCredentialModeChanged, which sets widget visibility and
 * refills the credential list. SetControlStates recomputes the dynamic-value link and its clear
 * button after each relevant change. Save validates the name, writes the group path and name back
 * into Connection, clears every credential field, then fills only those the selected mode uses;
 * GetCredentialSource maps a stored identifier back to a mode.
 */
using Client.Helpers;
using Client.Windows;
using Client.Windows.ConnectionSettings;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Views.Connections.GroupSettings
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Page shown inside the connection settings editor; the base class receives the builder's
    /// "MainWidget" object as its root widget.
    /// </summary>
    public class GroupGeneralSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Index of the model column that holds the Connection object of each credential row;
        /// column 0 holds the display text written by LoadCredentials.
        /// </summary>
        private const int COLUMN_CREDENTIAL_VALUE = 1; 
        /// <summary>
        /// Index of the model column read back as a CredentialSourceMode by
        /// GetCurrentCredentialSourceMode.
        /// </summary>
        private const int COLUMN_CREDENTIAL_SOURCE_VALUE = 1;

        #pragma warning disable CS0649
        #pragma warning disable CS0169
        #pragma warning disable CA1823

        /// <summary>
        /// These fields are filled by builder.Autoconnect, matched by name, and are never assigned
        /// in code, which is why the unassigned-field warnings are suppressed around them.
        /// </summary>
        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.Box boxCreds;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.Button butClearCredentialDynamicValue;
        #pragma warning restore CS0649

        /// <summary>
        /// A Label, not a button: SetControlStates gives it link markup, and activating the link
        /// calls OnCredentialDynamicParameter.
        /// </summary>
        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.Label butCredentialDynamicValue;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.Button butCredentialSettings;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.Button btnJump;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.ComboBox cbFolderList;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.ComboBox cbCredentials;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.ComboBox cbCredentialSource;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.CheckButton chkAllowCredsReveal;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.CheckButton chkAllowAddEntryInGroup;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.Image imgConnectionImage;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.Entry txtName;
        #pragma warning restore CS0649

        [Gtk.Builder.Object]
        #pragma warning disable CS0649
        private readonly Gtk.Entry txtUserVaultSearch;
        #pragma warning restore CS0649

        #pragma warning restore CA1823
        #pragma warning restore CS0169
        #pragma warning restore CS0649

        #region Properties
        /// <summary>
        /// The entry being edited; Save writes directly into it, so nothing in this view changes it
        /// before Save except EditEmbeddedCredentialEntry, which replaces its Credentials.
        /// </summary>
        private Connection Connection { get; }
        /// <summary>
        /// Parent folder path taken at construction: the whole Group for a new entry, otherwise its
        /// directory part. It is read by GetCompleteGroupName.
        /// </summary>
        private string Group { get; set; }

        /// <summary>
        /// Full path Save stores in Connection.Group: folder entry text, a backslash, then the
        /// trimmed name. Example: folder "Servers", name "Web\" gives "Servers\Web"; an empty
        /// folder gives just "Web", at the root.
        /// </summary>
        private string GroupName
        {
            get
            {
                var name = TrimName(txtName.Text);
                var groupName = cbFolderList.Entry.Text;

                if (!string.IsNullOrEmpty(groupName))
                    groupName = groupName + '\\';

                return groupName + name;
            }
        }

        /// <summary>
        /// True when the group is being created; it unlocks the folder combo and decides whether
        /// Connection.Group already is the parent path.
        /// </summary>
        private bool IsNew { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates the builder for this view's layout and hands it to the private constructor.
        /// </summary>
        public GroupGeneralSettingsView(Connection connection, bool isNew)
            : this(connection, isNew, Client.Helpers.BuilderHelper.CreateBuilder("/opt/vendor/product/Linux/RemoteDesktopManager/Core/Client/Views/Connections/GroupSettings/GroupGeneralSettingsView.cs"))
        {
        }

        private GroupGeneralSettingsView(Connection connection, bool isNew, Gtk.Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must run before any widget field is touched, since every builder-bound field is null
            // until Autoconnect fills it.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            IsNew = isNew;
            Connection = connection;

            // Kept in view properties so browsing or clearing the dynamic value does not touch
            // Connection until Save copies them back.
            CredentialDynamicValue = Connection.CredentialDynamicValue;
            CredentialDynamicDescription = Connection.CredentialDynamicDescription;

            Group = isNew ? connection.Group : FileService.GetDirectoryName(connection.Group);

            imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            txtName.Text = connection.Name;

            // The parent folder can only be chosen when the group is new; existing groups keep
            // their place.
            cbFolderList.Sensitive = isNew;
            chkAllowAddEntryInGroup.Active = connection.GroupDetails.AllowAddEntryInGroup;

            // Also sets the folder entry text, so it has to run after IsNew and Connection are
            // set.
            LoadGroups();

            // Jump
            switch (connection.Jump.JumpType)
            {
                case JumpType.None:
                    btnJump.Label = UIResources.lblOff;
                    break;
                case JumpType.InheritedJump:
                    btnJump.Label = UIResources.lblInherited;
                    break;
                default:
                    // Any other jump type names a session: its connection is looked up by ID in
                    // the current UI engine, and the generic session label is shown when no such
                    // connection is found.
                    var id = connection.Jump.ConnectionID;
                    Connection c = EngineCurrencyManager.CurrentUIEngine.FindConnection(id);
                    btnJump.Label = c?.NameExpanded ?? UIResources.lblSession;
                    break;
            }

            // Selects the mode derived from the stored CredentialConnectionID; SetControlStates is
            // called after it so the dynamic-value controls match that selection.
            FillCredentialSource();
            txtUserVaultSearch.Text = Connection.CredentialPrivateVaultSearchString;

            SetControlStates();

        }


        #endregion

        #region Private Properties

        /// <summary>
        /// Identifier for the selected mode: empty for Default, a fixed identifier for each
        /// vault-type mode, otherwise the ID of the selected credential row. It is null when no
        /// credential row is selected, and each check reads the combo again.
        /// </summary>
        private string CredentialConnectionID
        {
            get
            {
                if (GetCurrentCredentialSourceMode() == CredentialSourceMode.Default)
                    return string.Empty;
                if (GetCurrentCredentialSourceMode() == CredentialSourceMode.AddressedBookPasswordVault)
                    return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                if (GetCurrentCredentialSourceMode() == CredentialSourceMode.VolumeVault)
                    return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                if (GetCurrentCredentialSourceMode() == CredentialSourceMode.InheritedFromTemplate || GetCurrentCredentialSourceMode() == CredentialSourceMode.PersonalVault)
                    return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
                if (GetCurrentCredentialSourceMode() == CredentialSourceMode.UserPersonalVault)
                    return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                if (GetCurrentCredentialSourceMode() == CredentialSourceMode.ExternalPasswordVault)
                    return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                if (GetCurrentCredentialSourceMode() == CredentialSourceMode.DynamicAddressBookVault)
                    return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                if (GetCurrentCredentialSourceMode() == CredentialSourceMode.PamResourceAccount)
                    return "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

                TreeIter iter;

                if (!cbCredentials.GetActiveIter(out iter))
                    return null;

                // A row whose value is not a Connection gives null here, and so a null result.
                var credential = cbCredentials.Model.GetValue(iter, COLUMN_CREDENTIAL_VALUE) as Connection;

                return credential?.ID.ToString();
            }
        }

        private string CredentialDynamicDescription { get; set; }

        private string CredentialDynamicValue { get; set; }

        /// <summary>
        /// Like CredentialConnectionID's fallback, but it always reads the credential combo and
        /// gives an empty string instead of null when nothing usable is selected.
        /// </summary>
        private string PersonalCredentialConnectionID
        {
            get
            {
                if (!cbCredentials.GetActiveIter(out var iter))
                {
                    return string.Empty;
                }

                return (cbCredentials.Model.GetValue(iter, COLUMN_CREDENTIAL_VALUE) as Connection)?.ID.ToString() ?? string.Empty;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false without closing on invalid input. Both character checks run before
        /// Connection is touched, but Connection.Group is already written when the duplicate or
        /// empty-name checks fail.
        /// </summary>
        public override bool Save()
        {
            // Semicolons are rejected before anything is written back.
            if (txtName.Text.Contains(";"))
            {
                UIManager.ShowValidationMessage(string.Format(MsgResources.TheGroupNameContainsTheFollowingInvalidCharacters,
                    @"';'"));
                return false;
            }

            // A backslash is rejected because GroupName uses it as the path separator between
            // folder and name.
            if (txtName.Text.Contains(@"\"))
            {
                UIManager.ShowValidationMessage(string.Format(MsgResources.TheGroupNameContainsTheFollowingInvalidCharacters,
                    @"'\'"));
                return false;
            }

            // Set before IsDuplicate so the duplicate check sees the path the group is about to
            // have.
            Connection.Group = GroupName;

            if (GroupConnectionTypeManager.IsDuplicate(Connection, false, false))
            {
                return false;
            }

            // A name of only spaces, e.g. "   ", trims to empty and is rejected here.
            if (string.IsNullOrEmpty(TrimName(txtName.Text)))
            {
                UIManager.ShowValidationMessage(MsgResources.GroupNameIsRequired);
                return false;
            }

            Connection.Name = TrimName(txtName.Text);
            Connection.GroupDetails.AllowAddEntryInGroup = chkAllowAddEntryInGroup.Active;
            Connection.PersonalConnectionID = string.Empty;
            Connection.CredentialConnectionSavedPath = String.Empty;

            // All credential fields are reset first so values left from a previously chosen mode
            // never survive; the switch then sets only what the current mode uses, and modes
            // without a case keep them all empty.
            Connection.CredentialConnectionID = string.Empty;
            Connection.CredentialConnectionSavedPath = string.Empty;
            Connection.CredentialConnectionGroup = string.Empty;
            Connection.PersonalConnectionID = string.Empty;
            Connection.CredentialDynamicValue = string.Empty;
            Connection.CredentialDynamicDescription = string.Empty;
            Connection.CredentialPrivateVaultSearchString = string.Empty;
            Connection.CredentialInheritedMode = CredentialInheritedMode.Default;
            Connection.PamCredentialID = string.Empty;
            Connection.PamCredentialName = string.Empty;


            switch (GetCurrentCredentialSourceMode())
            {

                case CredentialSourceMode.AddressedBookPasswordVault:
                    Connection.CredentialConnectionID = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                    break;

                case CredentialSourceMode.VolumeVault:
                    Connection.CredentialConnectionID = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                    break;

                case CredentialSourceMode.ExternalPasswordVault:
                    Connection.CredentialConnectionID = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                    break;

                case CredentialSourceMode.InheritedFromTemplate:
                case CredentialSourceMode.PersonalVault:
                    Connection.CredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
                    break;

                // Stores the fixed identifier plus the selected personal credential's ID, kept
                // apart in PersonalConnectionID, together with the dynamic value the user picked.
                case CredentialSourceMode.UserPersonalVault:
                    Connection.CredentialConnectionID = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                    if (cbCredentials.GetActiveIter(out var iter))
                    {
                        var credential = cbCredentials.Model.GetValue(iter, COLUMN_CREDENTIAL_VALUE) as Connection;
                        Connection.PersonalConnectionID = credential?.ID.ToString() ?? string.Empty;
                    }
                    Connection.CredentialDynamicValue = CredentialDynamicValue;
                    Connection.CredentialDynamicDescription = CredentialDynamicDescription;
                    break;
                
                    // Only this mode keeps the search text; every other mode saves it as empty.
                    case CredentialSourceMode.DynamicAddressBookVault:
                        Connection.CredentialConnectionID = "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                        Connection.CredentialPrivateVaultSearchString = txtUserVaultSearch.Text;
                        break;

                // Stores the real credential's ID and full name. LoadCredentials later reselects
                // the row by that name, and GetCredentialSource maps any unrecognized ID back to
                // this mode. With no selection the ID stays empty, which reads back as Default.
                case CredentialSourceMode.InheritedFromParent:
                    if (cbCredentials.GetActiveIter(out var iterCredential))
                    {
                        var credential = cbCredentials.Model.GetValue(iterCredential, COLUMN_CREDENTIAL_VALUE) as Connection;
                        Connection.CredentialConnectionID = credential?.ID.ToString() ?? string.Empty;
                        Connection.CredentialConnectionSavedPath = credential?.NameFull ?? string.Empty;
                    }
                    Connection.CredentialDynamicValue = CredentialDynamicValue;
                    Connection.CredentialDynamicDescription = CredentialDynamicDescription;
                    break;

                case CredentialSourceMode.PamResourceAccount:
                    Connection.CredentialConnectionID = "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
                    break;

            }

            return true;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Null becomes empty, backslashes are removed from both ends and trailing whitespace is
        /// removed; leading spaces stay. Example: "\Web \" becomes "Web " and then "Web".
        /// </summary>
        private static string TrimName(string name)
        {
            return StringUtils.NullToEmpty(name).Trim('\\').TrimEnd();
        }

        /// <summary>
        /// Lets the user pick a credential from the current UI engine for InheritedFromParent, or
        /// from the private vault engine otherwise, then selects its row in the credential combo. A
        /// choice that is already selected, or that has no row in the list, leaves the selection
        /// unchanged.
        /// </summary>
        private void BrowseCredentials()
        {
            TreeIter iter = default;
            var credential =
                ActionManager.BrowseCredentials(GetCurrentCredentialSourceMode() == CredentialSourceMode.InheritedFromParent
                    ? EngineCurrencyManager.CurrentUIEngine.CredentialsAndCredentialDataEntries
                    : EngineCurrencyManager.PrivateVaultEngine.CredentialsAndCredentialDataEntries);

            if (credential != null && cbCredentials.Model is ListStore store)
            {
                if (cbCredentials.GetActiveIter(out var iterCredential))
                {
                    // Rows are expected to hold a Connection in this column, as LoadCredentials
                    // appends them.
                    var currentItem = (Connection)store.GetValue(iterCredential, COLUMN_CREDENTIAL_VALUE);

                    if (credential.ID == currentItem.ID)
                        return;
                }

                // IterNthChild returns false past the last row, which ends the loop.
                for (int index = 0; store.IterNthChild(out iter, index); index++)
                {
                    var item = (Connection)store.GetValue(iter, COLUMN_CREDENTIAL_VALUE);

                    if (credential.ID != item.ID)
                        continue;

                    cbCredentials.SetActiveIter(iter);
                    break;
                }
            }
        }

        /// <summary>
        /// Works on a clone so that cancelling either dialog leaves Connection untouched; only the
        /// Credentials object is copied back, and only on Accept.
        /// </summary>
        private void EditEmbeddedCredentialEntry()
        {
            var pristineConnection = Connection.Clone(true, false);
            pristineConnection.ConnectionType = ConnectionType.CredentialEntry;

            // With no embedded credentials yet, the user first chooses a credential type;
            // cancelling that choice ends the edit before the editor opens.
            if (Connection.Credentials.IsEmptyEmbeddedCredentials)
            {
                var addWindow = new AddConnectionWindow {AddConnectionType = AddConnectionType.Credentials};
                try
                {
                    if ((ResponseType)addWindow.Run() != ResponseType.Accept)
                    {
                        return;
                    }

                    pristineConnection.Credentials.CredentialType = addWindow.SelectedConnection.Credentials.CredentialType;
                    pristineConnection.Credentials.ConnectionSubType = addWindow.SelectedConnection.Credentials.ConnectionSubType;
                }
                finally
                {
                    // Destroyed in finally so the window is released whether the user accepts,
                    // cancels or an exception is thrown.
                    addWindow.Destroy();
                }
            }

            var editWindow = ConnectionEditorManager.GetEditor(pristineConnection, ConnectionEditMode, false, false, true);
            try
            {
                if ((ResponseType)editWindow.Run() != ResponseType.Accept)
                {
                    return;
                }

                Connection.Credentials = pristineConnection.Credentials;
            }
            finally
            {
                editWindow.Destroy();
            }
        }

        /// <summary>
        /// Builds the list of modes offered in the source combo and preselects the one matching the
        /// stored CredentialConnectionID.
        /// </summary>
        private void FillCredentialSource()
        {
            List<CredentialSourceMode> options = new List<CredentialSourceMode>();

            // Only a group with no parent is offered InheritedFromTemplate.
            if (Connection.Parent == null)
            {
                options.Add(CredentialSourceMode.InheritedFromTemplate);
            }

            if (Connection.ConnectionType == ConnectionType.PamDataSource)
            {
                options.Add(CredentialSourceMode.PersonalVault);
            }

            // DynamicAddressBookVault is offered when the private connection service is current or
            // is not supported.
            if (PrivateConnectionService.IsCurrent || !PrivateConnectionService.IsSupported(null))
            {
                options.Add(CredentialSourceMode.DynamicAddressBookVault);
            }

            if (!PrivateConnectionService.IsCurrent)
            {
                options.Add(CredentialSourceMode.UserPersonalVault);
            }

            // For an RDMSConnectionDataSource, PamResourceAccount is added when the server has PAM
            // disabled, the data source does not support PAM, or the entry is private; any other
            // data source always gets it.
            var dataSource = DataSourceManager.DataSource as RDMSConnectionDataSource;
            if (dataSource != null)
            {
                if (!dataSource.ServerInfo.PamEnabled || !dataSource.SupportPAM ||
                    Connection.IsPrivate)
                {
                    options.Add(CredentialSourceMode.PamResourceAccount);
                }
            }
            else
            {
                options.Add(CredentialSourceMode.PamResourceAccount);
            }

            options.Add(CredentialSourceMode.Inline);

            options.Add(CredentialSourceMode.ImpersonationUserCredentials);
            options.Add(CredentialSourceMode.WindowsCurrentUser);
            options.Add(CredentialSourceMode.WindowsSpecificUser);

            // The modes that the save and GetCredentialSource do not keep are left out.
            options.AddRange(Enum.GetValues(typeof(CredentialSourceMode)).Cast<CredentialSourceMode>().Except(new[] { CredentialSourceMode.Default, CredentialSourceMode.AddressedBookPasswordVault, CredentialSourceMode.VolumeVault, CredentialSourceMode.ExternalPasswordVault, CredentialSourceMode.InheritedFromTemplate,
                CredentialSourceMode.PersonalVault, CredentialSourceMode.UserPersonalVault, CredentialSourceMode.DynamicAddressBookVault, CredentialSourceMode.InheritedFromParent, CredentialSourceMode.PamResourceAccount }));

            // Connection.CredentialConnectionID is mapped back to a mode, and PopulateLocalized
            // receives a predicate that matches that mode.
            var credMode = GetCredentialSource(Connection.CredentialConnectionID);
            cbCredentialSource.PopulateLocalized(value => value == credMode, options.ToArray());
        }


        /// <summary>
        /// Joins Group and the trimmed name with a backslash; when Group already equals the trimmed
        /// name, the name alone is returned. Example: Group "A", name "B\" gives "A\B"; an empty
        /// Group gives "B".
        /// </summary>
        private string GetCompleteGroupName()
        {
            var groupName = Group;

            if (groupName == TrimName(Connection.Name))
            {
                return TrimName(Connection.Name);
            }

            if (!string.IsNullOrEmpty(groupName))
            {
                groupName += @"\";
            }

            return groupName + TrimName(Connection.Name);
        }

        /// <summary>
        /// Mode-to-identifier mapping; any mode without a case gives an empty string.
        /// </summary>
        private string GetCredentialID(CredentialSourceMode mode)
        {
            switch (mode)
            {
                case CredentialSourceMode.AddressedBookPasswordVault:
                    return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";

                case CredentialSourceMode.DynamicAddressBookVault:
                    return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";

                case CredentialSourceMode.PersonalVault:
                    return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";

                case CredentialSourceMode.InheritedFromTemplate:
                    return "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";

                case CredentialSourceMode.UserPersonalVault:
                    return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";

                case CredentialSourceMode.InheritedFromParent:
                    return Guid.Empty.ToString();

                case CredentialSourceMode.VolumeVault:
                    return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";

                case CredentialSourceMode.ExternalPasswordVault:
                    return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";

                case CredentialSourceMode.PamResourceAccount:
                    return "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Inverse of the identifiers Save writes: null or empty gives Default, and any
        /// unrecognized value, such as the real credential ID Save stores for InheritedFromParent,
        /// gives InheritedFromParent.
        /// </summary>
        private CredentialSourceMode GetCredentialSource(string id)
        {
            if (string.IsNullOrEmpty(id))
                return CredentialSourceMode.Default;

            switch (id)
            {
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    return CredentialSourceMode.AddressedBookPasswordVault;
                // Both of these identifiers read back as PersonalVault, so no stored value maps to
                // InheritedFromTemplate.
                case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                    return CredentialSourceMode.PersonalVault;
                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    return CredentialSourceMode.VolumeVault;
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    return CredentialSourceMode.UserPersonalVault;
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    return CredentialSourceMode.ExternalPasswordVault;
                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    return CredentialSourceMode.DynamicAddressBookVault;
                case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
                    return CredentialSourceMode.PamResourceAccount;
                default:
                    return CredentialSourceMode.InheritedFromParent;
            }
        }

        /// <summary>
        /// With no active row in the source combo, the mode is reported as ExternalPasswordVault.
        /// </summary>
        private CredentialSourceMode GetCurrentCredentialSourceMode()
        {
            if (!cbCredentialSource.GetActiveIter(out var iter))
            {
                return CredentialSourceMode.ExternalPasswordVault;
            }

            return (CredentialSourceMode)cbCredentialSource.Model.GetValue(iter, COLUMN_CREDENTIAL_SOURCE_VALUE);
        }

        /// <summary>
        /// Refills the credential combo for the given mode. The first row is selected, then any
        /// later row matching the predicate takes over, so the last match wins; an empty source
        /// list leaves no selection.
        /// </summary>
        private void LoadCredentials(CredentialSourceMode mode)
        {
            (cbCredentials.Model as ListStore)?.Clear();

            // Only InheritedFromParent lists shared credentials; other modes list personal ones.
            var credentials = mode == CredentialSourceMode.InheritedFromParent ? UIHelper.GetAvailableCredentials() : UIHelper.GetAvailablePersonalCredentials();
            
            Predicate<Connection> currentItemPredicate;
            
            if (mode == CredentialSourceMode.UserPersonalVault)
            {
                // Personal credentials are matched by the ID Save wrote to PersonalConnectionID.
                currentItemPredicate = (cred) => cred.ID.ToString() == Connection.PersonalConnectionID;
            }
            else
            {
                // Other modes are matched by full name against the saved path, not by ID.
                currentItemPredicate = (cred) => cred.NameFull == Connection.CredentialConnectionSavedPath;
            }

            bool first = true;

            foreach (var credential in credentials)
            {
                TreeIter iter = (cbCredentials.Model as ListStore)?.AppendValues(credential.NameFull, credential) ?? TreeIter.Zero;

                if (first || currentItemPredicate(credential))
                    cbCredentials.SetActiveIter(iter);

                first = false;
            }
        }

        /// <summary>
        /// Fills the folder combo from the private vault cache when the private connection service
        /// is current, otherwise from the current UI engine's cache.
        /// </summary>
        private void LoadGroups()
        {
            var connections = PrivateConnectionService.IsCurrent ? EngineCurrencyManager.PrivateVaultEngine.ConnectionsCache : EngineCurrencyManager.CurrentUIEngine.ConnectionsCache;

            object[] comboBoxItems;

            if (ConnectionManager.DataSourceSettings.AllowVirtualGroups)
            {
                // With virtual groups allowed, every distinct group path is offered.
                comboBoxItems = ConnectionManager.DistinctGroupList(connections).Cast<object>().ToArray();
            }
            else
            {
                // Otherwise only groups available for this entry are offered, reduced to their
                // GroupMain, deduplicated and sorted.
                comboBoxItems = connections
                    .GetAvailableGroups(Connection)
                    .Select(c => c.GroupMain)
                    .Distinct()
                    .OrderBy(s => s)
                    .Cast<object>()
                    .ToArray();

                // The root, an empty string, is added last when it is missing and adding at root
                // is allowed.
                if (!comboBoxItems.Contains(string.Empty) && RootConnectionManager.CanAddInRoot)
                {
                    comboBoxItems = comboBoxItems.Concat(new string[] {string.Empty}).ToArray();
                }
            }

            foreach (var groupName in comboBoxItems)
            {
                (cbFolderList.Model as ListStore)?.AppendValues(groupName);
            }
                
            // Same rule as Group: a new entry shows its whole Group, an existing one its directory
            // part.
            cbFolderList.Entry.Text = IsNew ? Connection.Group : FileManager.GetDirectoryName(Connection.Group);
        }

        #pragma warning disable GCop501
        /// <summary>
        /// Clears the dynamic value in the view only; Save copies the empty values into Connection.
        /// </summary>
        private void OnClearCredentialDynamicValue(object sender, EventArgs args)
        {
            CredentialDynamicValue = string.Empty;
            CredentialDynamicDescription = string.Empty;
            SetControlStates();
        }
        #pragma warning restore GCop501

        #pragma warning disable GCop501
        private void OnConfigureJump(object sender, EventArgs args)
        {
        }
        #pragma warning restore GCop501

        #pragma warning disable GCop501
        private void OnCredentialChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        /// <summary>
        /// Shows the credential combo for InheritedFromParent and UserPersonalVault, the search box
        /// for DynamicAddressBookVault, and the settings button for the four modes
        /// OnCredentialSettings handles.
        /// </summary>
        private void OnCredentialModeChanged(object sender, EventArgs args)
        {
            var credMode = GetCurrentCredentialSourceMode();
            cbCredentials.Visible = credMode == CredentialSourceMode.InheritedFromParent || credMode == CredentialSourceMode.UserPersonalVault;
            txtUserVaultSearch.Visible = credMode == CredentialSourceMode.DynamicAddressBookVault;
            butCredentialSettings.Visible = credMode == CredentialSourceMode.VolumeVault || credMode == CredentialSourceMode.AddressedBookPasswordVault || credMode == CredentialSourceMode.InheritedFromParent || credMode == CredentialSourceMode.UserPersonalVault;
            // Hidden on each mode change; SetControlStates shows it again only for a selected
            // credential that supports dynamic values.
            butCredentialDynamicValue.Visible = false;
            boxCreds.Visible = cbCredentials.Visible || txtUserVaultSearch.Visible;

            // Only the two modes that show the combo reload it; for other modes the list stays as
            // it was, hidden.
            if (credMode == CredentialSourceMode.InheritedFromParent || credMode == CredentialSourceMode.UserPersonalVault)
            {
                LoadCredentials(credMode);
            }

            // Reports the new mode under the "CredentialConnectionID" key so listeners outside
            // this view learn of the change.
            OptionChangeManager.SignalChanges(this, "CredentialConnectionID", credMode);

            SetControlStates();
        }

        /// <summary>
        /// ConnectBefore makes this handler run ahead of the label's default link handling.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnCredentialDynamicParameter(object sender, ActivateLinkArgs args)
        {
            CredentialDynamicParameterBrowseResult result;

            // A matching identifier means the UserPersonalVault mode: the credential is looked up
            // in the private vault engine by the selected personal credential's ID. Every other
            // mode looks up CredentialConnectionID in the current UI engine.
            if (CredentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81")
            {
                result = CredentialTypeManager.BrowseDynamicValue(
                    Connection, 
                    EngineCurrencyManager.PrivateVaultEngine.FindConnection(PersonalCredentialConnectionID), 
                    CredentialDynamicValue,
                    CredentialDynamicDescription);
            }
            else
            {
                result = CredentialTypeManager.BrowseDynamicValue(Connection, EngineCurrencyManager.CurrentUIEngine.FindConnection(CredentialConnectionID), CredentialDynamicValue, CredentialDynamicDescription);
            }

            // A null result or a cancelled browse keeps the current value and description.
            if (result is null || !result.Result)
            {
                return;
            }

            CredentialDynamicValue = result.Value;
            CredentialDynamicDescription = result.Description;
            SetControlStates();
        }

        /// <summary>
        /// Settings button action per mode; modes without a case do nothing.
        /// </summary>
        private void OnCredentialSettings(object sender, EventArgs args)
        {
            switch (GetCurrentCredentialSourceMode())
            {
                case CredentialSourceMode.InheritedFromParent:
                case CredentialSourceMode.UserPersonalVault:
                    BrowseCredentials();
                    break;
                case CredentialSourceMode.AddressedBookPasswordVault:
                    EditEmbeddedCredentialEntry();
                    break;
                case CredentialSourceMode.VolumeVault:
                    ActionManager.EditMyPersonalCredentials();
                    break;
            }
        }
        #pragma warning restore GCop501

        /// <summary>
        /// Shows the dynamic-value link only when the selected mode and credential support dynamic
        /// values. When no credential row is selected it returns early, after hiding only the clear
        /// button.
        /// </summary>
        private void SetControlStates()
        {
            butClearCredentialDynamicValue.Visible = false;

            if (!cbCredentials.GetActiveIter(out var iter))
                return;

            var item = cbCredentials.Model.GetValue(iter, COLUMN_CREDENTIAL_VALUE) as Connection;

            if (item == null)
                return;
               

            var credMode = GetCurrentCredentialSourceMode();

            // InheritedFromParent checks the shared credential through CredentialConnectionID;
            // UserPersonalVault checks the selected item's own ID with the second flag set to
            // true.
            var supportDynamicValue = (credMode == CredentialSourceMode.InheritedFromParent 
                                      && CredentialTypeManager.SupportCredentialDynamicValue(CredentialConnectionID, false)) ||
                                      (credMode == CredentialSourceMode.UserPersonalVault
                                      && CredentialTypeManager.SupportCredentialDynamicValue(item.ID.ToString(), true));

            butCredentialDynamicValue.Visible = supportDynamicValue;

            string text = UIResources.butCredentialDynamicValue;

            // Once a description is chosen it replaces the default link text, and the clear button
            // appears only then.
            if (!string.IsNullOrEmpty(CredentialDynamicDescription) && supportDynamicValue)
            {
                text = CredentialDynamicDescription;
                butClearCredentialDynamicValue.Visible = true;
            }

            // The text is wrapped in an anchor so the label shows it as a link whose activation
            // runs OnCredentialDynamicParameter.
            butCredentialDynamicValue.Markup = "<a href=\"dummy\">" + text + "</a>";
        }
        #endregion
    }
}
