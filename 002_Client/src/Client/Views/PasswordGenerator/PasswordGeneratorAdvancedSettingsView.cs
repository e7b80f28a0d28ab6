/*
 * Edits the advanced password settings: length, one include flag and minimum count per character
 * category, custom characters to include or exclude, and an XML-compliance switch. The private
 * constructor loads the grid from a builder and fills the widget fields, so that must happen
 * before any other member runs. LoadPasswordConfigurationIntoView copies a PasswordConfiguration
 * into the widgets. SaveToPasswordConfiguration copies the widgets back, saving a category's
 * minimum only while its checkbox is active, and sets Mode to Advanced. The OnToggle handlers
 * enable each minimum spin button only while the checkbox that sent the event is active.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;


namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorAdvancedSettingsView : PasswordGeneratorModeView
    {
        /// <summary>
        /// Only creates the builder and hands it to the private constructor; widget values are
        /// filled by a separate call to LoadPasswordConfigurationIntoView.
        /// </summary>
        public PasswordGeneratorAdvancedSettingsView(PasswordConfiguration passwordConfiguration)
            : this(passwordConfiguration, Helpers.BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/PasswordGenerator/PasswordGeneratorAdvancedSettingsView.cs"))
        { }

        /// <summary>
        /// The base wraps the native handle of the builder object with this ID, so this instance is
        /// the grid defined in the layout, not a new empty one.
        /// </summary>
        private PasswordGeneratorAdvancedSettingsView(PasswordConfiguration passwordConfiguration, Builder builder)
            : base(builder.GetRawOwnedObject("PasswordGeneratorAdvancedSettingsView"))
        {
            // Assigns the [Builder.Object] fields and connects the handlers; every line below
            // dereferences those fields.
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            // These suffixes are appended after Translate, so they follow the label text as it
            // stands after that call. chkAnsi and chkXml get no suffix.
            chkUpperCase.Label += " (A, B, C, ...)";
            chkLowerCase.Label += " (a, b, c, ...)";
            chkDigits.Label += " (0, 1, 2, ...)";
            chkMinus.Label += " (-)";
            chkUnderline.Label += " (_)";
            chkSpace.Label += " ( )";
            chkSpecial.Label += " (!, $, %, &, ...)";
            chkBrackets.Label += @" ([, ], {, }, (, ), <, >)";
        }

        /// <summary>
        /// Every field is overwritten from the widgets. A minimum is saved as 0 whenever its
        /// category is unchecked, even if the spin button still holds a value: spinDigits at 3 with
        /// chkDigits off gives DigitsMin 0 and IncludeDigits false.
        /// </summary>
        public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
            newConfiguration.Length = spinPasswordLength.ValueAsInt;
            newConfiguration.IncludeUpperCase = chkUpperCase.Active;
            newConfiguration.IncludeLowerCase = chkLowerCase.Active;
            newConfiguration.IncludeDigits = chkDigits.Active;
            newConfiguration.IncludeSpecialChar = chkSpecial.Active;
            newConfiguration.IncludeHighAnsi = chkAnsi.Active;
            newConfiguration.IncludeMinus = chkMinus.Active;
            newConfiguration.IncludeUnderline = chkUnderline.Active;
            newConfiguration.IncludeSpace = chkSpace.Active;
            newConfiguration.IncludeBrackets = chkBrackets.Active;
            // The entry text is stored as typed. txtExcludeChars feeds CustomExcludeCharacters, a
            // different property from the ExcludeCharacters list built below.
            newConfiguration.CustomCharacters = txtIncludeChars.Text;
            newConfiguration.CustomExcludeCharacters = txtExcludeChars.Text;
            newConfiguration.BracketsMin = chkBrackets.Active ? spinBrackets.ValueAsInt : 0;
            newConfiguration.DigitsMin = chkDigits.Active ? spinDigits.ValueAsInt : 0;
            newConfiguration.HighAnsiMin = chkAnsi.Active ? spinAnsi.ValueAsInt : 0;
            newConfiguration.LowerCaseMin = chkLowerCase.Active ? spinLowerCase.ValueAsInt : 0;
            newConfiguration.UpperCaseMin = chkUpperCase.Active ? spinUpperCase.ValueAsInt : 0;
            newConfiguration.MinusMin = chkMinus.Active ? spinMinus.ValueAsInt : 0;
            newConfiguration.SpaceMin = chkSpace.Active ? spinSpace.ValueAsInt : 0;
            newConfiguration.UnderlineMin = chkUnderline.Active ? spinUnderline.ValueAsInt : 0;
            newConfiguration.SpecialCharMin = chkSpecial.Active ? spinSpecial.ValueAsInt : 0;
            // This minimum has no checkbox; it depends on whether the include text is empty. Empty
            // text gives 0 whatever spinIncludeChars shows.
            newConfiguration.CustomCharactersMin = !string.IsNullOrEmpty(txtIncludeChars.Text) ? spinIncludeChars.ValueAsInt : 0;
            
            // The five characters that are markup-sensitive in XML are in the exclusion list, once,
            // only while the box is checked.
            newConfiguration.XmlCompliant = chkXml.Active;
            // Replace removes the five characters only as one contiguous run in this order, the
            // form the append below writes. That keeps repeated saves from stacking copies.
            // Example: "xyz&<>'\"" becomes "xyz", then again "xyz&<>'\"" if the box is checked. A
            // null list stays null here, and the append then yields just the five characters.
            newConfiguration.ExcludeCharacters = newConfiguration.ExcludeCharacters?.Replace("&<>'\"", string.Empty);
            if (chkXml.Active)
            {
                newConfiguration.ExcludeCharacters += "&<>'\"";
            }

            // Marks this view as the one that produced the configuration.
            newConfiguration.Mode = PasswordGeneratorMode.Advanced;
        }

        /// <summary>
        /// Each spin button gets its stored minimum even when the matching category is off.
        /// ExcludeCharacters is not read; only the XmlCompliant flag is restored, to chkXml.
        /// </summary>
        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
            spinPasswordLength.Value = passwordConfiguration.Length;
            chkUpperCase.Active = passwordConfiguration.IncludeUpperCase;
            chkLowerCase.Active = passwordConfiguration.IncludeLowerCase;
            chkDigits.Active = passwordConfiguration.IncludeDigits;
            chkSpecial.Active = passwordConfiguration.IncludeSpecialChar;
            chkAnsi.Active = passwordConfiguration.IncludeHighAnsi;
            chkMinus.Active = passwordConfiguration.IncludeMinus;
            chkUnderline.Active = passwordConfiguration.IncludeUnderline;
            chkSpace.Active = passwordConfiguration.IncludeSpace;
            chkBrackets.Active = passwordConfiguration.IncludeBrackets;
            chkXml.Active = passwordConfiguration.XmlCompliant;
            txtIncludeChars.Text = passwordConfiguration.CustomCharacters;
            txtExcludeChars.Text = passwordConfiguration.CustomExcludeCharacters;
            spinBrackets.Value = passwordConfiguration.BracketsMin;
            spinDigits.Value = passwordConfiguration.DigitsMin;
            spinAnsi.Value = passwordConfiguration.HighAnsiMin;
            spinLowerCase.Value = passwordConfiguration.LowerCaseMin;
            spinUpperCase.Value = passwordConfiguration.UpperCaseMin;
            spinMinus.Value = passwordConfiguration.MinusMin;
            spinSpace.Value = passwordConfiguration.SpaceMin;
            spinUnderline.Value = passwordConfiguration.UnderlineMin;
            spinSpecial.Value = passwordConfiguration.SpecialCharMin;
            spinIncludeChars.Value = passwordConfiguration.CustomCharactersMin;
        }

        #region Event

        /// <summary>
        /// Each toggle handler casts the sender to CheckButton, so it must be connected to a check
        /// button. A disabled spin button keeps its value, and saving ignores that value.
        /// </summary>
        private void OnToggleUpperCase(object sender, EventArgs args)
        {
            spinUpperCase.Sensitive = ((CheckButton)sender).Active;
        }

        private void OnToggleLowerCase(object sender, EventArgs args)
        {
            spinLowerCase.Sensitive = ((CheckButton)sender).Active;
        }

        private void OnToggleDigits(object sender, EventArgs args)
        {
            spinDigits.Sensitive = ((CheckButton)sender).Active;
        }

        private void OnToggleMinus(object sender, EventArgs args)
        {
            spinMinus.Sensitive = ((CheckButton)sender).Active;
        }

        private void OnToggleUnderline(object sender, EventArgs args)
        {
            spinUnderline.Sensitive = ((CheckButton)sender).Active;
        }

        private void OnToggleSpace(object sender, EventArgs args)
        {
            spinSpace.Sensitive = ((CheckButton)sender).Active;
        }

        private void OnToggleSpecial(object sender, EventArgs args)
        {
            spinSpecial.Sensitive = ((CheckButton)sender).Active;
        }

        private void OnToggleBrackets(object sender, EventArgs args)
        {
            spinBrackets.Sensitive = ((CheckButton)sender).Active;
        }

        private void OnToggleAnsi(object sender, EventArgs args)
        {
            spinAnsi.Sensitive = ((CheckButton)sender).Active;
        }

        #endregion

        #region Builder

        /// <summary>
        /// Assigned by Autoconnect in the private constructor, matched to the builder's objects by
        /// field name.
        /// </summary>
        [Builder.Object] private readonly SpinButton spinPasswordLength;
        [Builder.Object] private readonly SpinButton spinUpperCase;
        [Builder.Object] private readonly SpinButton spinLowerCase;
        [Builder.Object] private readonly SpinButton spinDigits;
        [Builder.Object] private readonly SpinButton spinMinus;
        [Builder.Object] private readonly SpinButton spinUnderline;
        [Builder.Object] private readonly SpinButton spinSpace;
        [Builder.Object] private readonly SpinButton spinSpecial;
        [Builder.Object] private readonly SpinButton spinBrackets;
        [Builder.Object] private readonly SpinButton spinAnsi;
        [Builder.Object] private readonly SpinButton spinIncludeChars;
        [Builder.Object] private readonly CheckButton chkUpperCase;
        [Builder.Object] private readonly CheckButton chkLowerCase;
        [Builder.Object] private readonly CheckButton chkDigits;
        [Builder.Object] private readonly CheckButton chkMinus;
        [Builder.Object] private readonly CheckButton chkUnderline;
        [Builder.Object] private readonly CheckButton chkSpace;
        [Builder.Object] private readonly CheckButton chkSpecial;
        [Builder.Object] private readonly CheckButton chkBrackets;
        [Builder.Object] private readonly CheckButton chkAnsi;
        [Builder.Object] private readonly CheckButton chkXml;
        [Builder.Object] private readonly Entry txtIncludeChars;
        [Builder.Object] private readonly Entry txtExcludeChars;

        #endregion
    }
}
