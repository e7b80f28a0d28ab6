/*
 * Edits the PMPro credential fields of a Connection in a GTK form: the constructor wires the
 * builder widgets and calls LoadSettings, which copies mConnection.Credentials into the controls
 * and fills the user combo from PMProManager. Browse and Refresh first validate through
 * CanSaveFromControls and swap in this workstation's token for the chosen user. They then pass a
 * throwaway CredentialsConnection built from the controls to a selection dialog or to
 * PMProManager. Resource and account IDs live in fields rather than widgets, and they are blanked
 * whenever the chosen user changes. Save runs full validation, blanks resource and account when
 * prompting is on, and only then writes every value back to the connection.
 */
#nullable enable

using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    [EditorForTypeDescriptor(typeof(PMProCredentialResolverConnectionTypeDescriptor))]
    public class PMProCredentialSettingsView: BaseConnectionSettingsView
    {
        /// <summary>
        /// Model column holding the PMProToken object itself; column 0 holds the displayed user
        /// name, as appended in LoadCbUsername.
        /// </summary>
        private const int COLUMN_USERNAME_VALUE = 1;
        [Builder.Object] private readonly Button butBrowseResource;
        [Builder.Object] private readonly Button butRefresh;
        [Builder.Object] private readonly CheckButton chkPromptList;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptMyAccountSettingsList;
        [Builder.Object] private readonly ComboBox cbUsername;
        [Builder.Object] private readonly Entry txtServiceURL;
        [Builder.Object] private readonly Entry txtResource;
        [Builder.Object] private readonly Entry txtAccount;
        [Builder.Object] private readonly Entry txtDomainOverride;
        [Builder.Object] private readonly SizeGroup sgAlwaysPromptList;
        [Builder.Object] private readonly SizeGroup sgAlwaysPromptMyAccount;
        [Builder.Object] private readonly SpinButton sbPort;
        private readonly Connection mConnection;

        /// <summary>
        /// IDs of the picked resource and account; no widget shows them, so OnBrowse sets them,
        /// OnRefresh, OnSelectedTokenChanged and Save blank them, and Save persists them.
        /// </summary>
        private string mPMProAccountID =string.Empty;
        private string mPMProResourceID = string.Empty;
        /// <summary>
        /// Loaded from the stored credentials, then replaced by ResolveLocalAuthToken with the
        /// local token of the selected user.
        /// </summary>
        private string mPMProAuthToken;

        private PMProToken[] mAvailiablePmProTokens;

        public PMProCredentialSettingsView(Connection connection): this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private PMProCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the [Builder.Object] fields, so it must run before LoadSettings
            // touches any widget.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            mConnection = connection;

            LoadSettings();
        }

        /// <summary>
        /// Builds a fresh object from the current controls on every read, so lookups can use
        /// unsaved edits without changing mConnection before Save.
        /// </summary>
        private CredentialsConnection Credentials => new CredentialsConnection
        {
            PMProPort = sbPort.ValueAsInt,
            PMProAccountName = txtAccount.Text,
            PMProAuthToken = mPMProAuthToken,
            PMProDomainOverride = txtDomainOverride.Text,
            PMProResourceName = txtResource.Text,
            PMProWebUrl = txtServiceURL.Text,
            PMProAccountID = mPMProAccountID,
            PMProResourceID = mPMProResourceID,
            PMProUseMyAccountSettings = chkAlwaysPromptMyAccountSettingsList.Active,
            PromptForCredential = chkPromptList.Active,
        };

        private string? CurrentToken
        {
            get
            {
                // No active row gives null; otherwise the Token of the PMProToken in column 1, or
                // null if that cell holds some other type.
                if (!cbUsername.GetActiveIter(out var iter))
                {
                    return null;
                }

                return (cbUsername.Model.GetValue(iter, COLUMN_USERNAME_VALUE) as PMProToken)?.Token;
            }
        }

        public override bool Save()
        {
            // Full check (partial false): unless prompting is on, resource and account IDs must
            // already be picked.
            if (!CanSaveFromControls(false))
            {
                return false;
            }

            // With prompting on, resource and account are chosen at connect time, so stored picks
            // are blanked rather than saved.
            if (chkPromptList.Active)
            {
                txtResource.Text = string.Empty;
                txtAccount.Text = string.Empty;
                mPMProResourceID = string.Empty;
                mPMProAccountID = string.Empty;
            }

            mConnection.Credentials.PMProPort  = sbPort.ValueAsInt;
            mConnection.Credentials.PMProAccountName = txtAccount.Text;
            mConnection.Credentials.PMProAuthToken = mPMProAuthToken;
            mConnection.Credentials.PMProDomainOverride = txtDomainOverride.Text;
            mConnection.Credentials.PMProResourceName = txtResource.Text;
            mConnection.Credentials.PMProWebUrl = txtServiceURL.Text;
            mConnection.Credentials.PMProAccountID = mPMProAccountID;
            mConnection.Credentials.PMProResourceID = mPMProResourceID;
            mConnection.Credentials.PMProUseMyAccountSettings = chkAlwaysPromptMyAccountSettingsList.Active;
            mConnection.Credentials.PromptForCredential = chkPromptList.Active;

            return true;
        }

        private void LoadSettings()
        {
            txtServiceURL.Text = mConnection.Credentials.PMProWebUrl;
            sbPort.Value = mConnection.Credentials.PMProPort;

            mPMProAuthToken = mConnection.Credentials.PMProAuthToken;
            chkAlwaysPromptMyAccountSettingsList.Active = mConnection.Credentials.PMProUseMyAccountSettings;
            chkPromptList.Active = mConnection.Credentials.PromptForCredential;

            // Account, resource and ID fields are assigned only after the combo is filled;
            // OnSelectedTokenChanged blanks these same fields, so this order keeps the stored
            // values if that handler runs on the selection.
            LoadCbUsername(mPMProAuthToken);

            txtAccount.Text = mConnection.Credentials.PMProAccountName;
            txtDomainOverride.Text = mConnection.Credentials.PMProDomainOverride;
            txtResource.Text = mConnection.Credentials.PMProResourceName;
            mPMProAccountID = mConnection.Credentials.PMProAccountID;
            mPMProResourceID = mConnection.Credentials.PMProResourceID;
        }

        /// <summary>
        /// Appends one row per token and selects the row whose token equals currentToken ignoring
        /// case, so "abc" matches "ABC"; with several matches the last one stays selected. Any
        /// exception is shown to the user instead of escaping the constructor.
        /// </summary>
        private void LoadCbUsername(string currentToken)
        {
            try
            {
                bool tokenFound = false;
                var store = (ListStore)cbUsername.Model;

                mAvailiablePmProTokens = PMProManager.GetPMProTokenComboArray(currentToken);
                foreach (var entry in mAvailiablePmProTokens)
                {
                    var iter = store.AppendValues(entry.UserName, entry);

                    if (entry.Token.ToUpper() == currentToken?.ToUpper())
                    {
                        tokenFound = true;

                        cbUsername.SetActiveIter(iter);
                    }
                }

                // No match falls back to the first row; an empty list leaves nothing active, which
                // later makes CanSaveFromControls return false without a message.
                if (!tokenFound)
                {
                    if (store != null && store.GetIterFirst(out var iter))
                    {
                        cbUsername.SetActiveIter(iter);
                    }
                }
            }
            catch (Exception ex)
            {
                UIManager.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// With partial true, checks stop after the URL and user checks; OnBrowse uses this because
        /// resource and account are not picked yet at that point.
        /// </summary>
        private bool CanSaveFromControls(bool partial)
        {
            if (string.IsNullOrEmpty(txtServiceURL.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired, false);
                return false;
            }

            // Fails silently; no message is shown for an empty combo.
            if (!cbUsername.GetActiveIter(out _))
            {
                return false;
            }

            // An empty user token is accepted only when the my-account-settings box is checked.
            if (string.IsNullOrEmpty(CurrentToken) && !chkAlwaysPromptMyAccountSettingsList.Active)
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsRequired, false);
                return false;
            }

            if (partial)
            {
                return true;
            }

            // Resource and account IDs are required only when credentials are not prompted for.
            if (!chkPromptList.Active)
            {
                if (string.IsNullOrEmpty(mPMProResourceID) || string.IsNullOrEmpty(mPMProAccountID))
                {
                    UIService.ShowErrorMessage(MsgResources.CredentialIsRequired, false);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks PMProManager for this workstation's token for the selected user; null shows an
        /// error and leaves mPMProAuthToken unchanged, so callers must stop on false.
        /// </summary>
        private bool ResolveLocalAuthToken()
        {
            var localToken = PMProManager.ResolveLocalToken(CurrentToken);
            if (localToken == null)
            {
                UIService.ShowErrorMessage(MsgResources.TheAccesTokenIsMissingForThisWorkstation, false);
                return false;
            }

            mPMProAuthToken = localToken;

            return true;
        }


        private void OnAlwaysPromptListToggle(object sender, EventArgs args)
        {
            // Widgets in this size group are enabled only while prompting is off.
            sgAlwaysPromptList.Widgets.ForEach(widget => widget.Sensitive = !chkPromptList.Active);
        }

        private void OnAlwaysPromptMyAccountToggle(object sender, EventArgs args)
        {
            // Widgets in this size group are enabled only while my account settings are not in
            // use.
            sgAlwaysPromptMyAccount.Widgets.ForEach(widget => widget.Sensitive = !chkAlwaysPromptMyAccountSettingsList.Active);
        }

        private void OnBrowse(object sender, EventArgs args)
        {
            if (!CanSaveFromControls(true))
            {
                return;
            }

            if (!ResolveLocalAuthToken())
            {
                return;
            }

            // The dialog gets the Credentials snapshot carrying the freshly resolved token; a
            // cancel leaves the current picks untouched.
            var entry = UIService.ShowSelectPMProEntry(Credentials);
            if (!entry.Canceled)
            {
                txtResource.Text = entry.ResourceName;
                mPMProResourceID = entry.ResourceID;
                txtAccount.Text = entry.AccountName;
                mPMProAccountID = entry.AccountID;
            }
        }

        private void OnOpenWebsite(object sender, EventArgs args)
        {
            try
            {
                // An invalid URL is reported to the user; any other failure while opening the
                // browser is only logged.
                if (!ValidationHelper.IsValidWebUrl(txtServiceURL.Text))
                {
                    UIService.ShowErrorMessage(MsgResources.ThisUrlIsInvalid, false);
                    return;
                }

                WebBrowserService.OpenBrowser(txtServiceURL.Text.AddPortToHost(sbPort.ValueAsInt));
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

        }

        private void OnRefresh(object sender, EventArgs args)
        {
            if (!CanSaveFromControls(false))
            {
                return;
            }

            if (!ResolveLocalAuthToken())
            {
                return;
            }

            // Re-reads the names for the stored IDs; an empty name then blanks the matching ID
            // below, so a vanished resource or account must be picked again.
            txtResource.Text = PMProManager.GetResourceName(Credentials);
            txtAccount.Text = PMProManager.GetAccountName(Credentials);

            if (string.IsNullOrEmpty(txtResource.Text))
            {
                mPMProResourceID = string.Empty;
            }
            if (string.IsNullOrEmpty(txtAccount.Text))
            {
                mPMProAccountID = string.Empty;
            }
        }

        private void OnSelectedTokenChanged(object sender, EventArgs args)
        {
            // Nothing selected disables the my-account group.
            if (!cbUsername.GetActiveIter(out _))
            {
                sgAlwaysPromptMyAccount.Widgets.ForEach(widget => widget.Sensitive = false);
            }

            // A different user invalidates earlier picks, so resource, account and their IDs are
            // blanked before the new user's token is resolved.
            mPMProAccountID = string.Empty;
            mPMProResourceID = string.Empty;
            txtResource.Text = string.Empty;
            txtAccount.Text = string.Empty;

            ResolveLocalAuthToken();

            // The user combo is locked while my account settings are used; resource, Refresh and
            // Browse are also locked while prompting is on.
            cbUsername.Sensitive = !chkAlwaysPromptMyAccountSettingsList.Active;
            txtResource.Sensitive = butRefresh.Sensitive = butBrowseResource.Sensitive = !chkAlwaysPromptMyAccountSettingsList.Active && !chkPromptList.Active;
        }
    }
}
