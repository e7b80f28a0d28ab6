/*
 * Insensitive entry that rates a password and shows a localized verdict with a matching CSS class.
 * An optional source entry drives it through its Changed signal, using the secret of a
 * PasswordEntry rather than its placeholder. Scores from the estimator chosen in the data source
 * settings are bucketed into text and style, with -1 meaning blank and 2 meaning forbidden.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Controls
{
    public class PasswordStrengthEntry : Entry
    {
        /// <summary>
        /// For a PasswordEntry the real Password is rated, so placeholder asterisks are never
        /// scored; any other Entry is rated on its Text.
        /// </summary>
        public PasswordStrengthEntry(IntPtr raw, Entry entry) : this(raw)
        {
            entry.Changed += (sender, args) =>
            {
                var pwdBox = sender as PasswordEntry;
                if (pwdBox != null)
                {
                    SetPasswordStrength(pwdBox.Password);
                }
                else
                {
                    if (sender is Entry txtBox)
                    {
                        SetPasswordStrength(txtBox.Text);
                    }
                }
            };
        }
        

        public PasswordStrengthEntry(IntPtr raw) : base(raw)
        {
            // Insensitive so the user cannot edit it, with its text centered.
            Sensitive = false;
            Alignment = 0.5f;
        }

        public void SetPasswordStrength(string password)
        {
            // Stays -1, giving blank text, for empty input or an estimator setting other than the
            // three handled below.
            var strength = -1;

            // The forbidden list is checked before the estimator, even for empty input.
            if (IsForbiddenPassword(password))
            {
                strength = 2;
            }
            else if (!string.IsNullOrEmpty(password))
            {
                switch (EngineCurrencyManager.CurrentUIEngine.DataSourceSettings.PasswordStrengthMethod)
                {
                    case PasswordStrengthCalculator.Google:
                        {
                            strength = PasswordQualityHelper.EstimatePasswordWithGoogleMethod(password);
                            break;
                        }
                    case PasswordStrengthCalculator.Daldevel:
                    // Daldevel and Zxcvbn both use the zxcvbn estimator.
                    case PasswordStrengthCalculator.Zxcvbn:
                        {
                            strength = PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(password);
                            break;
                        }
                }
            }

            // Classes are cleared before each update so only one verdict style applies.
            StyleContext.ClearClasses();

            // Buckets: 1 popular, up to 10 very weak, 30 weak, 50 good, 70 strong, below 100 very
            // strong, exactly 100 perfect; e.g. 45 gives Good. A score above 100 matches no
            // branch, leaving the classes cleared and the text unchanged.
            if (strength == -1)
            {
                Text = string.Empty;
            }
            else if (strength == 2)
            {
                Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Forbidden", LocalizationManager.UICulture);
                StyleContext.AddClass("passwordForbidden");
            }
            else if (strength == 1)
            {
                Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_PopularPassword", LocalizationManager.UICulture);
                StyleContext.AddClass("passwordPopular");
            }
            else if (strength <= 10)
            {
                Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryWeak", LocalizationManager.UICulture);
                StyleContext.AddClass("passwordVeryWeak");
            }
            else if (strength <= 30)
            {
                Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Weak", LocalizationManager.UICulture);
                StyleContext.AddClass("passwordWeak");
            }
            else if (strength <= 50)
            {
                Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Good", LocalizationManager.UICulture);
                StyleContext.AddClass("passwordGood");
            }
            else if (strength <= 70)
            {
                Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Strong", LocalizationManager.UICulture);
                StyleContext.AddClass("passwordStrong");
            }
            else if (strength < 100)
            {
                Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryStrong", LocalizationManager.UICulture);
                StyleContext.AddClass("passwordVeryStrong");
            }
            else if (strength == 100)
            {
                Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Perfect", LocalizationManager.UICulture);
                StyleContext.AddClass("passwordPerfect");
            }
        }
        
        /// <summary>
        /// Exact, case-sensitive comparison against each entry returned by GetForbiddenPasswords.
        /// </summary>
        private bool IsForbiddenPassword(string password)
        {
            var forbidden = PasswordQualityHelper.GetForbiddenPasswords();

            foreach (var str in forbidden)
            {
                if (password == str) return true;
            }

            return false;
        }
    }

}
