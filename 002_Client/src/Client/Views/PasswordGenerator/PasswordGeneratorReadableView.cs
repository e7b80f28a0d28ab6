/*
 * Edits readable generation, set by three counts: syllables, numeric characters and symbols. Save
 * copies the three spin values and sets Mode to Readable. Load sets the spin buttons from the same
 * three fields. No other configuration field is read or written.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorReadableView : PasswordGeneratorModeView
    {
        public PasswordGeneratorReadableView(PasswordConfiguration passwordConfiguration)
            : this(passwordConfiguration, Helpers.BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/PasswordGenerator/PasswordGeneratorReadableView.cs"))
        { }

        private PasswordGeneratorReadableView(PasswordConfiguration passwordConfiguration, Builder builder)
            : base(builder.GetRawOwnedObject("PasswordGeneratorReadableView"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
        }

        public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
            newConfiguration.Syllables = spinSyllables.ValueAsInt;
            newConfiguration.Numerics = spinNumeric.ValueAsInt;
            newConfiguration.Symbols = spinSymbols.ValueAsInt;
            newConfiguration.Mode = PasswordGeneratorMode.Readable;
        }

        /// <summary>
        /// GTK clamps a spin button's value to its adjustment range, so a stored count outside that
        /// range is shown at the nearest limit. That limit is what the next save writes back.
        /// </summary>
        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
            spinSyllables.Value = passwordConfiguration.Syllables;
            spinNumeric.Value = passwordConfiguration.Numerics;
            spinSymbols.Value = passwordConfiguration.Symbols;
        }

        #region Builder

        [Builder.Object] private readonly SpinButton spinSyllables;
        [Builder.Object] private readonly SpinButton spinNumeric;
        [Builder.Object] private readonly SpinButton spinSymbols;

        #endregion
    }
}
