/*
 * Shows and edits the terminal settings of an SSH shell connection: scrollback, the password
 * prompt, the font and the colour palette. The constructor builds the widget tree from the
 * builder, binds the fields and translates it, and then LoadSettings copies values from the
 * Connection into the widgets. Save later copies them back into connection.Terminal, and returns
 * false if a required combo has no active row. The colours tab holds two sets of colour buttons:
 * one shows the global option colours, and the other holds the per-connection colours, which are
 * the only ones read back. The combo change handlers switch which font and colour panes are shown,
 * and OnRestoreDefaults refills the per-connection set with a fixed palette.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public class SshShellConnectionSettingsTerminalView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// Column of the list stores that holds a row's enum value. Both constants are 1, so the
        /// reset-scroll, colours and font-mode combos all read their value from the same column.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;
        private const int COMBO_FONT_MODE_VALUE_INDEX = 1;

        [UI] private readonly ComboBox cbResetScrollOnDisplay;
        [UI] private readonly ListStore resetScrollOnDisplayStore;
        [UI] private readonly SpinButton spinMaxScrollbackLines;
        [UI] private readonly Entry txtPasswordString;
        [UI] private readonly FontButton butFont;
        [UI] private readonly Stack stkColors;
        [UI] private readonly ComboBox cbColors;
        [UI] private readonly ComboBox cbFontMode;
        [UI] private readonly ListStore colorsStore;
        [UI] private readonly ScrolledWindow scrollFont;
        /// <summary>
        /// Buttons without the Custom suffix are filled from the global OptionManager options, and
        /// Save never reads them.
        /// </summary>
        [UI] private readonly ColorButton butForeground;
        [UI] private readonly ColorButton butBackground;
        [UI] private readonly ColorButton butCursor;
        [UI] private readonly ColorButton butCursorText;
        [UI] private readonly ColorButton butBlackNormal;
        [UI] private readonly ColorButton butBlackBright;
        [UI] private readonly ColorButton butRedNormal;
        [UI] private readonly ColorButton butRedBright;
        [UI] private readonly ColorButton butGreenNormal;
        [UI] private readonly ColorButton butGreenBright;
        [UI] private readonly ColorButton butYellowNormal;
        [UI] private readonly ColorButton butYellowBright;
        [UI] private readonly ColorButton butBlueNormal;
        [UI] private readonly ColorButton butBlueBright;
        [UI] private readonly ColorButton butMagentaNormal;
        [UI] private readonly ColorButton butMagentaBright;
        [UI] private readonly ColorButton butCyanNormal;
        [UI] private readonly ColorButton butCyanBright;
        [UI] private readonly ColorButton butWhiteNormal;
        [UI] private readonly ColorButton butWhiteBright;
        /// <summary>
        /// The Custom buttons hold the per-connection colours: LoadSettings fills them from
        /// connection.Terminal, OnRestoreDefaults overwrites them, and Save reads them.
        /// </summary>
        [UI] private readonly ColorButton butForegroundCustom;
        [UI] private readonly ColorButton butBackgroundCustom;
        [UI] private readonly ColorButton butCursorCustom;
        [UI] private readonly ColorButton butCursorTextCustom;
        [UI] private readonly ColorButton butBlackNormalCustom;
        [UI] private readonly ColorButton butBlackBrightCustom;
        [UI] private readonly ColorButton butRedNormalCustom;
        [UI] private readonly ColorButton butRedBrightCustom;
        [UI] private readonly ColorButton butGreenNormalCustom;
        [UI] private readonly ColorButton butGreenBrightCustom;
        [UI] private readonly ColorButton butYellowNormalCustom;
        [UI] private readonly ColorButton butYellowBrightCustom;
        [UI] private readonly ColorButton butBlueNormalCustom;
        [UI] private readonly ColorButton butBlueBrightCustom;
        [UI] private readonly ColorButton butMagentaNormalCustom;
        [UI] private readonly ColorButton butMagentaBrightCustom;
        [UI] private readonly ColorButton butCyanNormalCustom;
        [UI] private readonly ColorButton butCyanBrightCustom;
        [UI] private readonly ColorButton butWhiteNormalCustom;
        [UI] private readonly ColorButton butWhiteBrightCustom;
        
        public SshShellConnectionSettingsTerminalView(Connection connection) : this(connection, BuilderHelper.CreateBuilder()) { }
        
        private SshShellConnectionSettingsTerminalView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the [UI] fields and binds the handler methods named in the builder
            // file. It must run before LoadSettings, which reads and writes those fields.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            LoadSettings(connection);
        }

        /// <summary>
        /// Enum value in the active row of the colours combo. It is TerminalColorMode.Default when
        /// no row is active, so the colour-mode handler always has a value to compare.
        /// </summary>
        private TerminalColorMode CurrentColorMode
        {
            get
            {
                if (cbColors.GetActiveIter(out var iter))
                    return (TerminalColorMode)colorsStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
                return TerminalColorMode.Default;
            }
        }
        
        /// <summary>
        /// Same lookup for the font-mode combo, but it goes through the combo's own Model rather
        /// than a named store field. It falls back to TerminalFontMode.Default.
        /// </summary>
        private TerminalFontMode CurrentFontMode
        {
            get
            {
                if (cbFontMode.GetActiveIter(out var iter))
                    return (TerminalFontMode)cbFontMode.Model.GetValue(iter, COMBO_FONT_MODE_VALUE_INDEX);
                return TerminalFontMode.Default;
            }
        }

        /// <summary>
        /// Copies widget values into connection.Terminal in a fixed order. If the reset-scroll
        /// combo has no active row, it returns false before anything is written. If the colours
        /// combo has none, it returns false after the General values are already stored. The custom
        /// colours are written whatever colour mode is chosen, each as the string from ToHexColor,
        /// and LoadSettings parses that string back through GetColorFromString.
        /// </summary>
        public override bool Save(Connection connection)
        {
            TreeIter iter;

            //////////////////
            // General Tab //
            ////////////////


            if (!cbResetScrollOnDisplay.GetActiveIter(out iter)) return false;
            connection.Terminal.ResetScrollOnDisplay = (DefaultBoolean)resetScrollOnDisplayStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
            connection.Terminal.MaxScrollbackLines = spinMaxScrollbackLines.ValueAsInt;
            connection.Terminal.ExpectedPasswordPrompt = txtPasswordString.Text;
            connection.Terminal.FontMode = CurrentFontMode;
            // Size and family are taken from the font button at save time, even when the font mode
            // is not Custom.
            connection.Terminal.FontSize = butFont.FontSize;
            connection.Terminal.Font = butFont.FontFamily.Name;
            
            
            //////////////////
            // Colors Tab //
            ////////////////
            
            if (!cbColors.GetActiveIter(out iter)) return false;
            connection.Terminal.ColorMode = (TerminalColorMode)colorsStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
            
            connection.Terminal.ColorDefaultForeground = butForegroundCustom.Rgba.ToHexColor();
            connection.Terminal.ColorDefaultBackground = butBackgroundCustom.Rgba.ToHexColor();
            connection.Terminal.ColorCursorColor = butCursorCustom.Rgba.ToHexColor();
            connection.Terminal.ColorCursorText = butCursorTextCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIBlack = butBlackNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIBlackBold = butBlackBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIRed = butRedNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIRedBold = butRedBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIGreen = butGreenNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIGreenBold = butGreenBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIYellow = butYellowNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIYellowBold = butYellowBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIBlue = butBlueNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIBlueBold = butBlueBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIMagenta = butMagentaNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIMagentaBold = butMagentaBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSICyan = butCyanNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSICyanBold = butCyanBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIWhite = butWhiteNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIWhiteBold = butWhiteBrightCustom.Rgba.ToHexColor();
            
            return true;
        }

        /// <summary>
        /// Fills every widget from the connection, and runs once from the constructor after the
        /// fields are bound. Each combo is populated with a predicate that compares an enum value
        /// against the stored setting.
        /// </summary>
        private void LoadSettings(Connection connection)
        {
            //////////////////
            // General Tab //
            ////////////////
            
            cbResetScrollOnDisplay.PopulateLocalized((DefaultBoolean v) => v == connection.Terminal.ResetScrollOnDisplay);
            spinMaxScrollbackLines.Value = connection.Terminal.MaxScrollbackLines;
            txtPasswordString.Text = connection.Terminal.ExpectedPasswordPrompt;
            cbFontMode.PopulateLocalized((TerminalFontMode v) => v == connection.Terminal.FontMode);
            // The stored size is turned into text and cut to its leading digits before it goes
            // into the font description. Traced: 10240 gives "10240", five characters, so "10";
            // 9216 gives "9216", four characters, so "9". Shorter strings pass through unchanged.
            var temporaryFontSize = connection.Terminal.FontSize.ToString();
            
            if (temporaryFontSize.Length >= 5)
                temporaryFontSize = temporaryFontSize.Substring(0, 2);
            else if (temporaryFontSize.Length == 4)
                temporaryFontSize = temporaryFontSize.Substring(0, 1);
            
            var temporaryFont = connection.Terminal.Font;
            
            // With no stored family, the button keeps the font from the builder file and the
            // computed size is not used. Otherwise it gets the family, a space and the size, such
            // as "<family> 10".
            if (!string.IsNullOrEmpty(temporaryFont))
                butFont.Font = $"{temporaryFont} {temporaryFontSize}";

            //////////////////
            // Colors Tab //
            ////////////////

            cbColors.PopulateLocalized((TerminalColorMode v) => v == connection.Terminal.ColorMode);
            // The plain buttons show the global terminal colours from OptionManager.Options on the
            // default pane. They never feed back into the connection.
            butForeground.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultForeground);
            butBackground.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultBackground);
            butCursor.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorCursorBackground);
            butCursorText.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorCursorForeground);
            butBlackNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlack);
            butBlackBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlack);
            butRedNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalRed);
            butRedBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightRed);
            butGreenNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalGreen);
            butGreenBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightGreen);
            butYellowNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalYellow);
            butYellowBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightYellow);
            butBlueNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlue);
            butBlueBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlue);
            butMagentaNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalMagenta);
            butMagentaBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightMagenta);
            butCyanNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalCyan);
            butCyanBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightCyan);
            butWhiteNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalWhite);
            butWhiteBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightWhite);   
            // The Custom buttons take the connection's own stored colours, which Save reads back.
            butForegroundCustom.Rgba = GetColorFromString(connection.Terminal.ColorDefaultForeground);
            butBackgroundCustom.Rgba = GetColorFromString(connection.Terminal.ColorDefaultBackground);
            butCursorCustom.Rgba = GetColorFromString(connection.Terminal.ColorCursorColor);
            butCursorTextCustom.Rgba = GetColorFromString(connection.Terminal.ColorCursorText);
            butBlackNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIBlack);
            butBlackBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIBlackBold);
            butRedNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIRed);
            butRedBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIRedBold);
            butGreenNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIGreen);
            butGreenBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIGreenBold);
            butYellowNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIYellow);
            butYellowBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIYellowBold);
            butBlueNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIBlue);
            butBlueBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIBlueBold);
            butMagentaNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIMagenta);
            butMagentaBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIMagentaBold);
            butCyanNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSICyan);
            butCyanBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSICyanBold);
            butWhiteNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIWhite);
            butWhiteBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIWhiteBold);
        }
        
        /// <summary>
        /// Shows the custom font area only when the selected font mode is Custom. With no active
        /// row, CurrentFontMode is Default, so the area stays hidden.
        /// </summary>
        private void OnFontModeChanged(object sender, EventArgs args)
        {
            scrollFont.Visible = CurrentFontMode == TerminalFontMode.Custom;
        }
        
        /// <summary>
        /// Switches the colours stack between its "default" and "custom" children, and every mode
        /// other than Default shows the custom child. StackTransitionType.None swaps them without
        /// animation.
        /// </summary>
        private void OnColorModeChange(object sender, EventArgs args)
        {
            stkColors.SetVisibleChildFull(CurrentColorMode == TerminalColorMode.Default ? "default" : "custom", StackTransitionType.None);
        }
        
        /// <summary>
        /// Resets only the Custom buttons to a fixed palette. The connection is unchanged until
        /// Save runs, and the global colour buttons are untouched.
        /// </summary>
        private void OnRestoreDefaults(object sender, EventArgs args)
        {
            butForegroundCustom.Rgba = GetColorFromString("#BBBBBB");
            butBackgroundCustom.Rgba = GetColorFromString("#000000");
            butCursorCustom.Rgba = GetColorFromString("#00FF00");
            butCursorTextCustom.Rgba = GetColorFromString("#000000");
            butBlackNormalCustom.Rgba = GetColorFromString("#000000");
            butBlackBrightCustom.Rgba = GetColorFromString("#555555");
            butRedNormalCustom.Rgba = GetColorFromString("#BB0000");
            butRedBrightCustom.Rgba = GetColorFromString("#FF5555");
            butGreenNormalCustom.Rgba = GetColorFromString("#00BB00");
            butGreenBrightCustom.Rgba = GetColorFromString("#55FF55");
            butYellowNormalCustom.Rgba = GetColorFromString("#BBBB00");
            butYellowBrightCustom.Rgba = GetColorFromString("#FFFF55");
            butBlueNormalCustom.Rgba = GetColorFromString("#0000BB");
            butBlueBrightCustom.Rgba = GetColorFromString("#5555FF");
            butMagentaNormalCustom.Rgba = GetColorFromString("#BB00BB");
            butMagentaBrightCustom.Rgba = GetColorFromString("#FF55FF");
            butCyanNormalCustom.Rgba = GetColorFromString("#00BBBB");
            butCyanBrightCustom.Rgba = GetColorFromString("#55FFFF");
            butWhiteNormalCustom.Rgba = GetColorFromString("#BBBBBB");
            butWhiteBrightCustom.Rgba = GetColorFromString("#FFFFFF");
        }

        /// <summary>
        /// Builds an RGBA from a colour string such as "#BB0000". The bool result of Parse is not
        /// checked, so the value is returned as it stands after the call.
        /// </summary>
        private RGBA GetColorFromString(string colorInformation)
        {
            var rgba = new RGBA();
            rgba.Parse(colorInformation);
            return rgba;
        }
    }
}
