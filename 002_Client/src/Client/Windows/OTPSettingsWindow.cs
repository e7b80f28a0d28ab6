/*
 * Edits one-time-password settings in a GTK modal dialog: the key, account and application names,
 * time step, code size, hash algorithm and recovery codes, plus where the credential comes from.
 * The source-mode combo chooses between values typed here ("This"), an OTP credential entry from
 * the data source or the private vault, or a private-vault search string, and the constructor
 * leaves out the modes that do not fit the entry. Public properties read and write the widgets
 * directly, and OTPCredentialId picks both the mode and the credential from an ID string. The two
 * credential lists are filtered from the connection managers on first use and cached for the
 * dialog's lifetime, and view mode disables every input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows
{
    public class OTPSettingsWindow : BaseModalDialog
    {
        // ShownViews
        [Builder.Object] private readonly Button butOk;

        [Builder.Object] private readonly Button butHidePassword;
        [Builder.Object] private readonly ComboBox cbSourceMode;
        [Builder.Object] private readonly ListStore storeSource;
        [Builder.Object] private readonly ComboBox cbCredential;
        [Builder.Object] private readonly ListStore storeSelectedCredential;
        [Builder.Object] private readonly SizeGroup sgCredentialSelect;
        [Builder.Object] private readonly SizeGroup sgSearchStringSelect;
        [Builder.Object] private readonly SizeGroup sgModeSelect;
        [Builder.Object] private readonly Entry txtEntryName;

        [Builder.Object] private readonly Box DefaultView;
        [Builder.Object] private readonly Entry txtAccount;
        //OTP Config data
        [Builder.Object] private readonly LinkButton lnkRecoveryCodes;
        /// <summary>
        /// Not a builder field: the constructor wraps the raw "txtKey" widget and the hide-password
        /// button in a PasswordEntry, so the key is read and written through its Password property.
        /// </summary>
        private readonly PasswordEntry txtKey;
        [Builder.Object] private readonly Entry txtApplication;
        [Builder.Object] private readonly SpinButton sbTimeStep;
        [Builder.Object] private readonly Label lblSeconds;
        [Builder.Object] private readonly ComboBox cbCodeSize;
        [Builder.Object] private readonly ComboBox cbHashAlgorithm;
        //Integration with Connection repositories
        private readonly Connection credentialsConnection;
        /// <summary>
        /// Filled on the first read of CredentialRepository and then kept, so connections added
        /// later do not appear; the SelectedCredential getter reads this field directly, not
        /// through the property.
        /// </summary>
        private Connection[] credentialRepository;
        private Connection[] privateVaultCredentialRepository;
        /// <summary>
        /// Set by OnSelectedCredentialChanged, by the OTPCredentialId setter or by the
        /// SelectedCredential default; the OTPCredentialId getter reads this field, not the
        /// defaulting property.
        /// </summary>
        private Connection selectedCredential;
        /// <summary>
        /// When true, SaveInCredentialConnection leaves credentialsConnection untouched.
        /// </summary>
        private bool allowSelectCredential;

        public bool AllowSelectCredential
        {
            get { return allowSelectCredential; }
            set { allowSelectCredential = value; }
        }

        /// <summary>
        /// The getter returns empty in any mode other than the search-string one. The setter
        /// switches to that mode only for a non-blank value but always writes the text, so a blank
        /// value clears the field without changing the mode.
        /// </summary>
        public string OTPPrivateVaultSearchString
        {
            get
            {
                if (SelectedSourceMode != OTPCredentialSourceMode.PrivateVaultSearchString)
                    return string.Empty;

                return txtEntryName.Text;
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    SelectedSourceMode = OTPCredentialSourceMode.PrivateVaultSearchString;

                txtEntryName.Text = value;
            }
        }
        public string OTPAccount
        {
            get => txtAccount.Text;
            set => txtAccount.Text = value;
        }

        public string OTPApplication
        {
            get => txtApplication.Text;
            set => txtApplication.Text = value;
        }

        public string OTPKey
        {
            get => txtKey.Password;
            set => txtKey.Password = value;
        }

        /// <summary>
        /// Column 1 of the combo holds the enum value; with no active row the getter falls back to
        /// the enum's default. The setter fills the combo through EnumHelper.PopulateLocalized,
        /// whose predicate marks the row equal to the given value.
        /// </summary>
        public OTPCodeSize OTPCodeSize
        {
            get
            {
                if (cbCodeSize.GetActiveIter(out var iter))
                    return (OTPCodeSize)cbCodeSize.Model.GetValue(iter, 1);

                return default(OTPCodeSize);
            }
            set
            {
                EnumHelper.PopulateLocalized<OTPCodeSize>(cbCodeSize, selectedValue => selectedValue == value);
            }
        }

        public int OTPTimeStep
        {
            get => sbTimeStep.ValueAsInt;
            set => sbTimeStep.Value = value;
        }

        /// <summary>
        /// Same pattern as OTPCodeSize, applied to the hash algorithm combo.
        /// </summary>
        public OTPHashAlgorithm OTPHashAlgorithm
        {
            get
            {
                if (cbHashAlgorithm.GetActiveIter(out var iter))
                    return (OTPHashAlgorithm)cbHashAlgorithm.Model.GetValue(iter, 1);

                return default(OTPHashAlgorithm);
            }
            set
            {
                EnumHelper.PopulateLocalized<OTPHashAlgorithm>(cbHashAlgorithm, selectedValue => selectedValue == value);
            }
        }

        /// <summary>
        /// The getter yields an ID only when the mode is RDM or PrivateVault, a credential is
        /// stored and SourceIndex is non-zero; SourceIndex becomes non-zero only after the setter
        /// has found the ID.
        /// </summary>
        public string OTPCredentialId
        {
            get
            {
                if (SelectedSourceMode != OTPCredentialSourceMode.RDM && SelectedSourceMode != OTPCredentialSourceMode.PrivateVault)
                    return string.Empty;

                if (selectedCredential == null)
                    return string.Empty;

                if (SourceIndex == 0)
                    return string.Empty;

                return selectedCredential.ID.ToString();
            }
            set
            {
                // Reset first: an empty ID, or one FindConnection does not resolve, returns with
                // SourceIndex 0 and the mode and credential unchanged.
                SourceIndex = 0;

                if (string.IsNullOrEmpty(value))
                    return;

                var connection = EngineCurrencyManager.CurrentUIEngine.FindConnection(value);

                if (connection == null)
                    return;

                // Private connections are looked up in the private vault list (SourceIndex 2), the
                // others in the data source list (SourceIndex 1), comparing each ID with the
                // string parsed by ToGuid.
                if (connection.IsPrivate)
                {
                    SourceIndex = 2;
                    foreach (var privateVaultCredential in PrivateVaultCredentialRepository)
                    {
                        if (privateVaultCredential.ID == value.ToGuid())
                        {
                            // A match sets the private vault mode before choosing the credential.
                            SelectedSourceMode = OTPCredentialSourceMode.PrivateVault;
                            SelectedCredential = privateVaultCredential;
                            return;
                        }
                    }
                    // Without a match the mode still switches, but the previously stored
                    // credential stays.
                    SelectedSourceMode = OTPCredentialSourceMode.PrivateVault;
                    return;
                }

                SourceIndex = 1;
                foreach (var c in CredentialRepository)
                {
                    if (c.ID == value.ToGuid())
                    {
                        SelectedSourceMode = OTPCredentialSourceMode.RDM;
                        SelectedCredential = c;
                        return;
                    }
                }

                SelectedSourceMode = OTPCredentialSourceMode.RDM;
            }
        }

        /// <summary>
        /// Replaced only when the recovery-codes dialog returns Ok; SaveInCredentialConnection
        /// copies them onto the connection's meta information.
        /// </summary>
        public RecoveryCodeItem[] OTPRecoveryCodes { get; set; }
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Returns the stored credential; when none is stored it picks a default for the current
        /// mode and stores it, so later reads agree: the first entry of the matching cached list,
        /// or credentialsConnection in "This" mode. An empty list or the search-string mode leaves
        /// it null. The "This" case runs SaveInCredentialConnection as its when-guard, which copies
        /// the form onto credentialsConnection unless selection is allowed.
        /// </summary>
        private Connection SelectedCredential
        {
            get
            {
                if (selectedCredential != null)
                    return selectedCredential;

                switch (SelectedSourceMode)
                {
                    case OTPCredentialSourceMode.RDM:
                        if (credentialRepository.Length > 0)
                            selectedCredential = credentialRepository[0];
                        break;
                    case OTPCredentialSourceMode.PrivateVault:
                        if (privateVaultCredentialRepository.Length > 0)
                            selectedCredential = privateVaultCredentialRepository[0];
                        break;
                    case OTPCredentialSourceMode.This when SaveInCredentialConnection():
                        selectedCredential = credentialsConnection;
                        break;
                }

                return selectedCredential;
            }
            set => selectedCredential = value;
        }

        /// <summary>
        /// On first access keeps the data source's credential-reference entries whose credential
        /// type is OTP, and caches that array; the private vault property below does the same over
        /// PrivateConnectionManager.
        /// </summary>
        private Connection[] CredentialRepository
        {
            get => credentialRepository ?? (credentialRepository = ConnectionManager.Connections
               .Where(x => x.ConnectionType == ConnectionType.CredentialReference && x.Credentials.CredentialType == CredentialResolverConnectionType.OTP)
               .ToArray());
        }

        private Connection[] PrivateVaultCredentialRepository
        {
            get => privateVaultCredentialRepository ?? (privateVaultCredentialRepository = PrivateConnectionManager.Connections
                .Where(x => x.ConnectionType == ConnectionType.CredentialReference && x.Credentials.CredentialType == CredentialResolverConnectionType.OTP)
                .ToArray());
        }

        /// <summary>
        /// A hidden combo, or one with no active row, counts as "This"; otherwise the mode comes
        /// from column 1 of storeSource at the active row.
        /// </summary>
        private OTPCredentialSourceMode SelectedSourceMode
        {
            get
            {
                if (!cbSourceMode.Visible)
                    return OTPCredentialSourceMode.This;

                if (cbSourceMode.GetActiveIter(out var iter))
                    return (OTPCredentialSourceMode)storeSource.GetValue(iter, 1);

                return OTPCredentialSourceMode.This;
            }
            set
            {
                // Returning true stops Foreach at the first matching row; a mode that has no row
                // in the store leaves the active row unchanged.
                storeSource.Foreach((model, path, iter) =>
                {
                    if ((OTPCredentialSourceMode)model.GetValue(iter, 1) != value)
                        return false;

                    cbSourceMode.SetActiveIter(iter);
                    return true;
                });
            }
        }

        /// <summary>
        /// 0 means no credential was found by ID, 1 a data-source credential, 2 a private-vault
        /// credential; only the OTPCredentialId setter assigns it.
        /// </summary>
        private int SourceIndex { get; set; }

        public OTPSettingsWindow(Connection credentialsConnection, bool allowSelectCredential = false, bool isViewMode = false, bool isPrivate = false) : this(credentialsConnection, allowSelectCredential, isViewMode, isPrivate, BuilderHelper.CreateBuilder())
        {

        }

        public OTPSettingsWindow(bool allowSelectCredential = false, bool isViewMode = false, bool isPrivate = false) : this(null, allowSelectCredential, isViewMode, isPrivate, BuilderHelper.CreateBuilder())
        {

        }

        /// <summary>
        /// Autoconnect must run first: it fills the [Builder.Object] fields and wires the handlers
        /// that every step below relies on, and Translate then applies the localized texts.
        /// </summary>
        private OTPSettingsWindow(Connection credentialsConnection, bool allowSelectCredential, bool isViewMode, bool isPrivate, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butHidePassword"));
            txtKey = new PasswordEntry(builder.GetRawOwnedObject("txtKey"), builder.GetObject("butHidePassword") as Button);

            this.credentialsConnection = credentialsConnection;
            AllowSelectCredential = allowSelectCredential;
            // Set here, as the source modes below depend on it and the caller's initializer
            // (which picks a mode through OTPCredentialId) runs only after the constructor.
            IsPrivate = isPrivate;

            //Populate SourceMode combo (manual, rdm, privatevault)
            var credentialSourceModes = new List<OTPCredentialSourceMode>();
            // The modes left out: for an entry in the private vault, the search string, and the
            // data source's credentials unless the data source allows them there; for any other
            // entry, the private vault's credentials.
            if (IsPrivate && PrivateConnectionManager.IsSupported(null))
            {
                credentialSourceModes.Add(OTPCredentialSourceMode.PrivateVaultSearchString);
                if (!ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault)
                {
                    credentialSourceModes.Add(OTPCredentialSourceMode.RDM);
                }
            }
            else
            {
                credentialSourceModes.Add(OTPCredentialSourceMode.PrivateVault);
            }
            // "This" is the row selected at first; the array lists the modes left out.
            EnumHelper.PopulateLocalized(cbSourceMode, value => OTPCredentialSourceMode.This == value, credentialSourceModes.ToArray());

            // Password view only
            if (isViewMode)
            {
                // View mode makes every input read-only or insensitive and disables OK, the
                // visibility toggle and the recovery-codes link, so nothing can be changed or
                // confirmed.
                cbSourceMode.Sensitive = false;
                cbCredential.Sensitive = false;
                
                txtEntryName.IsEditable = false;
                txtKey.IsEditable = false;
                txtAccount.IsEditable = false;
                txtApplication.IsEditable = false;
                sbTimeStep.Sensitive =false;
                lblSeconds.Sensitive = false;
                cbCodeSize.Sensitive = false;
                cbHashAlgorithm.Sensitive = false;

                butOk.Sensitive = false;
                butHidePassword.Sensitive = false;
                lnkRecoveryCodes.Sensitive = false;

            }
        }

        /// <summary>
        /// Returns true in both branches. With selection disallowed it first copies code size, hash
        /// algorithm, key, time step, application and account names into credentialsConnection's
        /// credentials, and the recovery codes into its meta information.
        /// </summary>
        private bool SaveInCredentialConnection()
        {
            if (allowSelectCredential)
                return true;

            credentialsConnection.Credentials.OTPCodeSize = OTPCodeSize;
            credentialsConnection.Credentials.OTPHashAlgorithm = OTPHashAlgorithm;
            
            credentialsConnection.Credentials.OTPKey = OTPKey;
            credentialsConnection.Credentials.OTPTimeStep = OTPTimeStep;
            credentialsConnection.Credentials.OTPQRCodeApplicationName = OTPApplication;
            credentialsConnection.Credentials.OTPQRCodeAccountName = OTPAccount;
            credentialsConnection.MetaInformation.OTPRecoveryCodes = OTPRecoveryCodes;

            return true;
        }

        /// <summary>
        /// Opens the recovery-codes dialog on the current codes, keeps its result only on Ok, and
        /// destroys the dialog either way.
        /// </summary>
        private void OnRecoveryCodes(object sender, EventArgs args)
        {
            var recoveryCodesWindow = new RecoveryCodesWindow(OTPRecoveryCodes);
            if (recoveryCodesWindow.Run() == (int)ResponseType.Ok)
                this.OTPRecoveryCodes = recoveryCodesWindow.OTPRecoveryCodes;
            recoveryCodesWindow.Destroy();
        }

        /// <summary>
        /// "This" selects credentialsConnection, which may be null. In RDM or PrivateVault mode the
        /// connection comes from column 1 of the credential combo's active row; with no active row,
        /// or in search-string mode, the stored credential is kept.
        /// </summary>
        private void OnSelectedCredentialChanged(object sender, EventArgs args)
        {
            switch (SelectedSourceMode)
            {
            case OTPCredentialSourceMode.This:
                selectedCredential = credentialsConnection;
                return;
            case OTPCredentialSourceMode.RDM:
            case OTPCredentialSourceMode.PrivateVault:
                if (cbCredential.GetActiveIter(out var iter))
                    selectedCredential = (Connection)storeSelectedCredential.GetValue(iter, 1);
                break;
            }
        }

        /// <summary>
        /// A null or empty result from the generator leaves the current key as it was.
        /// </summary>
        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            var pwd = UIManager.ShowPasswordGenerator(true);
            txtKey.Password = !string.IsNullOrEmpty(pwd) ? pwd : txtKey.Password;
        }
    }
}
