/*
 * Main settings editor for web browser connections. The constructor builds the widgets, wraps the
 * password field and loads the URL, credentials and Web options from the connection. It also
 * inserts three authentication sub-pages into a notebook. Save checks the URL, writes the controls
 * back, asks each notebook page that implements ISettingPage to save, and ends with a URL
 * validation. OTP recovery codes are cached in otpRecoveryCodes between the constructor, the OTP
 * dialog and Save, while the equivalent-URL and OTP dialogs write their other results to the
 * connection as soon as they close with Ok.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager;
using Core.Graphics;

namespace Client.Views.Connections.ConnectionSettings.WebBrowserConnectionSettings
{
    [EditorForTypeDescriptor(typeof(WebBrowserConnectionTypeDescriptor))]
    public class WebBrowserConnectionSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Both combos keep their enum value in list column 1.
        /// </summary>
        private const int TABS_COLUMN_VALUE = 1;
        private const int MODE_COLUMN_VALUE = 1;

        #region members

        [Builder.Object] private readonly ComboBox cbAuthMode;
        [Builder.Object] private readonly ComboBox cbTabsVisible;
        [Builder.Object] private readonly CheckButton chkAutoRefresh;
        [Builder.Object] private readonly CheckButton chkEnableDWL;
        [Builder.Object] private readonly CheckButton chkForceHttps;
        [Builder.Object] private readonly CheckButton chkRefreshAfterDelay;
        [Builder.Object] private readonly CheckButton chkShowFavicon;
        [Builder.Object] private readonly CheckButton chkShowToolbar;
        [Builder.Object] private readonly CheckButton chkShowUrl;
        [Builder.Object] private readonly Notebook nbAuthModeDetails;
        [Builder.Object] private readonly SpinButton sbAutoRefreshTime;
        [Builder.Object] private readonly SpinButton sbRefreshOnceDelay;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtUsername;
        /// <summary>
        /// Not a Builder.Object field: the constructor wraps the raw txtPassword widget together
        /// with the butVisibility button.
        /// </summary>
        private readonly PasswordEntry txtPassword;
        [Builder.Object] private readonly Entry txtUrl;

        private readonly WebBrowserAuthenticationControlIDView authControl;
        private readonly WebBrowserAuthenticationCustomView authCustom;
        private readonly WebBrowserAuthenticationSettingsView authSettings;

        /// <summary>
        /// Working copy of the recovery codes, loaded in the constructor, replaced by the OTP
        /// dialog and written back only in Save.
        /// </summary>
        private RecoveryCodeItem[] otpRecoveryCodes;
        /// <summary>
        /// Set after the first OTP dialog resolves the connection's passwords, so ResolvePasswords
        /// runs at most once per view.
        /// </summary>
        private bool hasResolvedOTPCodes;

        private readonly Connection connection;

        #endregion

        public WebBrowserConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private WebBrowserConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibility"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butVisibility") as Button)
                          {
                              TouchConnection = this.connection
                          };
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), txtPassword);

            // If setting the text raises OnUrlChanged here, authControl is still null, which is
            // why that handler checks for it.
            txtUrl.Text = connection.WebBrowserUrl;
            txtUsername.Text = connection.Web.UserName;
            txtDomain.Text = connection.Web.Domain;
            txtPassword.Password = connection.Web.Password;

            chkEnableDWL.Active = connection.Web.EnableWebBrowserExtension;

            // A null translation falls back to the English tab label.
            var labelSettingsTabs = LocalizationManager.Source.GetTranslationWithNull("tpSettings", LocalizationManager.UICulture) ?? "Settings";
            var labelHtmlTabs = LocalizationManager.Source.GetTranslationWithNull("tpHtmlControlID", LocalizationManager.UICulture) ?? "HTML control ID";
            var labelCustomTabs = LocalizationManager.Source.GetTranslationWithNull("tpCustom", LocalizationManager.UICulture) ?? "Custom";

            authSettings = new WebBrowserAuthenticationSettingsView(connection);
            authControl = new WebBrowserAuthenticationControlIDView(connection);
            authCustom = new WebBrowserAuthenticationCustomView(connection);

            // Pages sit at positions 0, 1 and 2, and Save later reaches them by walking the
            // notebook's children.
            nbAuthModeDetails.InsertPage(authSettings, new Label(labelSettingsTabs), 0);
            nbAuthModeDetails.InsertPage(authControl, new Label(labelHtmlTabs), 1);
            nbAuthModeDetails.InsertPage(authCustom, new Label(labelCustomTabs), 2);

            // The two modes listed are left out (browser auto-fill and basic authentication are
            // offered), so a stored mode of those matches no row and the first row is selected.
            EnumHelper.PopulateLocalized(cbAuthMode, x => x == connection.Web.AuthenticationMode,
                                         new[] { WebBrowserAuthenticationMode.AutoFillExtension, WebBrowserAuthenticationMode.AutoFillCustom });

            chkShowFavicon.Active = this.connection.Web.ShowFavicon;
            chkShowUrl.Active = this.connection.Web.ShowUrl;
            chkForceHttps.Active = this.connection.Web.ForceHttps;
            chkShowToolbar.Active = this.connection.Web.ShowToolbar;

            int time = connection.Web.AutomaticRefreshTime;
            chkAutoRefresh.Active = connection.Web.AutomaticRefresh;
            sbAutoRefreshTime.Sensitive = connection.Web.AutomaticRefresh;
            // A stored time of 0 or less is shown as 1. Save writes 0 again if auto refresh stays
            // off.
            sbAutoRefreshTime.Value = time > 0 ? time : 1;

            // No separate flag exists for the one-time refresh: a delay above 0 means enabled. A
            // stored 5 shows a ticked box with 5, and Save stores 0 when the box is unticked.
            chkRefreshAfterDelay.Active = connection.Web.DelayedRefreshTime > 0;
            sbRefreshOnceDelay.Sensitive = connection.Web.DelayedRefreshTime > 0;
            sbRefreshOnceDelay.Value = connection.Web.DelayedRefreshTime;

            EnumHelper.PopulateLocalized<WebTabPageMode>(cbTabsVisible, x => x == connection.Web.TabPageMode);

            // Taken before any OTP dialog; OnOTP may replace it after resolving passwords.
            otpRecoveryCodes = connection.MetaInformation.OTPRecoveryCodes;
        }

        public override bool Save()
        {
            // An empty URL is rejected before any field is written.
            if (string.IsNullOrEmpty(txtUrl.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheWebBrowserUrlIsRequired);
                return false;
            }

            connection.WebBrowserUrl = txtUrl.Text;
            connection.Web.UserName = txtUsername.Text;
            connection.Web.Domain = txtDomain.Text;
            connection.Web.Password = txtPassword.Password;
            connection.Web.EnableWebBrowserExtension = chkEnableDWL.Active;
            connection.Web.ShowFavicon = chkShowFavicon.Active;
            connection.Web.ShowUrl = chkShowUrl.Active;
            connection.Web.ForceHttps = chkForceHttps.Active;
            connection.Web.ShowToolbar = chkShowToolbar.Active;
            connection.Web.AutomaticRefresh = chkAutoRefresh.Active;
            connection.Web.AutomaticRefreshTime = chkAutoRefresh.Active ? sbAutoRefreshTime.ValueAsInt : 0;
            connection.Web.DelayedRefreshTime = chkRefreshAfterDelay.Active ? sbRefreshOnceDelay.ValueAsInt : 0;
            connection.MetaInformation.OTPRecoveryCodes = otpRecoveryCodes;

            // When a combo has no active row, the stored tab mode or authentication mode is kept.
            if (cbTabsVisible.GetActiveIter(out var iter))
            {
                connection.Web.TabPageMode = (WebTabPageMode)cbTabsVisible.Model.GetValue(iter, TABS_COLUMN_VALUE);
            }

            if (cbAuthMode.GetActiveIter(out var modeIter))
            {
                connection.Web.AuthenticationMode = (WebBrowserAuthenticationMode)cbAuthMode.Model.GetValue(modeIter, MODE_COLUMN_VALUE);
            }

            // Stops at the first page whose Save fails, while the connection fields above are
            // already assigned.
            foreach (var child in nbAuthModeDetails)
            {
                if (child is ISettingPage page && !page.Save())
                return false;
            }

            // The final result comes from validating the URL after WebBrowserManager.ExtractUrl
            // and VariableManager.FormatAddhoc process it. A failure here also comes after every
            // field has been written.
            return ValidationHelper.IsValidWebUrlWithMessage(VariableManager.FormatAddhoc(WebBrowserManager.ExtractUrl(txtUrl.Text), true, connection));

        }

        #region Events
        #region AuthenticationMode Events

        /// <summary>
        /// authSettings adjusts its own controls for the new mode, and authControl is shown only
        /// for AutoFillBrowser.
        /// </summary>
        private void OnAuthenticationModeChanged(object sender, EventArgs args)
        {
            if (!cbAuthMode.GetActiveIter(out var iter))
            {
                return;
            }

            var newMode = (WebBrowserAuthenticationMode)cbAuthMode.Model.GetValue(iter, MODE_COLUMN_VALUE);

            authSettings.OnAuthenticationModeChanged(newMode);
            authControl.Visible = newMode == WebBrowserAuthenticationMode.AutoFillBrowser;
        }
        #endregion
        #region Web Options

        private void OnAutomaticRefresh(object sender, EventArgs args)
        {
            sbAutoRefreshTime.Sensitive = chkAutoRefresh.Active;
        }

        private void OnFavIcon(object sender, EventArgs args)
        {
            if (connection == null || string.IsNullOrEmpty(txtUrl.Text))
            {
                return;
            }

            // Fetches the favicon for the raw URL text and signals a ConnectionImage change when
            // one comes back; a null icon changes nothing.
            var icon = ImageManager.GetFavicon(txtUrl.Text, null, 10000);

            if (icon != null)
            {
                OptionChangeManager.SignalChanges(this, "ConnectionImage", icon);
            }
        }

        private void OnEquivalentURLs(object sender, EventArgs args)
        {
            // The edited list is written straight to connection.Web on Ok, not held until Save.
            var window = new EquivalentUrlsWindow(connection.Web.EquivalentUrlItems);
            if (window.Run() == (int)ResponseType.Ok)
            {
                connection.Web.EquivalentUrlItems = window.EquivalentUrlItems;
            }
            window.Destroy();
        }

        private void OnNavigate(object sender, EventArgs args)
        {
            // Opens the URL text as typed, without the checks Save applies.
            WebBrowserService.OpenBrowser(txtUrl.Text);
        }

        private void OnOTP(object sender, EventArgs args)
        {
            var window = new OTPSettingsWindow(false, false, connection.IsPrivate)
                         {
                             OTPAccount = connection.Web.OTPAccount,
                             OTPApplication = connection.Web.OTPApplication,
                             OTPKey = connection.Web.OTPKey,
                             OTPTimeStep = connection.Web.OTPTimeStep,
                             OTPCodeSize = connection.Web.OTPCodeSize,
                             OTPHashAlgorithm = connection.Web.OTPHashAlgorithm,
                             OTPCredentialId = connection.Web.OTPCredentialId,
                             OTPPrivateVaultSearchString = connection.Web.OTPPrivateVaultSearchString,
                             AllowSelectCredential = true
                         };

            // Passwords are resolved only before the first OTP dialog, and the cached codes feed
            // later dialogs.
            if (!hasResolvedOTPCodes && connection != null)
            {
                ActionManager.ResolvePasswords(connection);
                otpRecoveryCodes = connection.MetaInformation.OTPRecoveryCodes;
                hasResolvedOTPCodes = true;
            }

            window.OTPRecoveryCodes = otpRecoveryCodes;

            // The finally block destroys the dialog on every path, including the early return on
            // cancel.
            try
            {
                if (window.Run() != (int)ResponseType.Ok)
                {
                    return;
                }

                // OTP settings go to connection.Web at once, while the recovery codes stay in
                // otpRecoveryCodes until Save.
                connection.Web.OTPAccount = window.OTPAccount;
                connection.Web.OTPApplication = window.OTPApplication;
                connection.Web.OTPKey = window.OTPKey;
                connection.Web.OTPTimeStep = window.OTPTimeStep;
                connection.Web.OTPCodeSize = window.OTPCodeSize;
                connection.Web.OTPHashAlgorithm = window.OTPHashAlgorithm;
                connection.Web.OTPCredentialId = window.OTPCredentialId;
                connection.Web.OTPPrivateVaultSearchString = window.OTPPrivateVaultSearchString;

                otpRecoveryCodes = window.OTPRecoveryCodes;
            }
            finally
            {
                window.Destroy();
            }
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var pw = UIManager.ShowPasswordGenerator(true);
            // A null or empty result from the generator keeps the current password.
            txtPassword.Password = !string.IsNullOrEmpty(pw) ? pw : txtPassword.Password;
        }

        private void OnRefreshOnce(object sender, EventArgs args)
        {
            sbRefreshOnceDelay.Sensitive = chkRefreshAfterDelay.Active;
        }

        private void OnSecurityQuestions(object sender, EventArgs args)
        {
            // The dialog gets the connection itself, and its response is not checked here.
            var window = new WebDataEntrySecurityQuestionsWindow(connection, false);
            window.Run();
            window.Destroy();
        }
        #endregion

        private void OnUrlChanged(object sender, EventArgs args)
        {
            // Needed during construction, when the URL text is set before authControl is created.
            if (authControl == null)
            {
                return;
            }

            authControl.Url = txtUrl.Text;
        }
        #endregion
    }
}
