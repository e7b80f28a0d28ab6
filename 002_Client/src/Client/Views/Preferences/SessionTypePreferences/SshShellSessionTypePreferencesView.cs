/*
 * Edits the SSH shell terminal options: several enum-valued combos, a multiline-paste warning
 * flag, the font and twenty palette colors. The constructor copies each value from
 * OptionManager.Options, mostly from its Terminal part, into its widget. Save reads every widget
 * back, and GetComboValue keeps the stored value when a combo has no selection. Colors are stored
 * as hex strings: GetColorFromString parses them into Gdk RGBA on load, and ToHexColor formats
 * them on save. OnRestoreDefaults changes only the color buttons, and nothing reaches the options
 * until Save runs.
 */
#pragma warning disable 0169, 0649
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.SessionTypePreferences
{
    public class SshShellSessionTypePreferencesView : Client.Views.Preferences.BasePreferencesView, Client.Interfaces.ISettingPage
    {
        /// <summary>
        /// Font picker. The constructor gives it one string made of the family and a size, and Save
        /// reads the family and the size back separately.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly FontButton butFont;
        /// <summary>
        /// Each combo is filled by PopulateLocalized and read back from column 1 in Save through
        /// GetComboValue.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ComboBox cbBackspaceKeyMode;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ComboBox cbCopyMode;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ComboBox cbDisableKeypadMode;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ComboBox cbInitialKeypadMode;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ComboBox cbInteractiveAuthentication;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ComboBox cbLogOverwriteMode;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ComboBox cbResetScrollOnDisplay;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly CheckButton chkWarnOnMultilinePaste;
        /// <summary>
        /// The four buttons from here to butCursorText hold the default text, background and cursor
        /// colors. The sixteen after them are the normal and bright variants of eight palette
        /// colors.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butForeground;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butBackground;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butCursor;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butCursorText;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butBlackNormal;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butBlackBright;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butRedNormal;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butRedBright;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butGreenNormal;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butGreenBright;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butYellowNormal;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butYellowBright;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butBlueNormal;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butBlueBright;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butMagentaNormal;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butMagentaBright;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butCyanNormal;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butCyanBright;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butWhiteNormal;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ColorButton butWhiteBright;

        public SshShellSessionTypePreferencesView() : this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Preferences/SessionTypePreferences/SshShellSessionTypePreferencesView.cs"))
        {
        }

        private SshShellSessionTypePreferencesView(Gtk.Builder builder) : base(builder.GetRawOwnedObject("SshShellSessionTypePreferencesView"))
        {
            // Binds the widget fields above by name; every later line assumes they are already
            // set.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.Name = "SshShell";
            this.Title = BusinessResources.ConnectionType_SSHShell;


            // Title of the font chooser dialog that the button opens.
            this.butFont.Title = UIResources.lblTerminalFont;

            // DefaultBoolean options are shown as combos, which keep every value selectable,
            // unlike the two-state check button used below for the paste warning.
            this.cbResetScrollOnDisplay.PopulateLocalized<DefaultBoolean>(value => value == OptionManager.Options.Terminal.ResetScrollOnDisplay);
            this.cbInteractiveAuthentication.PopulateLocalized<DefaultBoolean>(value => value == OptionManager.Options.Terminal.InteractiveAuthOnTerminal);

            // TerminalCopyMode sits directly on Options, not on Options.Terminal like its
            // neighbours; Save writes it back to the same place.
            this.cbCopyMode.PopulateLocalized<TerminalCopyMode>(value => value == OptionManager.Options.TerminalCopyMode);
            this.cbLogOverwriteMode.PopulateLocalized<TerminalLogOverwriteMode>(value => value == OptionManager.Options.Terminal.LogOverwriteMode);
            this.cbDisableKeypadMode.PopulateLocalized<DefaultBoolean>(value => value == OptionManager.Options.Terminal.DisableKeypadMode);
            this.cbInitialKeypadMode.PopulateLocalized<TerminalKeypadMode>(value => value == OptionManager.Options.Terminal.KeypadMode);
            this.cbBackspaceKeyMode.PopulateLocalized<TerminalBackspaceKeyMode>(value => value == OptionManager.Options.Terminal.BackspaceKeyMode);

            // The check button has two states for a DefaultBoolean, so anything other than No
            // shows as checked. Save maps checked to Default and unchecked to No, so any stored
            // value other than No and Default turns into Default once Save runs.
            this.chkWarnOnMultilinePaste.Active = OptionManager.Options.Terminal.WarnOnMultilinePaste != DefaultBoolean.No;

            // Each stored color string is parsed into an RGBA for its button. These pairs match
            // one to one with the writes in Save and the literals in OnRestoreDefaults.
            this.butForeground.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultForeground);
            this.butBackground.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultBackground);
            // butCursor maps to the cursor background and butCursorText to the cursor foreground;
            // Save keeps the same pairing.
            this.butCursor.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorCursorBackground);
            this.butCursorText.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorCursorForeground);
            this.butBlackNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlack);
            this.butBlackBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlack);
            this.butRedNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalRed);
            this.butRedBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightRed);
            this.butGreenNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalGreen);
            this.butGreenBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightGreen);
            this.butYellowNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalYellow);
            this.butYellowBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightYellow);
            this.butBlueNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlue);
            this.butBlueBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlue);
            this.butMagentaNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalMagenta);
            this.butMagentaBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightMagenta);
            this.butCyanNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalCyan);
            this.butCyanBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightCyan);
            this.butWhiteNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalWhite);
            this.butWhiteBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightWhite);

            // With no stored family, the button keeps whatever font the builder gave it.
            if (!string.IsNullOrEmpty(OptionManager.Options.Terminal.Font))
            {
                // FontHeight is shortened by its length in characters: five or more keep the first
                // two, exactly four keep the first one, and fewer are kept whole. Save stores
                // butFont.FontSize, which GTK gives in Pango units of 1024 per point, so 11264
                // becomes "11" and 9216 becomes "9".
                string val = OptionManager.Options.Terminal.FontHeight.ToString();

                if(val.Length >= 5)
                    val = val.Substring(0, 2);
                else if(val.Length == 4)
                    val = val.Substring(0, 1);

                // The family and the size are joined by a space, for example "Monospace 11", the
                // family-then-size form of a Pango font description.
                this.butFont.Font = OptionManager.Options.Terminal.Font + " " + val;
            }
        }

        public bool Save()
        {
            // Each call passes the option's current value as the fallback, so a combo with no
            // selection leaves its setting as it was.
            OptionManager.Options.Terminal.ResetScrollOnDisplay = this.GetComboValue(this.cbResetScrollOnDisplay, 1, OptionManager.Options.Terminal.ResetScrollOnDisplay);
            OptionManager.Options.Terminal.InteractiveAuthOnTerminal = this.GetComboValue(this.cbInteractiveAuthentication, 1, OptionManager.Options.Terminal.InteractiveAuthOnTerminal);
            OptionManager.Options.TerminalCopyMode = this.GetComboValue(this.cbCopyMode, 1, OptionManager.Options.TerminalCopyMode);
            OptionManager.Options.Terminal.LogOverwriteMode = this.GetComboValue(this.cbLogOverwriteMode, 1, OptionManager.Options.Terminal.LogOverwriteMode);
            OptionManager.Options.Terminal.DisableKeypadMode = this.GetComboValue(this.cbDisableKeypadMode, 1, OptionManager.Options.Terminal.DisableKeypadMode);
            OptionManager.Options.Terminal.KeypadMode = this.GetComboValue(this.cbInitialKeypadMode, 1, OptionManager.Options.Terminal.KeypadMode);
            OptionManager.Options.Terminal.BackspaceKeyMode = this.GetComboValue(this.cbBackspaceKeyMode, 1, OptionManager.Options.Terminal.BackspaceKeyMode);

            OptionManager.Options.Terminal.WarnOnMultilinePaste = this.chkWarnOnMultilinePaste.Active ? DefaultBoolean.Default : DefaultBoolean.No;
            // ToHexColor turns each button's RGBA back into a string for the same option the
            // constructor read it from.
            OptionManager.Options.SSHTerminalColorDefaultForeground = this.butForeground.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorDefaultBackground = this.butBackground.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorCursorBackground = this.butCursor.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorCursorForeground = this.butCursorText.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalBlack = this.butBlackNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightBlack = this.butBlackBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalRed = this.butRedNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightRed = this.butRedBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalGreen = this.butGreenNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightGreen = this.butGreenBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalYellow = this.butYellowNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightYellow = this.butYellowBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalBlue = this.butBlueNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightBlue = this.butBlueBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalMagenta = this.butMagentaNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightMagenta = this.butMagentaBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalCyan = this.butCyanNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightCyan = this.butCyanBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalWhite = this.butWhiteNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightWhite = this.butWhiteBright.Rgba.ToHexColor();

            // Size and family are stored apart. FontSize is in Pango units, which the constructor
            // shortens again on the next load, and FontFamily.Name carries only the family,
            // without size or style.
            OptionManager.Options.Terminal.FontHeight = this.butFont.FontSize;
            OptionManager.Options.Terminal.Font = this.butFont.FontFamily.Name;



            // No value here is validated, so saving this page always succeeds.
            return true;
        }

        /// <summary>
        /// Parses a color string such as "#BBBBBB" into a new RGBA with Gdk's parser; both the
        /// stored option strings and the reset literals go through it.
        /// </summary>
        private RGBA GetColorFromString(string colorInformation)
        {
            RGBA color = new RGBA();
            color.Parse(colorInformation);
            return color;
        }

        /// <summary>
        /// Reads the given column of the active row and casts it to T. It returns defaultValue when
        /// no row is active or the cell holds null, which lets Save pass the current option so an
        /// unselected combo changes nothing.
        /// </summary>
        private T GetComboValue<T> (ComboBox cb, int column, T defaultValue)
        {
            if (!cb.GetActiveIter(out var iter))
                return defaultValue;
            
            var val = (T)(cb.Model as ListStore)?.GetValue(iter, column);

            if (val == null)
                return defaultValue;
            else
                return val;
        }

        /// <summary>
        /// Resets only the twenty color buttons to fixed hex values; the combos, the paste check
        /// and the font are left alone, and the options change only when Save runs later.
        /// </summary>
        private void OnRestoreDefaults(object sender, EventArgs args)
        {
            // The first four calls set text, background, cursor and cursor text; the rest set each
            // palette color, normal before bright.
            this.butForeground.Rgba = this.GetColorFromString("#BBBBBB");
            this.butBackground.Rgba = this.GetColorFromString("#000000");
            this.butCursor.Rgba = this.GetColorFromString("#00FF00");
            this.butCursorText.Rgba = this.GetColorFromString("#000000");
            this.butBlackNormal.Rgba = this.GetColorFromString("#000000");
            this.butBlackBright.Rgba = this.GetColorFromString("#555555");
            this.butRedNormal.Rgba = this.GetColorFromString("#BB0000");
            this.butRedBright.Rgba = this.GetColorFromString("#FF5555");
            this.butGreenNormal.Rgba = this.GetColorFromString("#00BB00");
            this.butGreenBright.Rgba = this.GetColorFromString("#55FF55");
            this.butYellowNormal.Rgba = this.GetColorFromString("#BBBB00");
            this.butYellowBright.Rgba = this.GetColorFromString("#FFFF55");
            this.butBlueNormal.Rgba = this.GetColorFromString("#0000BB");
            this.butBlueBright.Rgba = this.GetColorFromString("#5555FF");
            this.butMagentaNormal.Rgba = this.GetColorFromString("#BB00BB");
            this.butMagentaBright.Rgba = this.GetColorFromString("#FF55FF");
            this.butCyanNormal.Rgba = this.GetColorFromString("#00BBBB");
            this.butCyanBright.Rgba = this.GetColorFromString("#55FFFF");
            this.butWhiteNormal.Rgba = this.GetColorFromString("#BBBBBB");
            this.butWhiteBright.Rgba = this.GetColorFromString("#FFFFFF");
        }
    }
}
