/*
 * Edits pattern-based generation: a combo box with an entry for the pattern, and a checkbox for
 * shuffling the produced characters. The combo's list is filled from the most-recently-used
 * patterns in the global options, in the constructor and on each later LoadMruPatterns call. Save
 * copies the pattern text and shuffle flag and sets Mode to Pattern; Load does the reverse. The
 * info button opens a help window.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Pixbuf = Gdk.Pixbuf;



namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorPatternView : PasswordGeneratorModeView
    {
        public PasswordGeneratorPatternView(PasswordConfiguration passwordConfiguration)
            : this(passwordConfiguration, Helpers.BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/PasswordGenerator/PasswordGeneratorPatternView.cs"))
        { }

        private PasswordGeneratorPatternView(PasswordConfiguration passwordConfiguration, Builder builder)
            : base(builder.GetRawOwnedObject("PasswordGeneratorPatternView"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            imgPatternInfo.Pixbuf = (Pixbuf)ImageResources.RibbonInformationSmall;
            LoadMruPatterns();
        }

        /// <summary>
        /// Clears the store first, so repeated calls replace the rows instead of adding duplicates.
        /// An empty array leaves the list empty.
        /// </summary>
        public void LoadMruPatterns()
        {
            patternStore.Clear();

            if (OptionManager.Options.PasswordGenerator.MRUPatternArray.Length != 0)
            {
                foreach (var mruPattern in OptionManager.Options.PasswordGenerator.MRUPatternArray)
                {
                    // One row per stored pattern, in array order.
                    patternStore.AppendValues(mruPattern);
                }                
            }
        }

        public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
            // Reads the combo's embedded entry, so a typed pattern that is not in the list is
            // saved too.
            newConfiguration.Pattern = cbPattern.Entry.Text;
            newConfiguration.PatternShuffleCharacters = chkShuffleCharacters.Active;
            newConfiguration.Mode = PasswordGeneratorMode.Pattern;
        }

        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
            cbPattern.Entry.Text = passwordConfiguration.Pattern;
            chkShuffleCharacters.Active = passwordConfiguration.PatternShuffleCharacters;
        }

        #region Event

        /// <summary>
        /// Each click creates a new help window and runs it.
        /// </summary>
        private void OnPatternInfo(object sender, EventArgs args)
        {
            var window = new Client.Windows.PasswordGenerator.PatternHelpWindow();
            window.Run();
        }

        #endregion

        #region Builder

        [Builder.Object] private readonly ComboBox cbPattern;
        [Builder.Object] private readonly Entry txtPattern;
        [Builder.Object] private readonly ListStore patternStore;
        [Builder.Object] private readonly CheckButton chkShuffleCharacters;
        [Builder.Object] private readonly Button butPatternInfo;
        [Builder.Object] private readonly Image imgPatternInfo;

        #endregion
    }
}
