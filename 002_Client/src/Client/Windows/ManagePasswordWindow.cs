/*
 * Shows a modal dialog for choosing a password. The user can type and confirm a password, fill one
 * in from the password generator, or choose no password. A live strength label is redrawn from the
 * data source's chosen strength method. OK closes with Ok only after three checks pass: the
 * password is not blank, it is valid for SQLite data sources, and the two entries match. The
 * caller reads the result from Password after the response.
 */
using Gdk;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Builder = Gtk.Builder;
using EventArgs = System.EventArgs;

namespace Client.Windows
{
    public class ManagePasswordWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtReEnterPassword;
        [Builder.Object] private readonly Entry txtPasswordStrength;
        [Builder.Object] private readonly Button butGenerate;
        [Builder.Object] private readonly Button butNoPassword;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Image imgPassword;
        [Builder.Object] private readonly Image imgGeneratePassword;

        #endregion

        #region Constructors

        public ManagePasswordWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private ManagePasswordWindow(Builder builder) : base(builder.GetRawOwnedObject("ManagePasswordWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgPassword.Pixbuf = (Pixbuf)ImageResources.RibbonChangePasswordLarge;
            imgGeneratePassword.Pixbuf = (Pixbuf)ImageResources.RibbonPasswordGeneratorSmall;

            // The default argument of -1 makes the strength label start out empty.
            SetPasswordStrength();
        }

        #endregion

        public string Password
        {
            get => txtPassword.Text;
            // The setter is private. It is used only to put a generated password into the first
            // entry and does not fill the confirmation entry.
            private set => txtPassword.Text = value;
        }

        /// <summary>
        /// Both entries are cleared before the Ok response, so a caller reading Password after Ok
        /// gets an empty string.
        /// </summary>
        private void OnNoPassword(object sender, EventArgs args)
        {
            txtPassword.Text = string.Empty;
            txtReEnterPassword.Text = string.Empty;

            Respond(ResponseType.Ok);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        /// <summary>
        /// The checks run in order, and each failure returns without a response, so the dialog
        /// stays open. A blank or whitespace-only password is ignored without any message. Invalid
        /// characters are reported before a mismatch is.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            if (string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                return;
            }

            if (!IsPasswordValid())
            {
                UIManager.ShowErrorMessage(string.Format(MsgResources.ThePasswordContainsAnInvalidCharacter, SQLiteConnectionDataSource.ForbiddenCharacters));
                return;
            }

            if (!IsPasswordMatch())
            {
                UIManager.ShowValidationMessage(MsgResources.YourPasswordsDonTMatch);
                return;
            }

            Respond(ResponseType.Ok);
            Hide();
        }

        private void OnGeneratePassword(object sender, EventArgs args)
        {
            Password = UIManager.ShowPasswordGenerator();
        }

        private bool IsPasswordValid()
        {
            return SQLiteConnectionDataSource.ValidatePassword(txtPassword.Text);
        }

        private bool IsPasswordMatch()
        {
            return string.Equals(txtPassword.Text, txtReEnterPassword.Text);
        }

        /// <summary>
        /// Only the Google, Default and Zxcvbn methods are handled, and Default uses the Zxcvbn
        /// estimator. Any other method leaves the label unchanged.
        /// </summary>
        private void OnPasswordChange(object sender, EventArgs args)
        {
            switch (ConnectionManager.DataSourceSettings.PasswordStrengthMethod)
            {
                case PasswordStrengthCalculator.Google:
                    SetPasswordStrength(PasswordQualityHelper.EstimatePasswordWithGoogleMethod(Password));
                    break;
                case PasswordStrengthCalculator.Default:
                case PasswordStrengthCalculator.Zxcvbn:
                    SetPasswordStrength(PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(Password));
                    break;
            }
        }

        /// <summary>
        /// Maps a score onto a label and a CSS class. Both -1 and 2 clear the text, and 1 means a
        /// popular password. After that the bands are: up to 10 very weak, up to 30 weak, up to 50
        /// good, up to 70 strong, below 100 very strong, and exactly 100 perfect. For example, 45
        /// passes the checks for 10 and 30 and shows Good. Zero and negative values other than -1
        /// fall into very weak. Scores above 100 match no branch, so the classes are cleared but
        /// the old text stays.
        /// </summary>
        private void SetPasswordStrength(int strengthValue = -1)
        {
            // Classes are cleared first so that the style from the previous score never remains
            // beside the new one.
            txtPasswordStrength.StyleContext.ClearClasses();
            if ((strengthValue == -1) || strengthValue == 2)
            {
                txtPasswordStrength.Text = string.Empty;
            }
            else if (strengthValue == 1)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_PopularPassword", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordPopular");
            }
            else if (strengthValue <= 10)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryWeak", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordVeryWeak");
            }
            else if (strengthValue <= 30)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Weak", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordWeak");
            }
            else if (strengthValue <= 50)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Good", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordGood");
            }
            else if (strengthValue <= 70)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Strong", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordStrong");
            }
            else if (strengthValue < 100)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryStrong", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordVeryStrong");
            }
            else if (strengthValue == 100)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Perfect", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordPerfect");
            }
        }
    }
}
