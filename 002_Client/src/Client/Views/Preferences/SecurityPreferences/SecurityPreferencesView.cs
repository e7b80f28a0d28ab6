/*
 * Presents lock, application-password, offline-security and license-display options as a
 * preferences page. The constructor copies the stored options into the widgets and sets
 * Initialized last. Signal handlers set the change flags that Save and IsValid test. Save first
 * validates, then applies one of three lock modes. It changes offline security only when flagged
 * and finally writes the simple options. The iteration count is read from the stored encryption
 * info and can be changed through AdvancedApplicationPasswordWindow. A changed count alone
 * re-encrypts with the existing application password.
 */
using System;
using System.IO;

using Daldevel.Utils;

using Client.Helpers;
using Client.Interfaces;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.SecurityPreferences
{
    public class SecurityPreferencesView : BasePreferencesView, ISettingPage
    {
        /// <summary>
        /// Set by OnPasswordChanged and never reset; it makes Save write a new application logon
        /// instead of only re-encrypting.
        /// </summary>
        private bool ApplicationPasswordChanged { get; set; }
        private OfflineSecurity CurrentSecurityMode => rbEnhancedSecurity.Active ? OfflineSecurity.Enhanced : OfflineSecurity.Default;
        /// <summary>
        /// Becomes true at the end of the constructor so OnEnhancedSecurity can ignore the toggle
        /// raised while the stored mode is restored.
        /// </summary>
        private bool Initialized { get; }
        /// <summary>
        /// Key-derivation iteration count for the application password; starts from the stored
        /// encryption info and is replaced only when the advanced dialog returns OK.
        /// </summary>
        private int Iterations { get; set; }
        /// <summary>
        /// Set by offline radio toggles after construction or by edits to the offline password; it
        /// gates both the offline password check in IsValid and ChangeOfflineSecurity in Save.
        /// </summary>
        private bool OfflineSecurityChanged { get; set; }
        /// <summary>
        /// The count at load time, compared in Save to detect a change made only through the
        /// advanced dialog.
        /// </summary>
        private int OldIterationCount { get; }
        
        [Builder.Object] private readonly Box boxIdleDelay;
        [Builder.Object] private readonly Button butAdvancedApplicationPasswordOptions;
        [Builder.Object] private readonly CheckButton chkApplicationPasswordEncrypt;
        [Builder.Object] private readonly CheckButton chkLockWhenIdle;
        [Builder.Object] private readonly CheckButton chkLockWhenMinimized;
        [Builder.Object] private readonly CheckButton chkPromptForOfflineAccess;
        [Builder.Object] private readonly Grid gridApplicationPassword;
        [Builder.Object] private readonly Grid gridEnhancedSecurity;
        [Builder.Object] private readonly RadioButton rbDefaultSecurity;
        [Builder.Object] private readonly RadioButton rbEnhancedSecurity;
        [Builder.Object] private readonly RadioButton rbNoPassword;
        [Builder.Object] private readonly RadioButton rbPasswordComputer;
        [Builder.Object] private readonly RadioButton rbPasswordApplication;
        [Builder.Object] private readonly SpinButton sbIdleDelay;
        [Builder.Object] private readonly Entry txtConfirmPassword;
        [Builder.Object] private readonly Entry txtNewPassword;
        [Builder.Object] private readonly Entry txtOfflineConfirmPassword;
        [Builder.Object] private readonly Entry txtOfflineNewPassword;
        [Builder.Object] private readonly CheckButton chkHideLocalLicenseRegistrationInformation;
        
        /// <summary>
        /// True only when the page opened in application-password mode; OnApplicationPassword
        /// clears it, after which IsValid demands a password.
        /// </summary>
        private bool isApplicationPasswordCustomCheckedOriginalValue;
        
        public SecurityPreferencesView()
            : this(BuilderHelper.CreateBuilder())
        { }

        private SecurityPreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(SecurityPreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "securityPreferences";
            Title = UIResources.lblSecurity;

            // With no stored encryption info this is 1000.
            Iterations = GetIterationCount(OptionManager.Options.EncryptionInfo);
            OldIterationCount = Iterations;
            
            chkLockWhenMinimized.Active = OptionManager.Options.AutoLockOnMinimize;
            chkLockWhenIdle.Active = OptionManager.Options.AutoLockOnIdle;
            sbIdleDelay.Value = OptionManager.Options.AutoLockTimeOut;

            // An application password alone selects the application radio and restores the encrypt
            // box. When computer-password locking is also possible, the computer radio is selected
            // instead. With neither, no radio is set here.
            if (LockService.CanLockWithApplicationPassword)
            {
                if (!LockService.CanLockWithWindowsPassword)
                {
                    rbPasswordApplication.Active = true;
                    // Set after activating the radio so that OnApplicationPassword, if raised by
                    // that activation, does not clear it again.
                    isApplicationPasswordCustomCheckedOriginalValue = true;
                    chkApplicationPasswordEncrypt.Active = OptionManager.Options.ApplicationPasswordEncrypt;
                }
                else
                {
                    rbPasswordComputer.Active = true;
                }
            }

            if (OptionManager.Options.OfflineSecurity == OfflineSecurity.Enhanced)
            {
                rbEnhancedSecurity.Active = true;
                // The prompt box is restored only in enhanced mode.
                chkPromptForOfflineAccess.Active = OptionManager.Options.PromptForOfflineAccess;
            }

            chkHideLocalLicenseRegistrationInformation.Visible = RegistrationManager.IsEnterpriseEdition;
            // Once hiding is stored, the box shows checked and is disabled, so this page can only
            // turn hiding on, never off.
            if (OptionManager.Options.LocalLicenseToken.HideLicenseInformation)
            {
                chkHideLocalLicenseRegistrationInformation.Active = OptionManager.Options.LocalLicenseToken.HideLicenseInformation;
                chkHideLocalLicenseRegistrationInformation.Sensitive = false;
            }

            Initialized = true;
        }

        public bool Save()
        {
            if (!IsValid())
            {
                return false;
            }

            // Exactly one branch runs, according to the selected lock radio.
            if (rbPasswordApplication.Active)
            {
                if (ApplicationPasswordChanged)
                {
                    // The previous logon is cleared before the new password is saved with the
                    // current iteration count, and the encrypt choice is written in between.
                    LockService.ClearApplicationLogon();
                    OptionManager.Options.ApplicationPasswordEncrypt = chkApplicationPasswordEncrypt.Active;
                    LockService.SaveApplicationLogon(txtNewPassword.Text, Iterations);
                }
                else if (Iterations != OldIterationCount)
                {
                    // Only the iteration count changed, so new encryption info is generated from
                    // the stored application password and the passphrase files are encrypted
                    // again.
                    UnsafeAdvancedEncryptionManager.GenerateEncryptionInfo(StringUtils.FromSecureString(OptionManager.Options.ApplicationPassword), Iterations);
                    BusinessManager.SecurityProviderService.EncryptPassphraseFiles(true);
                }
            }
            else if (rbPasswordComputer.Active)
            {
                LockService.ClearApplicationLogon();
                // Computer-password locking is stored as a logon holding
                // LockService.IntegratedValue.
                LockService.SaveApplicationLogon(LockService.IntegratedValue);
            }
            else
            {
                LockService.ClearApplicationLogon();
            }

            // The offline security and its password are written only when changed here: the
            // stored password is a hash that the fields never show.
            if (OfflineSecurityChanged)
            {
                OfflineManager.ChangeOfflineSecurity(CurrentSecurityMode, txtOfflineNewPassword.Text, chkPromptForOfflineAccess.Active);
            }

            // These options are written on every save, whether or not anything else changed.
            OptionManager.Options.PromptForOfflineAccess = chkPromptForOfflineAccess.Active;
            OptionManager.Options.AutoLockOnMinimize = chkLockWhenMinimized.Active;
            OptionManager.Options.AutoLockOnIdle = chkLockWhenIdle.Active;
            OptionManager.Options.AutoLockTimeOut = sbIdleDelay.ValueAsInt;

            if (chkHideLocalLicenseRegistrationInformation.Active)
            {
                // Only the change from shown to hidden is written; the token is read, altered and
                // assigned back to the option.
                if (!OptionManager.Options.LocalLicenseToken.HideLicenseInformation)
                {
                    var newSerialToken = OptionManager.Options.LocalLicenseToken;
                    newSerialToken.HideLicenseInformation = chkHideLocalLicenseRegistrationInformation.Active;
                    OptionManager.Options.LocalLicenseToken = newSerialToken;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Decodes the base64 info, skips its first byte and reads the next four as an Int32 in the
        /// machine's byte order. For example, bytes 0x01, 0xE8, 0x03, 0x00, 0x00 give 1000 on a
        /// little-endian machine.
        /// </summary>
        private static int GetIterationCount(string encryptionInfo)
        {
            if (string.IsNullOrEmpty(encryptionInfo))
                return 1000;

            var encryptionInfoBytes = Convert.FromBase64String(encryptionInfo);
            using (var stream = new MemoryStream(encryptionInfoBytes))
            {
                stream.ReadByte();
                var iterationBytes = new byte[4];
                stream.Read(iterationBytes, 0, iterationBytes.Length);
                return BitConverter.ToInt32(iterationBytes, 0);
            }
        }

        private bool IsValid()
        {
            // An empty password is refused when application mode is selected and the password was
            // edited, the page did not open in that mode, or the encrypt box differs from the
            // stored option. Keeping an existing password with no other change passes.
            if (rbPasswordApplication.Active && string.IsNullOrEmpty(txtNewPassword.Text)
                && (ApplicationPasswordChanged || !isApplicationPasswordCustomCheckedOriginalValue
                || chkApplicationPasswordEncrypt.Active != OptionManager.Options.ApplicationPasswordEncrypt))
            {
                UIManager.ShowErrorMessage(MsgResources.TheApplicationMasterPasswordIsRequired);
                return false;
            }

            // The confirmation is compared only when a new password was typed.
            if (rbPasswordApplication.Active && !string.IsNullOrEmpty(txtNewPassword.Text)
                && txtConfirmPassword.Text != txtNewPassword.Text)
            {
                UIManager.ShowErrorMessage(MsgResources.TheApplicationMasterPasswordDoesNotMatch);
                return false;
            }

            // Offline passwords are compared only when offline settings changed and enhanced mode
            // is selected.
            if (OfflineSecurityChanged && rbEnhancedSecurity.Active && txtOfflineConfirmPassword.Text != txtOfflineNewPassword.Text)
            {
                UIManager.ShowErrorMessage(MsgResources.YourPasswordsDonTMatch);
                return false;
            }

            return true;
        }

        private void OnAdvancedOptions(object sender, EventArgs args)
        {
            var window = new AdvancedApplicationPasswordWindow();
            // The dialog ignores a count outside its spin range, leaving the spin's own value.
            window.Iterations = Iterations;

            try
            {
                // Only an OK response takes the new count, and the finally block destroys the
                // window even if Run throws.
                if (window.Run() == (int) ResponseType.Ok)
                {
                    Iterations = window.Iterations;
                }
            }
            finally
            {
                window.Destroy();
            }
        }

        private void OnApplicationPassword(object sender, EventArgs args)
        {
            // Any toggle of the radio wired here forgets that the page opened in
            // application-password mode, so keeping the old password then requires typing one.
            isApplicationPasswordCustomCheckedOriginalValue = false;

            var radio = (RadioButton) sender;
            // The password grid is editable only while the radio that raised the signal is active.
            gridApplicationPassword.Sensitive = radio.Active;
        }
        
        private void OnApplicationPasswordEncrypt(object sender, EventArgs args)
        {
            // The advanced iteration options are shown only while password encryption is checked.
            butAdvancedApplicationPasswordOptions.Visible = chkApplicationPasswordEncrypt.Active;
        }

        private void OnEnhancedSecurity(object sender, EventArgs args)
        {
            var radio = (RadioButton) sender;

            // Toggles before construction ends come from restoring the stored mode and are not
            // counted as changes.
            if (Initialized)
            {
                OfflineSecurityChanged = true;
            }

            gridEnhancedSecurity.Sensitive = radio.Active;
        }

        private void OnLockWhenIdle(object sender, EventArgs args)
        {
            var value = (CheckButton) sender;
            // The idle delay can be edited only while locking on idle is checked.
            boxIdleDelay.Sensitive = value.Active;
        }

        private void OnOfflinePasswordChanged(object sender, EventArgs args)
        {
            OfflineSecurityChanged = true;
        }

        private void OnPasswordChanged(object sender, EventArgs args)
        {
            ApplicationPasswordChanged = true;
        }
    }
}
