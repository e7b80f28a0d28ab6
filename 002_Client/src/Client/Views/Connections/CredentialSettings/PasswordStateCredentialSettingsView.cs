/*
 * Edits the Passwordstate credential settings of one Connection in a GTK form built from a
 * Builder. LoadSettings copies the connection's credentials into the widgets and into private
 * fields that remember the chosen password list and password by name and ID. Save writes these
 * values back once ValidateSettings passes. The Credentials property builds a separate
 * CredentialsConnection from the current form, and the browse, refresh, validate and key-check
 * handlers pass it to PasswordstateReader or to the selection windows. SetPasswordList and
 * SetPassword update the remembered selection together with its text boxes and image, using -1 as
 * the ID for nothing chosen, while the toggle and combo handlers keep widget sensitivity and
 * visibility in step with the form.
 */
using Client.Helpers;
using Client.Windows.Select;
using Core;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using Image = Gtk.Image;

namespace Client.Views.Connections.CredentialSettings
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Registered through the attribute as the editor for the Passwordstate credential resolver
    /// descriptor.
    /// </summary>
    [EditorForTypeDescriptor(typeof(PasswordstateCredentialResolverConnectionTypeDescriptor))]
    public class PasswordStateCredentialSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// These widget fields are filled by builder.Autoconnect in the private constructor from
        /// builder objects of the same name, so they are set before LoadSettings runs.
        /// </summary>
        [Builder.Object] private readonly Button butRefreshPassword;
        [Builder.Object] private readonly Button butSelectPassword;
        [Builder.Object] private readonly Button butSelectPasswordList;
        [Builder.Object] private readonly Button butRefreshPasswordList;
        [Builder.Object] private readonly ComboBox cbAPIMode;
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly CheckButton chkUseDefaultCreds;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptList;
        [Builder.Object] private readonly Entry txtWebURL;
        [Builder.Object] private readonly Entry txtAPIKey;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtPasswordList;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Grid gridAPIKey;
        [Builder.Object] private readonly Grid gridIntegrated;
        [Builder.Object] private readonly Image imgPasswordList;
        [Builder.Object] private readonly SizeGroup groupWinLogon;
        [Builder.Object] private readonly SizeGroup groupAPIKey;
        [Builder.Object] private readonly SizeGroup groupMyAccount;
        [Builder.Object] private readonly SpinButton sbPort;
        [Builder.Object] private readonly Stack stackAPIMode;

        /// <summary>
        /// Index of the cbAPIMode model column that holds the PasswordStateApiMode value read by
        /// Credentials, Save, ValidateSettings and OnAPIModeChanged.
        /// </summary>
        private const int COLUMN_APIMODE_VALUE = 1;

        /// <summary>
        /// Wraps the raw txtWindowsPassword entry and is read and written through its Password
        /// property, not through Text.
        /// </summary>
        private readonly Client.Views.Controls.PasswordEntry txtWindowsPassword;
        private readonly Connection connection;
        /// <summary>
        /// Image shown beside the list name; it is null while no list is chosen.
        /// </summary>
        private IImage passwordListImage;
        /// <summary>
        /// Credentials used for the last API key type check; their key, URL and port decide whether
        /// the cached answer in lastKeyCheckValue is reused.
        /// </summary>
        private CredentialsConnection lastKeyCheckCredential;
        /// <summary>
        /// The remembered Passwordstate selection starts here; an ID of -1 means that no list or
        /// password is chosen.
        /// </summary>
        private String passwordstatePasswordListName;
        private int passwordstatePasswordListID;
        private String passwordstatePasswordName;
        private int passwordstatePasswordID;

        public PasswordStateCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
            
        }

        /// <summary>
        /// Answer of the last key type check; it starts true and falls back to true whenever the
        /// check throws.
        /// </summary>
        private bool lastKeyCheckValue = true;

        /// <summary>
        /// Autoconnect must run first so the widget fields and signal handlers are bound before
        /// anything touches them. The visibility button is attached to butWindowsPassword, the
        /// PasswordEntry wraps txtWindowsPassword with that button, and LoadSettings fills the
        /// bound widgets last.
        /// </summary>
        private PasswordStateCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butWindowsPassword"));
            txtWindowsPassword = new Controls.PasswordEntry(builder.GetRawOwnedObject("txtWindowsPassword"), builder.GetObject("butWindowsPassword") as Button){ TouchConnection = this.connection };

            LoadSettings();
        }

        /// <summary>
        /// Base64 custom image of the chosen list, carried from LoadSettings or SetPasswordList
        /// through to Save.
        /// </summary>
        private string Base64Image { get; set; }
        /// <summary>
        /// Builds a new CredentialsConnection from the form without writing to
        /// connection.Credentials, so readers and selection windows work with unsaved edits;
        /// returns null when no API mode row is active.
        /// </summary>
        private CredentialsConnection Credentials
        {
            get
            {
                var credentials = new CredentialsConnection();
                if (!cbAPIMode.GetActiveIter(out var iter))
                    return null;

                credentials.PasswordstateAPIMode = (PasswordStateApiMode)cbAPIMode.Model.GetValue(iter, COLUMN_APIMODE_VALUE);
                credentials.PasswordstatePort = sbPort.ValueAsInt;
                credentials.PasswordstateWebUrl = txtWebURL.Text;
                credentials.PasswordstateAPIKey = txtAPIKey.Text;
                credentials.PasswordstateUsername = txtUsername.Text;
                credentials.PasswordstateDomain = txtDomain.Text;
                credentials.PasswordstatePassword = txtWindowsPassword.Password;

                credentials.PasswordstatePasswordListName = passwordstatePasswordListName;
                credentials.PasswordstatePasswordListID = passwordstatePasswordListID;
                credentials.PasswordstatePasswordName = passwordstatePasswordName;
                credentials.PasswordstatePasswordID = passwordstatePasswordID;
                credentials.PasswordstatePasswordListName = !chkAlwaysPromptList.Active ? txtPasswordList.Text : string.Empty;
                credentials.PasswordstatePasswordName = !chkAlwaysPromptList.Active ? txtPassword.Text : string.Empty;
                credentials.PasswordStateUseDefaultCredentials = chkUseDefaultCreds.Active;
                credentials.PasswordstateUseMyAccountSettings = chkUseMyAccount.Active;
                credentials.PromptForCredential = chkAlwaysPromptList.Active;

                return credentials;
            }
        }

        private string Url
        {
            get
            {
                try
                {
                    var url = $"{txtWebURL.Text}:{sbPort.ValueAsInt}";
                    Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var uri);
                    return url;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns false without changing the connection when validation fails or no API mode row
        /// is active; otherwise it copies the form into connection.Credentials and returns true.
        /// </summary>
        public override bool Save()
        {
            if (!ValidateSettings())
                return false;

            if (!cbAPIMode.GetActiveIter(out var iter))
                return false;

            connection.Credentials.PasswordstateAPIMode = (PasswordStateApiMode)cbAPIMode.Model.GetValue(iter, COLUMN_APIMODE_VALUE);
            connection.Credentials.PasswordstatePort = sbPort.ValueAsInt;
            connection.Credentials.PasswordstateWebUrl = txtWebURL.Text;
            connection.Credentials.PasswordstateAPIKey = txtAPIKey.Text;
            connection.Credentials.PasswordstateUsername = txtUsername.Text;
            connection.Credentials.PasswordstateDomain = txtDomain.Text;
            connection.Credentials.PasswordstatePassword = txtWindowsPassword.Password;

            // Resetting both selections first sets the remembered IDs to -1 and the names to
            // empty, so those are the values written below while prompting is on.
            if (chkAlwaysPromptList.Active)
            {
                SetPassword(null);
                SetPasswordList(null);
            }

            connection.Credentials.PasswordstatePasswordListName = !chkAlwaysPromptList.Active ? txtPasswordList.Text : string.Empty;
            connection.Credentials.PasswordstatePasswordName = !chkAlwaysPromptList.Active ? txtPassword.Text : string.Empty;
            connection.Credentials.PasswordStateUseDefaultCredentials = chkUseDefaultCreds.Active;
            connection.Credentials.PasswordstateUseMyAccountSettings = chkUseMyAccount.Active;
            connection.Credentials.PromptForCredential = chkAlwaysPromptList.Active;

            connection.Credentials.PasswordstatePasswordListName = passwordstatePasswordListName;
            connection.Credentials.PasswordstatePasswordListID = passwordstatePasswordListID;
            connection.Credentials.PasswordstatePasswordName = passwordstatePasswordName;
            connection.Credentials.PasswordstatePasswordID = passwordstatePasswordID;

            // Save always writes the image kept in Base64Image, which is the loaded value, the one
            // from the last list picked, or none after the list is cleared.
            connection.Credentials.PasswordstatePasswordListCustomImage = Base64Image;
            return true;
        }

        /// <summary>
        /// Fills the widgets and the remembered selection from connection.Credentials. The API mode
        /// combo is populated last, with the row equal to the saved mode selected.
        /// </summary>
        private void LoadSettings()
        {
            sbPort.Value = connection.Credentials.PasswordstatePort;
            txtWebURL.Text = connection.Credentials.PasswordstateWebUrl;
            txtAPIKey.Text = connection.Credentials.PasswordstateAPIKey;
            txtUsername.Text = connection.Credentials.PasswordstateUsername;
            txtDomain.Text = connection.Credentials.PasswordstateDomain;
            txtWindowsPassword.Password = connection.Credentials.PasswordstatePassword;
            txtPasswordList.Text = connection.Credentials.PasswordstatePasswordListName;
            txtPassword.Text = connection.Credentials.PasswordstatePasswordName;
            chkUseDefaultCreds.Active = connection.Credentials.PasswordStateUseDefaultCredentials;
            chkUseMyAccount.Active = connection.Credentials.PasswordstateUseMyAccountSettings;
            chkAlwaysPromptList.Active = connection.Credentials.PromptForCredential;

            passwordstatePasswordListName = connection.Credentials.PasswordstatePasswordListName;
            passwordstatePasswordListID = connection.Credentials.PasswordstatePasswordListID;
            passwordstatePasswordName = connection.Credentials.PasswordstatePasswordName;
            passwordstatePasswordID = connection.Credentials.PasswordstatePasswordID;

            Base64Image = connection.Credentials.PasswordstatePasswordListCustomImage;

            // A list ID of -1 means no list is stored, so the image is hidden; otherwise the
            // stored Base64 image is converted and shown.
            if (connection.Credentials.PasswordstatePasswordListID == -1)
            {
                passwordListImage = null;
                imgPasswordList.Visible = false;
            }

            else
            {
                passwordListImage = RDMPasswordList.ConvertImage(connection.Credentials.PasswordstatePasswordListCustomImage);
                imgPasswordList.Pixbuf = passwordListImage.ToPixbuf();
                imgPasswordList.Visible = true;
            }

            EnumHelper.PopulateLocalized<PasswordStateApiMode>(cbAPIMode, (apiMode) => apiMode == connection.Credentials.PasswordstateAPIMode);
        }

        private void OnShowPasswordGenerator(object sender, EventArgs args)
        {
            // A null result from the generator keeps the current password.
            txtWindowsPassword.Password = UIManager.ShowPasswordGenerator(true) ?? txtWindowsPassword.Password;
        }

        /// <summary>
        /// Stores the chosen password; null or an ID of -1 resets the ID to -1 and blanks the name
        /// and the text box.
        /// </summary>
        private void SetPassword(RDMPassword password)
        {
            if (password == null || password.PasswordID == -1)
            {
                passwordstatePasswordID = -1;
                passwordstatePasswordName = string.Empty;
                txtPassword.Text = string.Empty;
                return;
            }

            passwordstatePasswordID = password.PasswordID;
            passwordstatePasswordName = password.ToString();
            txtPassword.Text = password.ToString();
        }

        /// <summary>
        /// Null clears the list, its image and the password. Otherwise the password survives only
        /// if the same list is picked again: with list 5 stored, picking list 7 resets the password
        /// ID to -1, while picking 5 again keeps it. A list with a real ID then sets the remembered
        /// name and ID, Base64Image, the shown image and, directly, the custom image in
        /// connection.Credentials.
        /// </summary>
        private void SetPasswordList(RDMPasswordList passwordList)
        {
            if (passwordList == null)
            {
                passwordstatePasswordListID = -1;
                passwordstatePasswordListName = string.Empty;
                passwordListImage = null;
                passwordstatePasswordID = -1;
                passwordstatePasswordName = string.Empty;
                txtPasswordList.Text = string.Empty;
                imgPasswordList.Pixbuf = null;
                imgPasswordList.Visible = false;
                return;
            }

            if (passwordstatePasswordListID != passwordList.PasswordListID || passwordList.PasswordListID == -1)
            {
                passwordstatePasswordID = -1;
                passwordstatePasswordName = string.Empty;
            }

            passwordstatePasswordListID = -1;
            passwordstatePasswordListName = string.Empty;
            passwordListImage = null;

            if (passwordList.PasswordListID != -1)
            {
                passwordstatePasswordListID = passwordList.PasswordListID;
                passwordstatePasswordListName = passwordList.ToString();
                connection.Credentials.PasswordstatePasswordListCustomImage = passwordList.CustomImage;
                Base64Image = passwordList.CustomImage;
                passwordListImage = passwordList.Image;
                txtPasswordList.Text = passwordList.ToString();
                imgPasswordList.Pixbuf = passwordListImage.ToPixbuf();
                imgPasswordList.Visible = true;
            }
        }

        /// <summary>
        /// Reports whether the API key is a password-list key, asking the server through
        /// PasswordstateReader only when the key, URL or port changed since the last check.
        /// </summary>
        private bool VerifyIsPasswordListKey()
        {
            try
            {
                // The cache key compares the form values, and the check itself below uses the
                // credentials built from the current form.
                if (lastKeyCheckCredential != null
                    && lastKeyCheckCredential.PasswordstateAPIKey == txtAPIKey.Text
                    && lastKeyCheckCredential.PasswordstateWebUrl == txtWebURL.Text
                    && lastKeyCheckCredential.PasswordstatePort == sbPort.ValueAsInt)
                {
                    return lastKeyCheckValue;
                }
                lastKeyCheckCredential = Credentials;
                var apiKeyType = new PasswordstateReader(lastKeyCheckCredential).GetRDMAPIKeyType();
                lastKeyCheckValue = apiKeyType.IsPasswordListKey;
                return lastKeyCheckValue;
            }
            catch
            {
                lastKeyCheckValue = true;
                return true;
            }
        }

        /// <summary>
        /// Url is empty only when building it threw, because it always holds at least the colon and
        /// the port; the API authentication page is opened under it.
        /// </summary>
        private void OnButApiKeyHelp(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(Url))
                return;

            WebBrowserService.OpenBrowser(Url + "/api/#Authentication");
        }

        /// <summary>
        /// Opens the list picker with the current form credentials. Reject clears the list, Ok
        /// applies the pick, and any other response leaves the selection as it was; the window is
        /// destroyed after each run.
        /// </summary>
        private void OnButBrowsePasswordLists(object sender, EventArgs args)
        {
            if (!ValidateSettings())
                return;

            var window = new SelectPasswordstatePasswordListEntryWindow(Credentials);
            var response = (ResponseType)window.Run();
            if (response == ResponseType.Reject)
                SetPasswordList(null);
            else if (response == ResponseType.Ok)
                SetPasswordList(window.CurrentPasswordList);
            window.Destroy();
        }

        /// <summary>
        /// Works like the list picker: Reject clears the password, Ok applies the pick, and other
        /// responses keep the current one.
        /// </summary>
        private void butBrowsePasswordsClick(object sender, EventArgs args)
        {
            if (!ValidateSettings())
                return;

            var window = new SelectPasswordstatePasswordEntryWindow(Credentials);
            var response = (ResponseType)window.Run();
            if (response == ResponseType.Reject)
                SetPassword(null);
            else if (response == ResponseType.Ok)
                SetPassword(window.CurrentPassword);
            window.Destroy();
        }

        /// <summary>
        /// While a list is prompted for each time, the list and password boxes and their select and
        /// refresh buttons are disabled.
        /// </summary>
        private void OnPromptWithListChanged(object sender, EventArgs args)
        {
            butSelectPassword.Sensitive = butSelectPasswordList.Sensitive = butRefreshPasswordList.Sensitive = butRefreshPassword.Sensitive = txtPasswordList.Sensitive = txtPassword.Sensitive = !chkAlwaysPromptList.Active;
        }

        /// <summary>
        /// The server URL is always required. The API key is required only when the active mode is
        /// ApiKey, and that check is skipped when no mode row is active.
        /// </summary>
        private bool ValidateSettings()
        {
            if (string.IsNullOrEmpty(txtWebURL.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(txtAPIKey.Text) && cbAPIMode.GetActiveIter(out var iter) && (PasswordStateApiMode)cbAPIMode.Model.GetValue(iter, COLUMN_APIMODE_VALUE) == PasswordStateApiMode.ApiKey)
            {
                UIService.ShowErrorMessage(MsgResources.PasswordstateApiKeyIsRequired);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignored while prompting is on; otherwise it clears only the password and keeps the list.
        /// </summary>
        private void OnButClearPassword(object sender, EventArgs args)
        {
            if (chkAlwaysPromptList.Active)
                return;

            passwordstatePasswordName = string.Empty;
            passwordstatePasswordID = -1;
            txtPassword.Text = string.Empty;
        }

        /// <summary>
        /// Refused when the key is a password-list key or prompting is on. Otherwise it clears the
        /// list, the password and Base64Image, so Save then writes no image.
        /// </summary>
        private void OnButClearPasswordList(object sender, EventArgs args)
        {
            if (VerifyIsPasswordListKey() || chkAlwaysPromptList.Active)
                return;

            passwordstatePasswordListName = string.Empty;
            passwordstatePasswordListID = -1;
            passwordstatePasswordName = string.Empty;
            passwordstatePasswordID = -1;
            SetPasswordList(null);
            SetPassword(null);
            Base64Image = null;
        }

        private void OnButOpenWebsite(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(Url))
                return;

            WebBrowserService.OpenBrowser(Url);
        }

        /// <summary>
        /// Reloads the stored list by its ID from the server; the answer goes through
        /// SetPasswordList, so a null answer clears both the list and the password.
        /// </summary>
        private void OnButRefreshPasswordLists(object sender, EventArgs args)
        {
            if (!ValidateSettings())
                return;

            var reader = new PasswordstateReader(Credentials);
            SetPasswordList(reader.GetPasswordList(passwordstatePasswordListID));
        }

        /// <summary>
        /// Reloads the stored password by its ID; a null answer or an ID of -1 clears it through
        /// SetPassword.
        /// </summary>
        private void OnButRefreshPasswords(object sender, EventArgs args)
        {
            if (!ValidateSettings())
                return;

            var reader = new PasswordstateReader(Credentials);
            SetPassword(reader.GetPassword(passwordstatePasswordID));
        }

        /// <summary>
        /// Checks the form credentials against the server; if the check fails and LastError is
        /// null, nothing is shown.
        /// </summary>
        private void OnButValidate(object sender, EventArgs args)
        {
            if (!ValidateSettings())
                return;

            var reader = new PasswordstateReader(Credentials);
            if (reader.Validate())
            {
                UIService.ShowMessage(MsgResources.ValidationSuccessful);
            }
            else
            {
                if (reader.LastError == null)
                    return;

                UIService.ShowErrorMessage(reader.LastError.Message);
            }
        }

        /// <summary>
        /// Widgets in groupMyAccount stay editable only while neither default credentials nor my
        /// account settings are used.
        /// </summary>
        private void OnMyAccountToggle(object sender, EventArgs args)
        {
            foreach (var widget in groupMyAccount.Widgets)
                widget.Sensitive = !chkUseDefaultCreds.Active && !chkUseMyAccount.Active;
        }

        /// <summary>
        /// WinLogon shows the WinLogon widgets and gridIntegrated, and every other mode shows the
        /// API key widgets and gridAPIKey. Nothing changes while no row is active.
        /// </summary>
        private void OnAPIModeChanged(object sender, EventArgs args)
        {
            if (!cbAPIMode.GetActiveIter(out var iter))
                return;

            var isWinLogon = (PasswordStateApiMode)cbAPIMode.Model.GetValue(iter, COLUMN_APIMODE_VALUE) == PasswordStateApiMode.WinLogon;
            groupWinLogon.Widgets.ForEach(widget => widget.Visible = isWinLogon);
            groupAPIKey.Widgets.ForEach(widget => widget.Visible = !isWinLogon);
            stackAPIMode.SetVisibleChildFull(isWinLogon ? "gridIntegrated" : "gridAPIKey", StackTransitionType.None);
        }
    }
}
