/*
 * Builds and drives the settings panel for a credential entry that fetches an account from a vault
 * service through CyberArkManager. The constructor reads the connection's Credentials into the
 * widgets. Change handlers then show or hide groups of rows based on the chosen API version,
 * credential mode and domain options. Save runs CanSave's checks and copies the widget values back
 * into the same Credentials object. OnBrowseAccounts gets a username and password, logs in, lets
 * the user pick an account from the returned safes and logs off. The chosen account's name and ID
 * are kept in the view until Save writes them.
 */
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System;
using System.Linq;
using Action = System.Action;
using Application = Gtk.Application;

namespace Client.Views.Connections.CredentialSettings
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// The attribute links this view to CyberArkCredentialResolverConnectionTypeDescriptor, so the
    /// editor is looked up through that descriptor type.
    /// </summary>
    [EditorForTypeDescriptor(typeof(CyberArkCredentialResolverConnectionTypeDescriptor))]
    public class CyberArkCredentialSettingsView : BaseConnectionSettingsView
    {
        #region Fields

        /// <summary>
        /// Column indexes shared by every ListStore here: each row holds a display name in column 0
        /// and the backing value (an enum member or a Connection) in column 1.
        /// </summary>
        private const int COMBOBOX_COLUMN_NAME = 0;
        private const int COMBOBOX_COLUMN_VALUE = 1;

        /// <summary>
        /// Fields marked Builder.Object stay null until builder.Autoconnect fills them in the
        /// constructor, so no field may be used before that call.
        /// </summary>
        [Builder.Object] private readonly Grid gridInvalidLicense;
        [Builder.Object] private readonly Image imgInvalidLicense;
        [Builder.Object] private readonly Notebook notebookSettings;
        [Builder.Object] private readonly Entry txtWebServiceURL;
        [Builder.Object] private readonly Entry txtVirtualDirectory;
        [Builder.Object] private readonly ComboBox cbVersion;
        [Builder.Object] private readonly ListStore storeVersion;
        [Builder.Object] private readonly ComboBox cbAuthenticationMode;
        [Builder.Object] private readonly ListStore storeAuthenticationMode;
        [Builder.Object] private readonly ComboBox cbAuthenticationCredentialMode;
        [Builder.Object] private readonly ListStore storeAuthenticationCredentialMode;
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly CheckButton chkAppendRSACodeToPassword;
        [Builder.Object] private readonly ComboBox cbRSASecurID;
        [Builder.Object] private readonly ListStore storeRSASecurID;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptWithList;
        [Builder.Object] private readonly ComboBox cbAuthenticationCredentials;
        [Builder.Object] private readonly ListStore storeAuthenticationCredentials;
        [Builder.Object] private readonly Entry txtAccount;
        [Builder.Object] private readonly Button butBrowseAccounts;

        [Builder.Object] private readonly SizeGroup sgAccountSettings;
        [Builder.Object] private readonly SizeGroup sgAuthenticationMode;
        [Builder.Object] private readonly SizeGroup sgCustom;

        /// <summary>
        /// Not a Builder.Object field; the constructor builds it by wrapping the raw "txtPassword"
        /// widget together with the visibility button.
        /// </summary>
        private readonly PasswordEntry txtPassword;
        [Builder.Object] private readonly ComboBox cbDomainSearchMethod;
        [Builder.Object] private readonly ListStore storeDomainSearchMethod;
        [Builder.Object] private readonly ComboBox cbDomainField;
        [Builder.Object] private readonly ListStore storeDomainField;
        [Builder.Object] private readonly Entry txtCustomDomainField;
        [Builder.Object] private readonly CheckButton chkAskForReason;
        [Builder.Object] private readonly CheckButton chkAskForTicketNumber;
        [Builder.Object] private readonly Entry txtTicketingSystem;

        /// <summary>
        /// The connection being edited; Save writes straight into its Credentials, so a Save that
        /// returns false after validation can still have changed some fields.
        /// </summary>
        private readonly Connection connection;
        /// <summary>
        /// ID of the account picked in the browse window, kept apart from the visible account text.
        /// Typing in txtAccount does not change it; only the constructor and OnBrowseAccounts set
        /// it.
        /// </summary>
        private string selectedAccountID;

        #endregion

        /// <summary>
        /// Creates a fresh builder for each view so the widgets it loads belong to this instance
        /// only.
        /// </summary>
        public CyberArkCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder()) { }

        private CyberArkCredentialSettingsView(Connection credentialConnection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect has to run first: it fills the Builder.Object fields and wires the
            // handlers, and every later line reads those fields.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));

            // TouchConnection ties the password entry to the connection being edited.
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button)
            {
                TouchConnection = credentialConnection
            };

            this.imgInvalidLicense.Pixbuf = ImageResources.GetSvgLargeImage(SvgNames.Error, ImagePaletteType.Error).ToPixbuf();

            this.connection = credentialConnection;

            // Each PopulateLocalized call fills a combo with the enum's values; the predicate
            // marks the value stored on the connection so it starts out selected.
            EnumHelper.PopulateLocalized<CyberArkDomainSearchMethod>(cbDomainSearchMethod, value => value == this.connection.Credentials.CyberArkDomainSearchMethod);
            EnumHelper.PopulateLocalized<CyberArkDomainField>(cbDomainField, value => value == this.connection.Credentials.CyberArkDomainField);
            EnumHelper.PopulateLocalized<CyberArkApiVersion>(this.cbVersion, value => value == this.connection.Credentials.CyberArkApiVersion);
            EnumHelper.PopulateLocalized<CyberArkAuthenticationMode>(this.cbAuthenticationMode, value => value == this.connection.Credentials.CyberArkAuthenticationMode);
            this.txtWebServiceURL.Text = this.connection.Credentials.CyberArkUrl;
            this.txtVirtualDirectory.Text = this.connection.Credentials.CyberArkVirtualDirectoryName;

            this.txtAccount.Text = this.connection.Credentials.CyberArkKeywords;
            // Loaded separately from the keywords so an account chosen earlier keeps its ID even
            // if the user never browses again.
            this.selectedAccountID = this.connection.Credentials.CyberArkAccountID;

            this.chkAppendRSACodeToPassword.Active = this.connection.Credentials.CyberArkAppendRSASecurIDCodeToPassword;
            this.chkAlwaysPromptWithList.Active = this.connection.Credentials.CyberArkAlwaysPromptWithList;
            this.chkAskForReason.Active = this.connection.Credentials.CyberArkAskForReason;
            this.chkAskForTicketNumber.Active = this.connection.Credentials.CyberArkAskForTicket;
            this.txtTicketingSystem.Text = this.connection.Credentials.CyberArkTicketingSystem;

            // The AAM credential list must be filled before the else branch below, because that
            // branch searches this store to restore the saved selection.
            foreach (var item in ConnectionManager.Connections.Where(conn => conn.ConnectionType == ConnectionType.CredentialEntry && conn.Credentials.CredentialType == CredentialResolverConnectionType.AdvancedAuthenticationManagement))
            {
                this.storeAuthenticationCredentials.AppendValues(item.Name, item);
            }

            // Every RSASecurID credential entry is listed. The row whose ID string matches the
            // stored ID becomes active. If none matches, the combo is left with no selection.
            foreach (var item in ConnectionManager.Connections.Where(conn => conn.ConnectionType == ConnectionType.CredentialEntry && conn.Credentials.CredentialType == CredentialResolverConnectionType.RSASecurID))
            {
                var activeIter = this.storeRSASecurID.AppendValues(item.Name, item);
                if (item.ID.ToString() == connection.Credentials.CyberArkRSASecurIDConnectionID)
                {
                    this.cbRSASecurID.SetActiveIter(activeIter);
                }
            }

            // The credential mode is not stored on the connection; it is worked out here. Manual
            // is chosen if use-my-account is set or a username or password is stored; otherwise
            // AAM. For example, a new connection with the flag off and an empty username and
            // password opens in AAM mode with no AAM entry selected.
            if (connection.Credentials.CyberArkUseMyAccountSettings || !string.IsNullOrEmpty(connection.Credentials.CyberArkUsername) || !string.IsNullOrEmpty(connection.Credentials.CyberArkPassword))
            {
                EnumHelper.PopulateLocalized<CyberArkAuthenticationCredentialMode>(this.cbAuthenticationCredentialMode, value => value == CyberArkAuthenticationCredentialMode.Manual);
                this.txtUsername.Text = connection.Credentials.CyberArkUsername;
                this.txtPassword.Password = connection.Credentials.CyberArkPassword;
                // The checkbox is ticked only if the setting is on and policy allows my-account
                // settings.
                this.chkUseMyAccount.Active = connection.Credentials.CyberArkUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings;
            }
            else
            {
                EnumHelper.PopulateLocalized<CyberArkAuthenticationCredentialMode>(this.cbAuthenticationCredentialMode, value => value == CyberArkAuthenticationCredentialMode.AdvancedAuthenticationManagement);

                // TreeModel.Foreach stops as soon as the callback returns true, so the first row
                // whose Connection ID matches the stored AAM ID is selected. Rows without a
                // Connection value are skipped.
                this.storeAuthenticationCredentials.Foreach((model, path, iter) =>
                {
                    if (!(model.GetValue(iter, COMBOBOX_COLUMN_VALUE) is Connection value))
                    {
                        return false;
                    }

                    if (value.ID.ToString() != connection.Credentials.CyberArkAAMConnectionID)
                    {
                        return false;
                    }

                    this.cbAuthenticationCredentials.SetActiveIter(iter);
                    return true;
                });
            }

            // When policy disables my-account settings, the checkbox is taken out of its grid.
            // Save and OnBrowseAccounts check the same policy, so a leftover Active state has no
            // effect.
            if (PolicyManager.Policy.DisableMyAccountSettings)
            {
                (this.chkUseMyAccount.Parent as Grid)?.Remove(this.chkUseMyAccount);
            }

            // Without a site-level or better registration, the warning grid is shown and the whole
            // settings notebook is made read-only; CanSave repeats this check.
            gridInvalidLicense.Visible = !RegistrationManager.IsSiteOrBetter(RegistrationManager.Serial);
            notebookSettings.Sensitive = RegistrationManager.IsSiteOrBetter(RegistrationManager.Serial);
        }

        /// <summary>
        /// Both helpers return the Connection in column 1 of the active row, or null when no row is
        /// active.
        /// </summary>
        private Connection AAMConnection => this.cbAuthenticationCredentials.GetActiveIter(out var iter) ? this.storeAuthenticationCredentials.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection : null;
        private Connection RSASecurIDConnection => this.cbRSASecurID.GetActiveIter(out var iter) ? this.storeRSASecurID.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection : null;

        /// <summary>
        /// Returns false without writing anything if CanSave fails. After that, fields are written
        /// in order, and a missing combo selection returns false partway through.
        /// </summary>
        public override bool Save()
        {
            // Uses the flag already stored on the connection, not the checkbox, and runs before
            // validation, so the stored safe name is cleared even if saving then fails.
            if (connection.Credentials.CyberArkAlwaysPromptWithList)
            {
                connection.Credentials.CyberArkSafeName = string.Empty;
            }

            if (!CanSave())
            {
                return false;
            }

            this.connection.Credentials.CyberArkUrl = this.txtWebServiceURL.Text;
            this.connection.Credentials.CyberArkVirtualDirectoryName = this.txtVirtualDirectory.Text;

            if (!this.cbVersion.GetActiveIter(out var iterVersion))
            {
                return false;
            }

            var version = (CyberArkApiVersion)this.storeVersion.GetValue(iterVersion, COMBOBOX_COLUMN_VALUE);
            this.connection.Credentials.CyberArkApiVersion = version;

            if (!this.cbAuthenticationMode.GetActiveIter(out var iterMode))
            {
                return false;
            }

            // Only the Classic API version uses the selected authentication mode; any other
            // version always saves Obscure. This matches OnCyberArkVersionChange, which hides the
            // mode rows when the version is not Classic.
            this.connection.Credentials.CyberArkAuthenticationMode = version == CyberArkApiVersion.Classic
                ? (CyberArkAuthenticationMode)this.storeAuthenticationMode.GetValue(iterMode, COMBOBOX_COLUMN_VALUE)
                : CyberArkAuthenticationMode.Obscure;

            if (!this.cbAuthenticationCredentialMode.GetActiveIter(out var iterCredentialMode))
            {
                return false;
            }

            if ((CyberArkAuthenticationCredentialMode)this.storeAuthenticationCredentialMode.GetValue(iterCredentialMode, COMBOBOX_COLUMN_VALUE) ==
                CyberArkAuthenticationCredentialMode.AdvancedAuthenticationManagement)
            {
                // AAM mode stores only the AAM entry's ID and blanks every manual-mode field, so
                // the constructor's rule above picks AAM again on the next load.
                this.connection.Credentials.CyberArkAAMConnectionID = this.AAMConnection?.ID.ToString() ?? string.Empty;
                this.connection.Credentials.CyberArkUseMyAccountSettings = false;
                this.connection.Credentials.CyberArkUsername = string.Empty;
                this.connection.Credentials.CyberArkPassword = string.Empty;
                this.connection.Credentials.CyberArkAppendRSASecurIDCodeToPassword = false;
                this.connection.Credentials.CyberArkRSASecurIDConnectionID = string.Empty;
            }
            else
            {
                // Manual mode does the reverse. Username and password are saved only while their
                // widgets are sensitive, so an entry that has been disabled saves as empty. The
                // AAM ID is cleared.
                this.connection.Credentials.CyberArkUseMyAccountSettings = this.chkUseMyAccount.Active && !PolicyManager.Policy.DisableMyAccountSettings;
                this.connection.Credentials.CyberArkUsername = this.txtUsername.Sensitive ? this.txtUsername.Text : string.Empty;
                this.connection.Credentials.CyberArkPassword = this.txtPassword.Sensitive ? this.txtPassword.Password : string.Empty;
                this.connection.Credentials.CyberArkAppendRSASecurIDCodeToPassword = this.chkAppendRSACodeToPassword.Sensitive && this.chkAppendRSACodeToPassword.Active;
                this.connection.Credentials.CyberArkRSASecurIDConnectionID = this.RSASecurIDConnection?.ID.ToString() ?? string.Empty;
                this.connection.Credentials.CyberArkAAMConnectionID = string.Empty;
            }

            // When the list is always shown at connect time, the fixed account text and ID are
            // both cleared rather than kept.
            this.connection.Credentials.CyberArkKeywords = this.chkAlwaysPromptWithList.Active ? string.Empty : this.txtAccount.Text;
            this.connection.Credentials.CyberArkAccountID = this.chkAlwaysPromptWithList.Active ? string.Empty : this.selectedAccountID;
            this.connection.Credentials.CyberArkAlwaysPromptWithList = this.chkAlwaysPromptWithList.Active;

            if (!this.cbDomainSearchMethod.GetActiveIter(out var iterDomainSearchMethod))
            {
                return false;
            }

            this.connection.Credentials.CyberArkDomainSearchMethod = (CyberArkDomainSearchMethod)this.storeDomainSearchMethod.GetValue(iterDomainSearchMethod, COMBOBOX_COLUMN_VALUE);

            if (!this.cbDomainField.GetActiveIter(out var iterDomainField))
            {
                return false;
            }

            this.connection.Credentials.CyberArkDomainField = (CyberArkDomainField)this.storeDomainField.GetValue(iterDomainField, COMBOBOX_COLUMN_VALUE);
            // The custom domain text is saved even when the Custom field is not selected.
            this.connection.Credentials.CyberArkDomainCustomField = this.txtCustomDomainField.Text;

            this.connection.Credentials.CyberArkAskForReason = this.chkAskForReason.Active;
            this.connection.Credentials.CyberArkAskForTicket = this.chkAskForTicketNumber.Active;
            // The ticketing system name is kept only while asking for a ticket number is enabled;
            // otherwise it saves as empty.
            this.connection.Credentials.CyberArkTicketingSystem = this.chkAskForTicketNumber.Active ? this.txtTicketingSystem.Text : string.Empty;
            return true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows its own message and
        /// returns false. Missing license, empty URL, missing AAM entry, empty username or
        /// password, missing RSA entry, missing account and missing custom domain field are each
        /// reported. A credential-mode combo with no selection fails without a message.
        /// </summary>
        private bool CanSave()
        {
            if (!RegistrationManager.IsSiteOrBetter(RegistrationManager.Serial))
            {
                UIManager.ShowWarningMessage(MsgResources.TheCyberArkIntegrationRequiresAtLeastASiteLicense);
                return false;
            }

            if (string.IsNullOrEmpty(this.txtWebServiceURL.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheUrlIsRequired);
                return false;
            }

            if (!this.cbAuthenticationCredentialMode.GetActiveIter(out var iterCredentialMode))
            {
                return false;
            }

            var mode = (CyberArkAuthenticationCredentialMode)this.storeAuthenticationCredentialMode.GetValue(iterCredentialMode, COMBOBOX_COLUMN_VALUE);

            if (mode == CyberArkAuthenticationCredentialMode.AdvancedAuthenticationManagement && this.AAMConnection == null)
            {
                UIManager.ShowErrorMessage(MsgResources.TheAAMCredentialIsRequired, null, null);
                return false;
            }

            // With use-my-account ticked, the username and password come from user settings
            // instead, so the entries are not checked.
            if (mode == CyberArkAuthenticationCredentialMode.Manual && !this.chkUseMyAccount.Active)
            {
                if (string.IsNullOrEmpty(this.txtUsername.Text))
                {
                    UIManager.ShowValidationMessage(MsgResources.TheUserNameIsRequired);
                    return false;
                }

                if (string.IsNullOrEmpty(this.txtPassword.Password))
                {
                    UIManager.ShowValidationMessage(MsgResources.ThePasswordIsRequired);
                    return false;
                }

                if (this.chkAppendRSACodeToPassword.Active && this.RSASecurIDConnection == null)
                {
                    UIManager.ShowValidationMessage(MsgResources.TheRSASecurIDCredentialIsRequired);
                    return false;
                }
            }

            // An account is needed only when the user won't be prompted with the list at connect
            // time.
            if (string.IsNullOrEmpty(this.txtAccount.Text) && !this.chkAlwaysPromptWithList.Active)
            {
                UIManager.ShowValidationMessage(MsgResources.AccountIsRequired);
                return false;
            }

            // Fails only if all of these hold: the custom text is empty, the search method is
            // DomainField, and the chosen field is Custom. If either combo has no selection, this
            // check passes.
            if (string.IsNullOrEmpty(this.txtCustomDomainField.Text)
                && this.cbDomainSearchMethod.GetActiveIter(out var iterDomainSearchMethod)
                && (CyberArkDomainSearchMethod)this.storeDomainSearchMethod.GetValue(iterDomainSearchMethod, COMBOBOX_COLUMN_VALUE) == CyberArkDomainSearchMethod.DomainField
                && this.cbDomainField.GetActiveIter(out var iterDomainField)
                && (CyberArkDomainField)this.storeDomainField.GetValue(iterDomainField, COMBOBOX_COLUMN_VALUE) == CyberArkDomainField.Custom)
            {
                UIManager.ShowValidationMessage(MsgResources.YouMustEnterACustomDomainField);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes credentials from one of three sources: the selected AAM entry's resolver, the
        /// user's my-account settings, or the username and password fields on this panel. It then
        /// logs in to the web service, lists the safes and opens the account picker. On OK it
        /// stores the picked account's name and ID in the view but does not save them. Any failure
        /// before login returns early.
        /// </summary>
        private void OnBrowseAccounts(object sender, EventArgs args)
        {
            string username;
            string password;

            if (!this.cbAuthenticationCredentialMode.GetActiveIter(out var iter))
            {
                return;
            }

            if ((CyberArkAuthenticationCredentialMode)this.storeAuthenticationCredentialMode.GetValue(iter, COMBOBOX_COLUMN_VALUE) == CyberArkAuthenticationCredentialMode.AdvancedAuthenticationManagement)
            {
                var aamConnection = this.AAMConnection;
                if (aamConnection == null)
                {
                    UIManager.ShowErrorMessage(MsgResources.TheAAMCredentialIsRequired, null, null);
                    return;
                }

                // The resolver for the AAM entry is run, and its UserName and Password become the
                // login credentials once Execute succeeds.
                var aamResolver = CredentialTypeManager.GetResolver(aamConnection.Credentials);
                if (aamResolver == null)
                {
                    LogManager.LogDebug("AAM CredentialResolver was null.");
                    return;
                }

                try
                {
                    // Execute returning false ends the browse without any message.
                    if (!aamResolver.Execute(aamConnection, null))
                    {
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // A UserCancelConnectionException is taken as a deliberate cancel and not
                    // logged; any other exception is logged at debug level. The browse ends in
                    // both cases.
                    if (!(exception is UserCancelConnectionException))
                    {
                        LogManager.LogDebug(exception, false, true);
                    }

                    return;
                }

                username = aamResolver.UserName;
                password = aamResolver.Password;
            }
            else if (this.chkUseMyAccount.Active && !PolicyManager.Policy.DisableMyAccountSettings)
            {
                // If no username is stored in user settings, the my-account settings dialog opens
                // first; closing it with a false result ends the browse.
                if (string.IsNullOrEmpty(DataSourceManager.UserSettings.CyberArkUsername))
                {
                    if (!UIService.ShowCyberArkMyAccountSettings())
                    {
                        return;
                    }
                }

                username = DataSourceManager.UserSettings.CyberArkUsername;
                password = DataSourceManager.UserSettings.CyberArkPassword;

                // With the append option on, the RSA resolver's Password is added to the end of
                // the stored password. For example, "secret" plus "123456" gives "secret123456".
                if (DataSourceManager.UserSettings.CyberArkAppendRSASecurIDCodeToPassword && !string.IsNullOrEmpty(DataSourceManager.UserSettings.CyberArkRSASecurIDConnectionID))
                {
                    // The RSA entry is looked up by its stored ID string; if no connection
                    // matches, an error is shown and the browse ends.
                    var rsaConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(DataSourceManager.UserSettings.CyberArkRSASecurIDConnectionID);
                    if (rsaConnection == null)
                    {
                        UIManager.ShowErrorMessage(MsgResources.TheRSASecurIDCredentialIsRequired, null, null);
                        return;
                    }

                    var rsaResolver = CredentialTypeManager.GetResolver(rsaConnection.Credentials);
                    if (rsaResolver == null)
                    {
                        LogManager.LogDebug("RSA CredentialResolver was null.");
                        return;
                    }

                    try
                    {
                        if (!rsaResolver.Execute(rsaConnection, null))
                        {
                            return;
                        }
                        password += rsaResolver.Password;
                    }
                    catch (Exception exception)
                    {
                        if (!(exception is UserCancelConnectionException))
                        {
                            LogManager.LogDebug(exception, false, true);
                        }

                        return;
                    }
                }
            }
            else
            {
                username = this.txtUsername.Text;
                password = this.txtPassword.Password;

                // Same append step as above, but using the RSA entry selected on this panel. If no
                // RSA entry is selected, the password is used as typed.
                if (this.chkAppendRSACodeToPassword.Active)
                {
                    if (!string.IsNullOrEmpty(this.RSASecurIDConnection?.ID.ToString()))
                    {
                        var rsaConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(this.RSASecurIDConnection?.ID.ToString());
                        if (rsaConnection == null)
                        {
                            UIManager.ShowErrorMessage(MsgResources.TheRSASecurIDCredentialIsRequired, null, null);
                            return;
                        }

                        var rsaResolver = CredentialTypeManager.GetResolver(rsaConnection.Credentials);
                        if (rsaResolver == null)
                        {
                            LogManager.LogDebug("RSA CredentialResolver was null.");
                            return;
                        }

                        try
                        {
                            if (!rsaResolver.Execute(rsaConnection, null))
                            {
                                return;
                            }
                            password += rsaResolver.Password;
                        }
                        catch (Exception exception)
                        {
                            if (!(exception is UserCancelConnectionException))
                            {
                                LogManager.LogDebug(exception, false, true);
                            }
                            return;
                        }
                    }
                }
            }

            // An empty virtual directory falls back to the application ID "PasswordVault"; the
            // same value is used for login, listing safes, the picker and logoff.
            var applicationId = !string.IsNullOrEmpty(this.txtVirtualDirectory.Text) ? this.txtVirtualDirectory.Text : "PasswordVault";

            if (!this.cbVersion.GetActiveIter(out var iterVersion))
            {
                return;
            }

            if (!this.cbAuthenticationMode.GetActiveIter(out var iterMode))
            {
                return;
            }

            var version = (CyberArkApiVersion)this.storeVersion.GetValue(iterVersion, COMBOBOX_COLUMN_VALUE);
            // Works out the authentication mode by the same rule as Save, so browsing logs in the
            // way the saved settings would.
            var authenticationMode = version == CyberArkApiVersion.Classic
                ? (CyberArkAuthenticationMode)this.storeAuthenticationMode.GetValue(iterMode, COMBOBOX_COLUMN_VALUE)
                : CyberArkAuthenticationMode.Obscure;

            // Starts as null so the outer finally logs off only after Login has returned a value.
            string logonId = null;
            try
            {
                logonId = CyberArkManager.Login(this.txtWebServiceURL.Text, applicationId, version, authenticationMode, username, password);
                if (string.IsNullOrEmpty(logonId))
                {
                    UIManager.ShowErrorMessage(MsgResources.CyberArkUnableToConnectToServer, null, null);
                    return;
                }

                var safes = CyberArkManager.GetSafes(this.txtWebServiceURL.Text, applicationId, logonId);
                // A null or empty safe list is reported as no safe found, and the picker is not
                // opened.
                if (safes == null || safes.Length < 1)
                {
                    UIManager.ShowErrorMessage(MsgResources.CyberArkNoSafeCouldBeFound, null, null);
                    return;
                }

                var selectWindow = new SelectCyberArkAccountWindow(safes, this.txtWebServiceURL.Text, applicationId, logonId);
                try
                {
                    // Only an OK response updates the account. The window is destroyed in the
                    // finally block whether or not the user picked one.
                    if (selectWindow.Run() != (int)ResponseType.Ok)
                    {
                        return;
                    }

                    this.txtAccount.Text = selectWindow.SelectedAccount.Name;
                    this.selectedAccountID = selectWindow.SelectedAccount.ID;
                }
                finally
                {
                    selectWindow.Destroy();
                }
            }
            finally
            {
                // Logoff runs on every path after Login returns, including a cancelled picker and
                // an exception from GetSafes.
                if (logonId != null)
                {
                    CyberArkManager.Logoff(this.txtWebServiceURL.Text, applicationId, version, logonId);
                }
            }
        }

        /// <summary>
        /// Opens the license help page with xdg-open. If the launch fails, the error is logged and
        /// the address is added to the end of the error message shown to the user.
        /// </summary>
        private void OnInvalidLicenseHelp(object sender, EventArgs args)
        {
            var url = @"https://help.example/Redirection/cyberark-license";
            try
            {
                System.Diagnostics.Process.Start("xdg-open", url);
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception, true);
                UIManager.ShowErrorMessage(MsgResources.UnableToOpenTheUrl + url, null, null);
            }
        }

        /// <summary>
        /// An empty result, such as closing the generator without choosing, leaves the current
        /// password unchanged.
        /// </summary>
        private void OnShowPasswordGenerator(object sender, EventArgs e)
        {
            var pass = UIManager.ShowPasswordGenerator(withSelectButton: true);

            if (string.IsNullOrEmpty(pass))
            {
                return;
            }

            this.txtPassword.Password = pass;
        }

        /// <summary>
        /// The domain field combo can be used only when the search method is DomainField. The
        /// custom text entry is shown only when that method is paired with the Custom field.
        /// </summary>
        private void OnDomainSearchMethodChange(object sender, EventArgs e)
        {
            if (!this.cbDomainSearchMethod.GetActiveIter(out var iterDomainSearchMethod))
            {
                return;
            }

            var domainSearchMethod = (CyberArkDomainSearchMethod)this.storeDomainSearchMethod.GetValue(iterDomainSearchMethod, COMBOBOX_COLUMN_VALUE);
            this.cbDomainField.Sensitive = domainSearchMethod == CyberArkDomainSearchMethod.DomainField;

            if (!this.cbDomainField.GetActiveIter(out var iterDomainField))
            {
                return;
            }

            var domainField = (CyberArkDomainField)this.storeDomainField.GetValue(iterDomainField, COMBOBOX_COLUMN_VALUE);
            this.txtCustomDomainField.Visible = domainSearchMethod == CyberArkDomainSearchMethod.DomainField && domainField == CyberArkDomainField.Custom;
        }

        private void OnDomainFieldChange(object sender, EventArgs e)
        {
            if (!this.cbDomainField.GetActiveIter(out var iterDomainField))
            {
                return;
            }

            // Visibility here depends only on the field being Custom.
            this.txtCustomDomainField.Visible = (CyberArkDomainField)this.storeDomainField.GetValue(iterDomainField, COMBOBOX_COLUMN_VALUE) == CyberArkDomainField.Custom;
        }

        private void OnAppendRSASecurIDToggle(object sender, EventArgs e)
        {
            this.cbRSASecurID.Sensitive = this.chkAppendRSACodeToPassword.Active;
        }

        private void OnAlwaysPromptListToggle(object sender, EventArgs e)
        {
            // The chained assignment gives the browse button and the account entry the same
            // sensitivity; both are disabled while the list is always shown at connect time.
            this.butBrowseAccounts.Sensitive = this.txtAccount.Sensitive = !this.chkAlwaysPromptWithList.Active;
        }

        private void OnAskForTicketNumberToggle(object sender, EventArgs e)
        {
            this.txtTicketingSystem.Sensitive = this.chkAskForTicketNumber.Active;
        }

        /// <summary>
        /// Size groups are used here as named sets of rows, so a whole block of the form can be
        /// shown, hidden or disabled by running the action on each widget in the group.
        /// </summary>
        private static void ForeachWidgetTable(Action<Widget> action, SizeGroup sizeGroup)
        {
            foreach (var widget in sizeGroup.Widgets)
            {
                action(widget);
            }
        }

        private void OnUseMyAccountToggle(object sender, EventArgs e)
        {
            // Ticking use-my-account disables every widget in the manual-credentials group; Save
            // then writes empty values for any username or password entry that is insensitive.
            ForeachWidgetTable(_widget => _widget.Sensitive = !this.chkUseMyAccount.Active, this.sgCustom);
        }

        private void OnCredentialModeChange(object sender, EventArgs e)
        {
            if (!this.cbAuthenticationCredentialMode.GetActiveIter(out var iter))
            {
                return;
            }

            // AAM mode shows the account-settings group and Manual mode shows the
            // manual-credentials group; each group is hidden when the other mode is selected.
            ForeachWidgetTable(widget => widget.Visible = (CyberArkAuthenticationCredentialMode)this.storeAuthenticationCredentialMode.GetValue(iter, COMBOBOX_COLUMN_VALUE) == CyberArkAuthenticationCredentialMode.AdvancedAuthenticationManagement, this.sgAccountSettings);
            ForeachWidgetTable(widget => widget.Visible = (CyberArkAuthenticationCredentialMode)this.storeAuthenticationCredentialMode.GetValue(iter, COMBOBOX_COLUMN_VALUE) == CyberArkAuthenticationCredentialMode.Manual, this.sgCustom);
        }

        private void OnCyberArkVersionChange(object sender, EventArgs e)
        {
            if (!this.cbVersion.GetActiveIter(out var iter))
            {
                return;
            }

            // The authentication-mode rows are visible only for the Classic API version, matching
            // the forced Obscure mode in Save and OnBrowseAccounts.
            ForeachWidgetTable(widget => widget.Visible = (CyberArkApiVersion)this.storeVersion.GetValue(iter, COMBOBOX_COLUMN_VALUE) == CyberArkApiVersion.Classic, this.sgAuthenticationMode);
        }
    }
}
