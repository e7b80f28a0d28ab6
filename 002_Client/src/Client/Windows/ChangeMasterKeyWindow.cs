/*
 * Dialog that asks for a new master key twice, rates its strength as the user types and hands the
 * key back through MasterKey. Builder-loaded widgets are bound to the fields and the handlers are
 * wired by Autoconnect, so each change in the first entry refreshes the strength label, and the
 * two entries together decide whether Save is enabled. Save sets MasterKey and responds Ok, Cancel
 * responds Cancel, and the no-master-key button responds Reject, so the caller tells the three
 * outcomes apart by response type.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
    public class ChangeMasterKeyWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Image imgShowPassword;
        [Builder.Object] private readonly Image imgShowPasswordGen;
        [Builder.Object] private readonly Image imgShowReEnteredPassword;
        [Builder.Object] private readonly Button btnShowPassword;
        [Builder.Object] private readonly Button btnShowPasswordGen;
        [Builder.Object] private readonly Button btnShowReEnteredPassword;
        [Builder.Object] private readonly Button btnSave;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly Entry txtReEnteredMasterKey;
        [Builder.Object] private readonly Entry txtPasswordStrength;

        /// <summary>
        /// The private constructor runs first, so the widget fields are already bound when the
        /// icons are set; the view icon is the one the toggles pair with hidden text.
        /// </summary>
        public ChangeMasterKeyWindow() : this(BuilderHelper.CreateBuilder())
        {
            imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
            imgShowPasswordGen.Pixbuf = ImageResources.RibbonPasswordGeneratorSmall;
            imgShowReEnteredPassword.Pixbuf = ImageResources.RibbonViewSmall;
        }

        private ChangeMasterKeyWindow(Builder builder) : base(builder.GetRawOwnedObject("ChangeMasterKeyWindow")) 
        {
            // Autoconnect fills the [Builder.Object] fields and hooks the handlers below to the
            // signals named in the UI definition, so it must run before any field is used.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        public string MasterKey { get; set; }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator();
            // An empty or null result from the generator keeps the text already typed.
            txtMasterKey.Text = !string.IsNullOrEmpty(password) ? password : txtMasterKey.Text;
        }

        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            // Visibility true means the characters are shown: shown text is paired with the lock
            // icon and hidden text with the view icon.
            if (txtMasterKey.Visibility)
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                txtMasterKey.Visibility = false;
            }
            else
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                txtMasterKey.Visibility = true;
            }
        }

        private void ToggleReEnteredPasswordVisibility(object sender, EventArgs args)
        {
            // Same toggle as for the first entry, applied to the confirmation entry and its own
            // icon.
            if (txtReEnteredMasterKey.Visibility)
            {
                imgShowReEnteredPassword.Pixbuf = ImageResources.RibbonViewSmall;
                txtReEnteredMasterKey.Visibility = false;
            }
            else
            {
                imgShowReEnteredPassword.Pixbuf = ImageResources.RibbonLockSmall;
                txtReEnteredMasterKey.Visibility = true;
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }


        private void OnNoMasterKeyClicked(object sender, EventArgs args)
        {
            // Reject keeps this choice distinct from Cancel for whoever handles the response.
            Respond(ResponseType.Reject);
            Hide();
        }

        /// <summary>
        /// The strength label is refreshed here, and Save sensitivity is re-evaluated against the
        /// re-entered field.
        /// </summary>
        private void OnMasterKeyChanged(object sender, EventArgs args)
        {
            SetPasswordStrength(txtMasterKey.Text);
            OnReEnteredPasswordChanged(sender, args);
        }

        private void OnReEnteredPasswordChanged(object sender, EventArgs args)
        {
            // Save is enabled only while both entries hold identical text; two empty entries also
            // count as identical.
            if (txtMasterKey.Text == txtReEnteredMasterKey.Text)
            {
                btnSave.Sensitive = true;
            }
            else
            {
                btnSave.Sensitive = false;
            }
        }

        private void OnBtnSaveClicked(object sender, EventArgs args)
        {
            // MasterKey is set before Respond so the value is already there when the Ok response
            // is handled; unlike Cancel, this handler does not call Hide.
            MasterKey = txtMasterKey.Text;
            Respond(ResponseType.Ok);
        }

        private bool IsForbiddenPassword(string password)
        {
            // The comparison uses string ==, so a match must be exact and case-sensitive, and a
            // null password matches nothing unless the list holds null.
            var badPasswords = PasswordQualityHelper.GetForbiddenPasswords();

            foreach (string badPassword in badPasswords)
            {
                if (password == badPassword) return true;
            }

            return false;
        }

        private void SetPasswordStrength(string password)
        {
            // -1 means no rating and clears the label; 2 marks a forbidden password and is set
            // before any estimator runs, so a forbidden password is never scored.
            int passwordQuality = -1;

            if (IsForbiddenPassword(password)) passwordQuality = 2;
            else if (!string.IsNullOrEmpty(password))
            {
                // Default falls through to the Zxcvbn estimator; any other setting leaves -1 and
                // the label is cleared.
                switch (ConnectionManager.DataSourceSettings.PasswordStrengthMethod)
                {
                    case PasswordStrengthCalculator.Google:
                        passwordQuality = PasswordQualityHelper.EstimatePasswordWithGoogleMethod(password);
                        break;
                    case PasswordStrengthCalculator.Default:
                    case PasswordStrengthCalculator.Zxcvbn:
                        passwordQuality = PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(password);
                        break;
                }
            }

            // Old classes are removed first so only the class for the current rating stays on the
            // entry.
            txtPasswordStrength.StyleContext.ClearClasses();

            if (passwordQuality == -1)
            {
                txtPasswordStrength.Text = string.Empty;
                return;
            }

            if (passwordQuality == 2)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Forbidden",
                                                                                              LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordForbidden");
                return;
            }

            if (passwordQuality == 1)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_PopularPassword",
                                                                                              LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordPopular");
                return;
            }

            // Remaining scores fall into bands checked in order, each upper bound inclusive: 0 is
            // Very weak, 45 passes the 10 and 30 checks and lands in Good, 70 is Strong and 99 is
            // Very strong.
            if (passwordQuality <= 10)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryWeak",
                                                                                              LocalizationManager.UICulture);

                txtPasswordStrength.StyleContext.AddClass("passwordVeryWeak");
                return;
            }
            if (passwordQuality <= 30)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Weak",
                                                                                              LocalizationManager.UICulture);

                txtPasswordStrength.StyleContext.AddClass("passwordWeak");
                return;
            }
            if (passwordQuality <= 50)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Good",
                                                                                              LocalizationManager.UICulture);

                txtPasswordStrength.StyleContext.AddClass("passwordGood");
                return;
            }
            if (passwordQuality <= 70)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Strong",
                                                                                              LocalizationManager.UICulture);

                txtPasswordStrength.StyleContext.AddClass("passwordStrong");
                return;
            }
            if (passwordQuality < 100)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryStrong",
                                                                                              LocalizationManager.UICulture);

                txtPasswordStrength.StyleContext.AddClass("passwordVeryStrong");
                return;
            }
            // Only exactly 100 is Perfect; a score above 100 matches no band, so the classes stay
            // cleared and the previous text is left in place.
            if (passwordQuality == 100)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Perfect",
                                                                                              LocalizationManager.UICulture);

                txtPasswordStrength.StyleContext.AddClass("passwordPerfect");
                return;
            }
        }
    }
}
