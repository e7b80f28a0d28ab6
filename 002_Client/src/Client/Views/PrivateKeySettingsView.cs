/*
 * Provides a GTK grid for editing a connection's private key setting, where a type chosen in a
 * combo box decides which other controls are usable and which values are saved. LoadPrivateKey
 * rebuilds the type list, selects the saved type, fills the vault/repository list for that type
 * and then restores the linked connection. The PrivateKey getter reads the controls back into a
 * new DataPrivateKey. For the Data type the key text lives in privateKeyData and
 * privateKeyFileName rather than in the text view, because the view shows a placeholder message
 * after loading. Every handler that changes the type or the passphrase prompt re-runs
 * SetControlStates so that control sensitivity matches the selected type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Client.Windows;
using Client.Windows.Select;
using Gtk;
using Client.Views.Controls;
using Daldevel.Utils;

namespace Client.Views
{
    /// <summary>
    /// The widget tree comes from a builder UI definition; the grid itself wraps the object named
    /// "MainWidget" in that definition.
    /// </summary>
    public class PrivateKeySettingsView : Gtk.Grid
    {
        #region Constants

        /// <summary>
        /// Column 1 of both combo box models holds the value behind each row: a PrivateKeyType in
        /// the type list and a Connection in the vault/repository list. In the vault/repository
        /// list, column 0 holds the shown NameFull.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;

        #endregion

        #region Fields

        /// <summary>
        /// Fields marked Builder.Object are filled by builder.Autoconnect in the private
        /// constructor, matched by field name, and are null before that call.
        /// </summary>
        [Builder.Object] private readonly Label lblVault;
        [Builder.Object] private readonly Label lblPassphrase;
        [Builder.Object] private readonly Label lblFile;
        [Builder.Object] private readonly Label lblPrivateKey;
        [Builder.Object] private readonly Image imgShowPassphrase;
        [Builder.Object] private readonly Entry txtPrivateKeyFilename;
        [Builder.Object] private readonly Button butEditPersonalPrivateKey;
        [Builder.Object] private readonly Button butBrowsePrivateKeyRepository;
        [Builder.Object] private readonly Button butShowPassphrase;
        [Builder.Object] private readonly Button butPasswordGenerator;
        [Builder.Object] private readonly Button butBrowsePrivateKeyFile;
        [Builder.Object] private readonly Button butViewPrivateKey;
        [Builder.Object] private readonly Button butClear;
        [Builder.Object] private readonly Button butPaste;
        [Builder.Object] private readonly Button butGenerateKey;
        [Builder.Object] private readonly Button butBrowsePrivateKeyData;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptForPassphrase;
        [Builder.Object] private readonly TextView txtPrivateKeyData;
        [Builder.Object] private readonly ComboBox cbPrivateKeyType;
        [Builder.Object] private readonly ComboBox cbPrivateKeyConnectionID;
        /// <summary>
        /// Not autoconnected; the constructor builds it by wrapping the raw builder object and
        /// pairing it with the show-passphrase button.
        /// </summary>
        private readonly PasswordEntry txtPrivateKeyPassPhrase;

        /// <summary>
        /// Set only by LoadPrivateKey and null until then; SetControlStates passes it to
        /// SecurityManager, and OnGenerateKey passes it to the key generator window.
        /// </summary>
        private Connection loadedConnection;
        /// <summary>
        /// Holds the actual key text for the Data type. The text view can hold a placeholder
        /// instead, so the PrivateKey getter and OnPrivateKeyView read this field. The browse,
        /// generate, paste and clear handlers keep it updated.
        /// </summary>
        private string privateKeyData = string.Empty;
        /// <summary>
        /// Source path of the Data-type key, saved along with it. This is separate from
        /// txtPrivateKeyFilename, which holds the path for the File type.
        /// </summary>
        private string privateKeyFileName = string.Empty;
        /// <summary>
        /// Each Show flag, when false, removes one type from the type list. The list is only
        /// rebuilt by LoadPrivateKeyType, so a change takes effect at the next LoadPrivateKey.
        /// </summary>
        private bool showData;
        private bool showFile;
        private bool showLink;
        private bool showMyDefault;
        private bool showNoKey;
        private bool showPrivateVault;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the builder and hands it to the private constructor, which needs it both for the
        /// base widget and for autoconnecting.
        /// </summary>
        public PrivateKeySettingsView() : this(BuilderHelper.CreateBuilder())
        {
        }

        private PrivateKeySettingsView(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must run before any field is used, because it is what assigns the Builder.Object
            // fields.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject(nameof(butShowPassphrase)));
            // The passphrase entry is given the same show-passphrase button that the line above
            // wraps.
            txtPrivateKeyPassPhrase = new PasswordEntry(builder.GetRawOwnedObject(nameof(txtPrivateKeyPassPhrase)), builder.GetObject(nameof(butShowPassphrase)) as Button);

            // Assigns the fields directly instead of the properties, so SetControlStates does not
            // run six times before the type list exists.
            showNoKey = true;
            showFile = true;
            showData = true;
            showLink = true;
            showMyDefault = true;
            showPrivateVault = true;
            // Fills the type list using the flags set just above; loadedConnection is still null
            // at this point.
            LoadPrivateKeyType();
        }

        #endregion
        #region Properties
        /// <summary>
        /// Builds a new DataPrivateKey on every read, filling only the members that the selected
        /// type uses and leaving the rest empty. For example, with File selected and the prompt box
        /// checked, it returns the file name, PromptForPassPhrase true and an empty passphrase.
        /// PrivateKeyPromptForPassPhrase is set only for File and Data, so for other types it keeps
        /// the DataPrivateKey default.
        /// </summary>
        public DataPrivateKey PrivateKey
        {
            get
            {
                DataPrivateKey privateKey = new DataPrivateKey();
                privateKey.PrivateKeyPassPhrase = string.Empty;
                privateKey.PrivateKeyType = CurrentPrivateKeyType;

                // A type outside the six cases below keeps the default members of the new object,
                // apart from the empty passphrase and the type itself.
                switch (privateKey.PrivateKeyType)
                {
                    case PrivateKeyType.None:
                        privateKey.PrivateKeyType = PrivateKeyType.None;
                        privateKey.PrivateKeyConnectionID = string.Empty;
                        privateKey.PrivateKeyFileName = string.Empty;
                        privateKey.PrivateKeyData = string.Empty;
                        privateKey.PrivateKeyPassPhrase = string.Empty;
                        break;
                    case PrivateKeyType.File:
                        privateKey.PrivateKeyType = PrivateKeyType.File;
                        privateKey.PrivateKeyConnectionID = string.Empty;
                        privateKey.PrivateKeyFileName = txtPrivateKeyFilename.Text;
                        privateKey.PrivateKeyData = string.Empty;
                        privateKey.PrivateKeyPromptForPassPhrase = chkAlwaysPromptForPassphrase.Active;
                        // A typed passphrase is not saved while the prompt box is checked.
                        privateKey.PrivateKeyPassPhrase = chkAlwaysPromptForPassphrase.Active ? string.Empty : txtPrivateKeyPassPhrase.Password;
                        break;
                    case PrivateKeyType.Data:
                        privateKey.PrivateKeyType = PrivateKeyType.Data;
                        privateKey.PrivateKeyConnectionID = string.Empty;
                        // Reads the fields rather than the text view, since after LoadPrivateKey
                        // the view holds a placeholder message and not the key.
                        privateKey.PrivateKeyFileName = privateKeyFileName;
                        privateKey.PrivateKeyData = privateKeyData;
                        privateKey.PrivateKeyPromptForPassPhrase = chkAlwaysPromptForPassphrase.Active;
                        privateKey.PrivateKeyPassPhrase = chkAlwaysPromptForPassphrase.Active ? string.Empty : txtPrivateKeyPassPhrase.Password;
                        break;
                    case PrivateKeyType.Link:
                        privateKey.PrivateKeyType = PrivateKeyType.Link;
                        // Null when no vault or repository row is selected.
                        privateKey.PrivateKeyConnectionID = PrivateKeyConnectionID;
                        privateKey.PrivateKeyFileName = string.Empty;
                        privateKey.PrivateKeyData = string.Empty;
                        privateKey.PrivateKeyPassPhrase = string.Empty;
                        break;
                    case PrivateKeyType.MyPersonalPrivateKey:
                        privateKey.PrivateKeyType = PrivateKeyType.MyPersonalPrivateKey;
                        privateKey.PrivateKeyConnectionID = string.Empty;
                        privateKey.PrivateKeyFileName = string.Empty;
                        privateKey.PrivateKeyData = string.Empty;
                        privateKey.PrivateKeyPassPhrase = string.Empty;
                        break;
                    case PrivateKeyType.PrivateVaultRepositoryLink:
                        privateKey.PrivateKeyType = PrivateKeyType.PrivateVaultRepositoryLink;
                        privateKey.PrivateKeyConnectionID = PrivateKeyConnectionID;
                        privateKey.PrivateKeyFileName = string.Empty;
                        privateKey.PrivateKeyData = string.Empty;
                        privateKey.PrivateKeyPassPhrase = string.Empty;
                        break;
                }


                return privateKey;
            }
        }

        /// <summary>
        /// Casts column 1 of the active row to PrivateKeyType; with no active row, the result is
        /// None.
        /// </summary>
        private PrivateKeyType CurrentPrivateKeyType
        {
            get
            {
                if (cbPrivateKeyType.GetActiveIter(out var iter))
                {
                    return (PrivateKeyType)cbPrivateKeyType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return PrivateKeyType.None;
            }
        }

        /// <summary>
        /// Null when no row is active; the Model?. guard also yields null when the combo has no
        /// model.
        /// </summary>
        private Connection CurrentVaultOrRepository
        {
            get
            {
                if (cbPrivateKeyConnectionID.GetActiveIter(out var iter))
                {
                    return (Connection)cbPrivateKeyConnectionID.Model?.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return null;
            }
        }

        /// <summary>
        /// Each Show setter re-runs SetControlStates on the current selection but does not rebuild
        /// the type list.
        /// </summary>
        [Category("Daldevel")]
        public bool ShowData
        {
            get => showData;
            set
            {
                showData = value;
                SetControlStates();
            }
        }

        [Category("Daldevel")]
        public bool ShowFile
        {
            get => showFile;
            set
            {
                showFile = value;
                SetControlStates();
            }
        }

        [Category("Daldevel")]
        public bool ShowLink
        {
            get => showLink;
            set
            {
                showLink = value;
                SetControlStates();
            }
        }

        [Category("Daldevel")]
        public bool ShowMyDefault
        {
            get => showMyDefault;
            set
            {
                showMyDefault = value;
                SetControlStates();
            }
        }

        [Category("Daldevel")]
        public bool ShowNoKey
        {
            get => showNoKey;
            set
            {
                showNoKey = value;
                SetControlStates();
            }
        }

        [Category("Daldevel")]
        public bool ShowPrivateVault
        {
            get => showPrivateVault;
            set
            {
                showPrivateVault = value;
                SetControlStates();
            }
        }

        /// <summary>
        /// The getter returns an empty string for None, File and Data, and the selected
        /// connection's ID text (or null if none is selected) for both link types.
        /// MyPersonalPrivateKey and any other type fall through to null.
        /// </summary>
        protected string PrivateKeyConnectionID
        {
            get
            {
                switch (CurrentPrivateKeyType)
                {
                    case PrivateKeyType.None:
                    case PrivateKeyType.File:
                    case PrivateKeyType.Data:
                        return string.Empty;
                    case PrivateKeyType.Link:
                        return CurrentVaultOrRepository?.ID.ToString();
                    case PrivateKeyType.PrivateVaultRepositoryLink:
                        return CurrentVaultOrRepository?.ID.ToString();
                }

                return null;
            }
            // The setter ignores null or empty values. Otherwise it selects the matching row,
            // which must already be in the list: LoadPrivateKeySessionList has to have run for the
            // current type, or the error message appears and the link is not restored.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (!SelectVaultOrRepository(value))
                {
                    UIManager.ShowErrorMessage(MsgResources.UnableToFindThePrivateKeyThisSettingWillBeLost);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The order matters here. The type list is rebuilt and the type selected before
        /// LoadPrivateKeySessionList, because that method fills the list according to
        /// CurrentPrivateKeyType. The link is restored last, once its list exists.
        /// </summary>
        public void LoadPrivateKey(DataPrivateKey privateKey, Connection connection)
        {
            this.loadedConnection = connection;
            // Rebuilt on each load, so changes to the Show flags, the policy or the private vault
            // state since construction are picked up.
            LoadPrivateKeyType();

            txtPrivateKeyFilename.Text = privateKey.PrivateKeyFileName;
            privateKeyData = privateKey.PrivateKeyData;
            privateKeyFileName = privateKey.PrivateKeyFileName;
            // The return value is ignored: if the saved type is hidden from the list, no row
            // matches and the type selection is not changed.
            SelectPrivateKeyType(privateKey.PrivateKeyType);

            LoadPrivateKeySessionList();
            txtPrivateKeyPassPhrase.Password = privateKey.PrivateKeyPassPhrase;
            chkAlwaysPromptForPassphrase.Active = privateKey.PrivateKeyPromptForPassPhrase;
            switch (privateKey.PrivateKeyType)
            {
                case PrivateKeyType.File:
                    txtPrivateKeyFilename.Text = privateKey.PrivateKeyFileName;
                    break;
                case PrivateKeyType.Data:
                    // The key itself stays in privateKeyData; the view only shows a message that a
                    // key was saved, and the view button reveals the real text.
                    txtPrivateKeyData.Buffer.Text = MsgResources.PrivateKeyPreviouslySaved;
                    break;
                case PrivateKeyType.Link:
                    // Goes through the property setter, which shows an error when the saved
                    // connection is not among the listed repositories.
                    PrivateKeyConnectionID = privateKey.PrivateKeyConnectionID;
                    break;
                case PrivateKeyType.PrivateVaultRepositoryLink:
                    PrivateKeyConnectionID = privateKey.PrivateKeyConnectionID;
                    break;
            }
        }

        /// <summary>
        /// For each type, enables only that type's controls. The labels and the passphrase helper
        /// buttons are then matched to their controls. A type outside the six cases leaves the
        /// per-type controls as they were.
        /// </summary>
        public void SetControlStates()
        {
            // Visibility depends on the security check for the loaded connection, while
            // sensitivity below is true only for the Data type.
            butViewPrivateKey.Visible = SecurityManager.AllowRevealPassword(loadedConnection, false);

            switch (CurrentPrivateKeyType)
            {
                case PrivateKeyType.None:
                    butEditPersonalPrivateKey.Visible = false;
                    //lblFile
                    txtPrivateKeyFilename.Sensitive = false;
                    butBrowsePrivateKeyFile.Sensitive = false;
                    //lblPrivateKey
                    butViewPrivateKey.Sensitive = false;
                    butClear.Sensitive = false;
                    butGenerateKey.Sensitive = false;
                    butPaste.Sensitive = false;
                    butBrowsePrivateKeyData.Sensitive = false;
                    txtPrivateKeyData.Sensitive = false;
                    //lblVault
                    cbPrivateKeyConnectionID.Sensitive = false;
                    butBrowsePrivateKeyRepository.Sensitive = false;
                    //lblPassphrase
                    txtPrivateKeyPassPhrase.Sensitive = false;
                    chkAlwaysPromptForPassphrase.Sensitive = false;
                    break;
                case PrivateKeyType.File:
                    butEditPersonalPrivateKey.Visible = false;
                    //lblFile
                    txtPrivateKeyFilename.Sensitive = true;
                    butBrowsePrivateKeyFile.Sensitive = true;
                    //lblPrivateKey
                    butViewPrivateKey.Sensitive = false;
                    butClear.Sensitive = false;
                    butGenerateKey.Sensitive = false;
                    butPaste.Sensitive = false;
                    butBrowsePrivateKeyData.Sensitive = false;
                    txtPrivateKeyData.Sensitive = false;
                    //lblVault
                    cbPrivateKeyConnectionID.Sensitive = false;
                    butBrowsePrivateKeyRepository.Sensitive = false;
                    //lblPassphrase
                    txtPrivateKeyPassPhrase.Sensitive = !chkAlwaysPromptForPassphrase.Active;
                    chkAlwaysPromptForPassphrase.Sensitive = true;
                    break;
                case PrivateKeyType.Data:
                    butEditPersonalPrivateKey.Visible = false;
                    //lblFile
                    txtPrivateKeyFilename.Sensitive = false;
                    butBrowsePrivateKeyFile.Sensitive = false;
                    //lblPrivateKey
                    butViewPrivateKey.Sensitive = true;
                    butClear.Sensitive = true;
                    butGenerateKey.Sensitive = true;
                    butPaste.Sensitive = true;
                    butBrowsePrivateKeyData.Sensitive = true;
                    txtPrivateKeyData.Sensitive = true;
                    //lblVault
                    cbPrivateKeyConnectionID.Sensitive = false;
                    butBrowsePrivateKeyRepository.Sensitive = false;
                    //lblPassphrase
                    txtPrivateKeyPassPhrase.Sensitive = !chkAlwaysPromptForPassphrase.Active;
                    chkAlwaysPromptForPassphrase.Sensitive = true;
                    break;
                case PrivateKeyType.Link:
                    butEditPersonalPrivateKey.Visible = false;
                    //lblFile
                    txtPrivateKeyFilename.Sensitive = false;
                    butBrowsePrivateKeyFile.Sensitive = false;
                    //lblPrivateKey
                    butViewPrivateKey.Sensitive = false;
                    butClear.Sensitive = false;
                    butGenerateKey.Sensitive = false;
                    butPaste.Sensitive = false;
                    butBrowsePrivateKeyData.Sensitive = false;
                    txtPrivateKeyData.Sensitive = false;
                    //lblVault
                    cbPrivateKeyConnectionID.Sensitive = true;
                    butBrowsePrivateKeyRepository.Sensitive = true;
                    //lblPassphrase
                    txtPrivateKeyPassPhrase.Sensitive = false;
                    chkAlwaysPromptForPassphrase.Sensitive = false;
                    break;
                case PrivateKeyType.MyPersonalPrivateKey:
                    butEditPersonalPrivateKey.Visible = true;
                    //lblFile
                    txtPrivateKeyFilename.Sensitive = false;
                    butBrowsePrivateKeyFile.Sensitive = false;
                    //lblPrivateKey
                    butViewPrivateKey.Sensitive = false;
                    butClear.Sensitive = false;
                    butGenerateKey.Sensitive = false;
                    butPaste.Sensitive = false;
                    butBrowsePrivateKeyData.Sensitive = false;
                    txtPrivateKeyData.Sensitive = false;
                    //lblVault
                    cbPrivateKeyConnectionID.Sensitive = false;
                    butBrowsePrivateKeyRepository.Sensitive = false;
                    //lblPassphrase
                    txtPrivateKeyPassPhrase.Sensitive = false;
                    chkAlwaysPromptForPassphrase.Sensitive = false;
                    break;
                case PrivateKeyType.PrivateVaultRepositoryLink:
                    butEditPersonalPrivateKey.Visible = false;
                    //lblFile
                    txtPrivateKeyFilename.Sensitive = false;
                    butBrowsePrivateKeyFile.Sensitive = false;
                    //lblPrivateKey
                    butViewPrivateKey.Sensitive = false;
                    butClear.Sensitive = false;
                    butGenerateKey.Sensitive = false;
                    butPaste.Sensitive = false;
                    butBrowsePrivateKeyData.Sensitive = false;
                    txtPrivateKeyData.Sensitive = false;
                    //lblVault
                    cbPrivateKeyConnectionID.Sensitive = true;
                    butBrowsePrivateKeyRepository.Sensitive = true;
                    //lblPassphrase
                    txtPrivateKeyPassPhrase.Sensitive = false;
                    chkAlwaysPromptForPassphrase.Sensitive = false;
                    break;
            }

            // Sensitive seems to not update correctly if the set control had focus
            lblVault.Sensitive = cbPrivateKeyConnectionID.Sensitive;
            lblPassphrase.Sensitive = txtPrivateKeyPassPhrase.Sensitive;
            // The show and generate buttons follow the passphrase entry, so they are disabled
            // whenever a passphrase cannot be typed.
            butShowPassphrase.Sensitive = txtPrivateKeyPassPhrase.Sensitive;
            butPasswordGenerator.Sensitive = txtPrivateKeyPassPhrase.Sensitive;
            lblFile.Sensitive = txtPrivateKeyFilename.Sensitive;
            lblPrivateKey.Sensitive = butViewPrivateKey.Sensitive;
        }

        /// <summary>
        /// Clears the vault/repository list, which also drops any selection in it, and refills it
        /// only for the two link types; every other type leaves the list empty. Entries are the
        /// credentials whose type is CredentialRepository, taken from the data source engine for
        /// Link and from the private vault engine for PrivateVaultRepositoryLink.
        /// </summary>
        private void LoadPrivateKeySessionList()
        {
            if (!(cbPrivateKeyConnectionID.Model is ListStore store))
            {
                return;
            }

            store.Clear();

            switch (CurrentPrivateKeyType)
            {
                case PrivateKeyType.Link:
                {
                    List<Connection> repositories = new List<Connection>();

                    EngineCurrencyManager.DataSourceEngine.CredentialsWithSubConnections.Where(credential => credential.Credentials.CredentialType == CredentialResolverConnectionType.CredentialRepository).ForEach(credential =>
                    {
                        repositories.Add(credential);
                    });

                    // Ordinal comparison sorts by character code, so uppercase names come before
                    // lowercase: "Zeta" is listed before "alpha".
                    repositories.Sort((a, b) => String.Compare(a.NameFull, b.NameFull, StringComparison.Ordinal));
                    repositories.ForEach(value =>
                    {
                        store.AppendValues(value.NameFull, value);
                    });
                    break;
                }
                case PrivateKeyType.PrivateVaultRepositoryLink:
                {
                    List<Connection> vaultRepositories = new List<Connection>();

                    // The private vault engine can be null, but LoadPrivateKeyType hides this type
                    // in that case, so this branch is only reached when the type is selectable.
                    PrivateConnectionManager.Engine.CredentialsWithSubConnections.Where(credential => credential.Credentials.CredentialType == CredentialResolverConnectionType.CredentialRepository).ForEach(credential => { vaultRepositories.Add(credential); });

                    vaultRepositories.Sort((a, b) => String.Compare(a.NameFull, b.NameFull, StringComparison.Ordinal));
                    vaultRepositories.ForEach(value =>
                    {
                        store.AppendValues(value.NameFull, value);
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// Collects the types to hide and passes them to PopulateLocalized, which refills the type
        /// combo. Clearing the store first drops the current selection, so callers reselect a type
        /// afterwards.
        /// </summary>
        private void LoadPrivateKeyType()
        {
            if (!(cbPrivateKeyType.Model is ListStore store))
            {
                return;
            }

            store.Clear();

            List<PrivateKeyType> hideValue = new List<PrivateKeyType>();

            if (!ShowNoKey)
            {
                hideValue.Add(PrivateKeyType.None);
            }

            if (!ShowFile)
            {
                hideValue.Add(PrivateKeyType.File);
            }

            if (!ShowData)
            {
                hideValue.Add(PrivateKeyType.Data);
            }

            // Link is also hidden while the private vault is current, unless the data source
            // settings allow credential repositories in the private vault.
            if (!ShowLink || (PrivateConnectionManager.IsCurrent && !ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault))
            {
                hideValue.Add(PrivateKeyType.Link);
            }

            // A policy can remove the personal key option even when ShowMyDefault is true.
            if (!ShowMyDefault || PolicyManager.Policy.DisableMyPersonalPrivateKey)
            {
                hideValue.Add(PrivateKeyType.MyPersonalPrivateKey);
            }

            // A private vault's repositories are listed from its engine, which a data source without
            // a private vault does not have.
            if (!ShowPrivateVault || PrivateConnectionManager.Engine == null)
            {
                hideValue.Add(PrivateKeyType.PrivateVaultRepositoryLink);
            }

            // The types after the first six are those of other editors, which this one neither
            // loads nor saves.
            hideValue.AddRange(((PrivateKeyType[])Enum.GetValues(typeof(PrivateKeyType))).Where(value => value > PrivateKeyType.PrivateVaultRepositoryLink));

            cbPrivateKeyType.PopulateLocalized<PrivateKeyType>(value => value == PrivateKeyType.None, hideValue.ToArray());
        }

        /// <summary>
        /// Walks the rows in order and selects the first one whose connection ID text matches
        /// ignoring case, so "abc" matches "ABC". It returns false when there is no model, the ID
        /// is empty, the list is empty or nothing matches. The cast assumes every row holds a
        /// Connection in column 1.
        /// </summary>
        private bool SelectVaultOrRepository(string connectionId)
        {
            if (!(cbPrivateKeyConnectionID.Model is ListStore store) || string.IsNullOrEmpty(connectionId))
            {
                return false;
            }

            if (store.GetIterFirst(out var iter))
            {
                do
                {
                    if (((Connection)store.GetValue(iter, COMBOBOX_COLUMN_VALUE)).ID.ToString().ToUpper() == connectionId.ToUpper())
                    {
                        cbPrivateKeyConnectionID.SetActiveIter(iter);
                        return true;
                    }
                } while (store.IterNext(ref iter));
            }

            return false;
        }

        /// <summary>
        /// Like SelectVaultOrRepository, but compares the enum value exactly and returns false if
        /// the type is not in the list.
        /// </summary>
        private bool SelectPrivateKeyType(PrivateKeyType type)
        {
            if (!(cbPrivateKeyType.Model is ListStore store))
            {
                return false;
            }

            if (store.GetIterFirst(out var iter))
            {
                do
                {
                    if ((PrivateKeyType)store.GetValue(iter, COMBOBOX_COLUMN_VALUE) == type)
                    {
                        cbPrivateKeyType.SetActiveIter(iter);
                        return true;
                    }
                } while (store.IterNext(ref iter));
            }

            return false;
        }

        /// <summary>
        /// Re-runs SetControlStates so the passphrase entry is enabled or disabled as the prompt
        /// box changes.
        /// </summary>
        private void OnAlwaysPromptForPassphrase(object sender, EventArgs args)
        {
            SetControlStates();
        }

        /// <summary>
        /// When the type is File, only the chosen path is stored. For any other type the file's
        /// content is loaded as Data-type key text, and its path is kept in privateKeyFileName. The
        /// filter shows only files ending in .pri or .ppk, and the dialog starts in the user's
        /// profile folder.
        /// </summary>
        private void OnBrowsePrivateKeyFile(object sender, EventArgs args)
        {
            string[] fileExtensions = {"pri", "ppk"};

            using (FileChooserDialog dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept))
            {
                dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                dialog.Filter = new FileFilter();

                Array.ForEach(fileExtensions, ext => dialog.Filter.AddPattern("*."+ext));

                try
                {
                    if (dialog.Run() == (int) ResponseType.Accept)
                    {
                        if (CurrentPrivateKeyType == PrivateKeyType.File)
                        {
                            txtPrivateKeyFilename.Text = dialog.Filename;
                        }
                        else
                        {
                            string text = File.ReadAllText(dialog.Filename);

                            // TrimEnd removes every trailing newline character, not just one; with
                            // a NewLine of "\n", "KEY\n\n" becomes "KEY".
                            if (text.EndsWith(Environment.NewLine))
                            {
                                text = text.TrimEnd(Environment.NewLine.ToCharArray());
                            }

                            txtPrivateKeyData.Buffer.Text = text;
                            // Read back from the buffer so that the field and the view hold the
                            // same text.
                            privateKeyData = txtPrivateKeyData.Buffer.Text;
                            privateKeyFileName = dialog.Filename;
                        }
                    }

                    SetControlStates();
                }
                finally
                {
                    // Destroy runs even if reading the file throws; the using block also disposes
                    // the dialog.
                    dialog.Destroy();
                }
            }
        }

        /// <summary>
        /// Offers in the selection window only the connections already listed in the combo, then
        /// selects the chosen one by ID. Returning false from the Foreach callback lets the walk go
        /// on to the next row.
        /// </summary>
        private void OnBrowsePrivateKeyRepository(object sender, EventArgs args)
        {
            if (!(cbPrivateKeyConnectionID.Model is ListStore model))
            {
                return;
            }

            SelectEntryWindow window = new SelectEntryWindow {HeaderTitle = UIResources.gbPrivateKey};

            List<Connection> connections = new List<Connection>();
            model.Foreach(delegate(ITreeModel treeModel, TreePath path, TreeIter iter)
            {
                if (!(treeModel.GetValue(iter, COMBOBOX_COLUMN_VALUE) is Connection connection))
                {
                    return false;
                }

                connections.Add(connection);
                return false;
            });

            window.LoadConnectionList(connections.ToArray());

            try
            {
                if (window.Run() != (int) ResponseType.Ok)
                {
                    return;
                }

                // Assumes that an Ok response always comes with a selected connection.
                SelectVaultOrRepository(window.SelectedConnection.ID.ToString());
            }
            finally
            {
                window.Destroy();
            }
        }

        private void OnEditPersonalPrivateKey(object sender, EventArgs args)
        {
            ActionService.EditMyPersonalPrivateKey();
        }

        /// <summary>
        /// Replaces the key text only when the dialog returns Ok and reports that a key was
        /// generated. privateKeyFileName is left as it was.
        /// </summary>
        private void OnGenerateKey(object sender, EventArgs args)
        {
            SSHKeyGeneratorWindow optionDialog = new SSHKeyGeneratorWindow(loadedConnection);

            try
            {
                if (optionDialog.Run() != (int) ResponseType.Ok)
                {
                    return;
                }

                if (!optionDialog.PrivateKeyGenerated)
                {
                    return;
                }

                txtPrivateKeyData.Buffer.Text = optionDialog.PrivateKeyText;
                privateKeyData = txtPrivateKeyData.Buffer.Text;
            }
            finally
            {
                optionDialog.Destroy();
            }
        }

        /// <summary>
        /// Asks for confirmation only when key text exists; with no stored data, the view is
        /// cleared at once. Both the text and its source path are reset.
        /// </summary>
        private void OnPrivateKeyClear(object sender, EventArgs args)
        {
            if (!string.IsNullOrEmpty(privateKeyData))
            {
                if (!UIManager.ShowConfirmationMessage(MsgResources.DoYouWantToDeletePrivateKeyInformations, false, System.Windows.Forms.MessageBoxIcon.Asterisk))
                {
                    return;
                }
            }

            txtPrivateKeyData.Buffer.Clear();
            privateKeyData = string.Empty;
            privateKeyFileName = string.Empty;
        }

        /// <summary>
        /// Confirms before overwriting existing key text. The file name is cleared because the
        /// pasted key has no source file.
        /// </summary>
        private void OnPrivateKeyPaste(object sender, EventArgs args)
        {
            if (!string.IsNullOrEmpty(privateKeyData))
            {
                if (!UIManager.ShowConfirmationMessage(MsgResources.DoYouWantToOverridePrivateKeyInformations, false, System.Windows.Forms.MessageBoxIcon.Asterisk))
                {
                    return;
                }
            }

            txtPrivateKeyData.Buffer.Text = ClipboardManager.GetText();
            privateKeyData = txtPrivateKeyData.Buffer.Text;
            privateKeyFileName = string.Empty;
        }

        /// <summary>
        /// Reloads the vault/repository list for the new type, which drops the previous link
        /// selection, then updates the controls.
        /// </summary>
        private void OnPrivateKeyTypeChange(object sender, EventArgs args)
        {
            LoadPrivateKeySessionList();
            SetControlStates();
        }

        /// <summary>
        /// Shows the stored key text rather than the view's content, which may be only the
        /// placeholder. It does nothing when no key is stored.
        /// </summary>
        private void OnPrivateKeyView(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(privateKeyData)) return;
            ShowPrivateKeyWindow window = new ShowPrivateKeyWindow { PrivateKeyData = privateKeyData };
            window.Run();
            window.Destroy();
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator(true, null);

            // A null or empty result, such as from a cancelled generator, leaves the current
            // passphrase unchanged.
            txtPrivateKeyPassPhrase.Password = !string.IsNullOrEmpty(password) ? password : txtPrivateKeyPassPhrase.Password;
        }

        #endregion
    }
}
