/*
 * Edits pronounceable generation: length, a case mode, digits, a "more pronounceable" option and
 * custom characters. The case-mode combo gets its rows only inside
 * LoadPasswordConfigurationIntoView. There the localized PronounceableCaseMode values are appended
 * with the label in column 0 and the enum value in column 1. SelectedCaseMode reads column 1 of
 * the active row, so Save depends on an earlier Load to offer the saved choice. Save sets Mode to
 * Pronounceable.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorPronounceableView : PasswordGeneratorModeView
    {
        public PasswordGeneratorPronounceableView(PasswordConfiguration passwordConfiguration)
            : this(passwordConfiguration, Helpers.BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/PasswordGenerator/PasswordGeneratorPronounceableView.cs"))
        { }

        private PasswordGeneratorPronounceableView(PasswordConfiguration passwordConfiguration, Builder builder)
            : base(builder.GetRawOwnedObject("PasswordGeneratorPronounceableView"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
        }

        /// <summary>
        /// With no active row, the getter returns AllMixedCaseNumbersAndSymbols. That happens when
        /// Load has not run or no row matched the stored mode.
        /// </summary>
        private PronounceableCaseMode SelectedCaseMode
        {
            get
            {
                TreeIter iter;
                // The cast relies on column 1 holding the enum value, as appended in
                // LoadPasswordConfigurationIntoView.
                return cbCaseMode.GetActiveIter(out iter) ? 
                    (PronounceableCaseMode) caseModeStore.GetValue(iter, 1) : 
                    PronounceableCaseMode.AllMixedCaseNumbersAndSymbols;
            }
        }

        public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
            newConfiguration.Length = spinPasswordLength.ValueAsInt;
            newConfiguration.PronounceableCaseMode = SelectedCaseMode;
            newConfiguration.IncludeDigits = chkDigits.Active;
            newConfiguration.MorePronounceable = chkMorePronounceable.Active;
            newConfiguration.CustomCharacters = txtIncludeChars.Text;
            newConfiguration.Mode = PasswordGeneratorMode.Pronounceable;
        }

        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
            // The row whose value matches the saved mode becomes the active one.
            caseModeStore.Clear();
            // The callback gets each mode and its display text. The text goes to column 0, which
            // the combo shows, and the mode goes to column 1.
            Helpers.EnumHelper.EachLocalizedValue<PronounceableCaseMode>((mode, value) =>
            {
                TreeIter iter = caseModeStore.AppendValues(value, mode);
                if (mode == passwordConfiguration.PronounceableCaseMode)
                {
                    // Activates a row as soon as it is appended. If no mode equals the stored one,
                    // no row is active and SelectedCaseMode falls back to its default.
                    cbCaseMode.SetActiveIter(iter);
                }
            });

            spinPasswordLength.Value = passwordConfiguration.Length;
            chkDigits.Active = passwordConfiguration.IncludeDigits;
            chkMorePronounceable.Active = passwordConfiguration.MorePronounceable;
            txtIncludeChars.Text = passwordConfiguration.CustomCharacters;
        }

        #region Builder

        [Builder.Object] private readonly SpinButton spinPasswordLength;
        [Builder.Object] private readonly ComboBox cbCaseMode;
        [Builder.Object] private readonly CheckButton chkDigits;
        [Builder.Object] private readonly CheckButton chkMorePronounceable;
        [Builder.Object] private readonly Entry txtIncludeChars;
        [Builder.Object] private readonly ListStore caseModeStore;

        #endregion
    }
}
