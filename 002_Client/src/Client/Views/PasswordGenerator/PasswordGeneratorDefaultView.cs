/*
 * Edits the simple password settings: minimum length and minimum counts of lowercase, uppercase,
 * numeric and symbol characters. Saving writes each count to both the flat configuration fields
 * and the nested Complexity object. It also turns each count into an include flag and sets Mode to
 * Default. Loading reads only the flat fields.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;


namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorDefaultView : PasswordGeneratorModeView
    {
        public PasswordGeneratorDefaultView(PasswordConfiguration passwordConfiguration)
            : this(passwordConfiguration, Helpers.BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/PasswordGenerator/PasswordGeneratorDefaultView.cs"))
        { }

        private PasswordGeneratorDefaultView(PasswordConfiguration passwordConfiguration, Builder builder)
            : base(builder.GetRawOwnedObject("PasswordGeneratorDefaultView"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
        }

        public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
            // Creates Complexity only when it is absent, so the chained assignments below have a
            // target; an existing Complexity is updated in place.
            if (newConfiguration.Complexity == null)
            {
                newConfiguration.Complexity = new PasswordComplexity();
            }

            // The chained assignment stores the spin value in Complexity and then the same value
            // in the flat field: a length of 12 sets both to 12.
            newConfiguration.Length = newConfiguration.Complexity.MinimumLengthCount = spinMinimumLength.ValueAsInt;
            newConfiguration.LowerCaseMin = newConfiguration.Complexity.MinimumLowerCaseCount = spinMinimumLowercase.ValueAsInt;
            newConfiguration.UpperCaseMin = newConfiguration.Complexity.MinimumUpperCaseCount = spinMinimumUppercase.ValueAsInt;
            newConfiguration.DigitsMin = newConfiguration.Complexity.MinimumNumericCount = spinMinimumNumeric.ValueAsInt;
            newConfiguration.SpecialCharMin = newConfiguration.Complexity.MinimumSymbolCount = spinMinimumSymbol.ValueAsInt;
            // A category is included only when its minimum is above zero: 0 excludes it, and 1 or
            // more includes it.
            newConfiguration.IncludeLowerCase = spinMinimumLowercase.ValueAsInt > 0;
            newConfiguration.IncludeUpperCase = spinMinimumUppercase.ValueAsInt > 0;
            newConfiguration.IncludeDigits = spinMinimumNumeric.ValueAsInt > 0;
            newConfiguration.IncludeSpecialChar = spinMinimumSymbol.ValueAsInt > 0;
            newConfiguration.Mode = PasswordGeneratorMode.Default;
        }

        /// <summary>
        /// Reads the flat fields, not Complexity, so Complexity counts that differ from them are
        /// not shown. No include flags are read; they follow from the counts on save.
        /// </summary>
        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
            spinMinimumLowercase.Value = passwordConfiguration.LowerCaseMin;
            spinMinimumUppercase.Value = passwordConfiguration.UpperCaseMin;
            spinMinimumNumeric.Value = passwordConfiguration.DigitsMin;
            spinMinimumSymbol.Value = passwordConfiguration.SpecialCharMin;
            spinMinimumLength.Value = passwordConfiguration.Length;
        }

        #region Builder

        [Builder.Object] private readonly SpinButton spinMinimumLength;
        [Builder.Object] private readonly SpinButton spinMinimumLowercase;
        [Builder.Object] private readonly SpinButton spinMinimumUppercase;
        [Builder.Object] private readonly SpinButton spinMinimumNumeric;
        [Builder.Object] private readonly SpinButton spinMinimumSymbol;

        #endregion
    }
}
