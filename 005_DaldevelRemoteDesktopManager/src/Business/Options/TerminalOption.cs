/*
 * Holds terminal settings for search, bell, keypad, cursor, font, scrolling, X11 forwarding,
 * twenty-two colour strings and a list of syntax highlighting items. Each property the constructor
 * sets gets the value its DefaultValue attribute names, and the highlighting list is serialized
 * only when non-empty, so a serializer honouring those rules leaves untouched settings out.
 * IsEmpty depends on that by serializing itself through SerializationManager and searching the
 * text. GetColorList and SetColorList copy the colour strings to and from a TerminalColorList so
 * the whole palette moves as one object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class TerminalOption
    {
        /// <summary>
        /// Backing store for SyntaxHighlightingItemArray; readonly, so the list object is never
        /// replaced, only cleared and refilled by the setter.
        /// </summary>
        readonly List<SyntaxHighlightingItem> syntaxHighlightingItems = new List<SyntaxHighlightingItem>();

        /// <summary>
        /// Keep each value here equal to its DefaultValue attribute; if they differ, a serializer
        /// honouring the attribute writes that property even for a fresh instance, and IsEmpty then
        /// no longer returns true for it.
        /// </summary>
        public TerminalOption()
        {
            BellMode = TerminalBellMode.Popup;
            LogOverwriteMode = TerminalLogOverwriteMode.Overwrite;
            KeypadMode = TerminalKeypadMode.Alphabetic;
            DisableKeypadMode = DefaultBoolean.Default;
            Font = String.Empty;
            FontHeight = 10;
            CursorType = TerminalCursorType.Window;
            CursorBlink = TerminalCursorBlink.Default;
            MouseClickMode = TerminalMouseClickMode.Default;
            AlwaysAcceptFingerprint = DefaultBoolean.Default;
            ResetScrollOnDisplay = DefaultBoolean.True;
            InteractiveAuthOnTerminal = DefaultBoolean.Default;
            ForceScrollHistory = DefaultBoolean.True;
            TextSearchType = SSHTerminalSearchType.RegularExpression;
            TextSearchDirection = SSHTerminalSearchDirection.Forward;

            // These are the strings GetColorList and SetColorList copy, twenty-two in all: six
            // default and cursor entries plus a normal and a bold entry for each of eight ANSI
            // colours.
            ColorDefaultForeground = "#BBBBBB";
            ColorDefaultBoldForeground = "#FFFFFF";
            ColorDefaultBackground = "#000000";
            ColorDefaultBoldBackground = "#555555";
            ColorCursorText = "#000000";
            ColorCursorColor = "#00FF00";
            ColorANSIBlack = "#000000";
            ColorANSIBlackBold = "#555555";
            ColorANSIRed = "#BB0000";
            ColorANSIRedBold = "#FF5555";
            ColorANSIGreen = "#00BB00";
            ColorANSIGreenBold = "#55FF55";
            ColorANSIYellow = "#BBBB00";
            ColorANSIYellowBold = "#FFFF55";
            ColorANSIBlue = "#0000BB";
            ColorANSIBlueBold = "#5555FF";
            ColorANSIMagenta = "#BB00BB";
            ColorANSIMagentaBold = "#FF55FF";
            ColorANSICyan = "#00BBBB";
            ColorANSICyanBold = "#55FFFF";
            ColorANSIWhite = "#BBBBBB";
            ColorANSIWhiteBold = "#FFFFFF";
            ShowToolbar = true;

            // Empty strings here and for the X11 paths below, rather than null, equal the "" in
            // their DefaultValue attributes.
            DoubleClickDelimiters = String.Empty;

            ErrorDisplayMode = DefaultBoolean.True;
            DisconnectAction = TerminalDisconnectAction.NoAction;
            BackspaceKeyMode = TerminalBackspaceKeyMode.AutoDetect;

            EnableX11Forwarding = DefaultBoolean.Default;
            X11AuthorityFilePath = String.Empty;
            X11DisplayLocation = String.Empty;
        }

        /// <summary>
        /// The DefaultValue attributes from here on only record each property's starting value for
        /// serializers and designers; they do not assign it, which is why the constructor repeats
        /// the values.
        /// </summary>
        [DefaultValue(SSHTerminalSearchDirection.Forward)]
        public SSHTerminalSearchDirection TextSearchDirection { get; set; }

        [DefaultValue(false)]
        public bool TextSearchIsCaseSensitive { get; set; }

        [DefaultValue(SSHTerminalSearchType.RegularExpression)]
        public SSHTerminalSearchType TextSearchType { get; set; }

        /// <summary>
        /// DefaultBoolean properties can hold Default as well as True and False, so several
        /// switches here start at Default rather than a fixed choice.
        /// </summary>
        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean AlwaysAcceptFingerprint { get; set; }

        [DefaultValue(TerminalBackspaceKeyMode.AutoDetect)]
        public TerminalBackspaceKeyMode BackspaceKeyMode { get; set; }

        [DefaultValue(TerminalBellMode.Popup)]
        public TerminalBellMode BellMode { get; set; }

        [DefaultValue("#000000")]
        public string ColorANSIBlack { get; set; }

        [DefaultValue("#555555")]
        public string ColorANSIBlackBold { get; set; }

        [DefaultValue("#0000BB")]
        public string ColorANSIBlue { get; set; }

        [DefaultValue("#5555FF")]
        public string ColorANSIBlueBold { get; set; }

        [DefaultValue("#00BBBB")]
        public string ColorANSICyan { get; set; }

        [DefaultValue("#55FFFF")]
        public string ColorANSICyanBold { get; set; }

        [DefaultValue("#00BB00")]
        public string ColorANSIGreen { get; set; }

        [DefaultValue("#55FF55")]
        public string ColorANSIGreenBold { get; set; }

        [DefaultValue("#BB00BB")]
        public string ColorANSIMagenta { get; set; }

        [DefaultValue("#FF55FF")]
        public string ColorANSIMagentaBold { get; set; }

        [DefaultValue("#BB0000")]
        public string ColorANSIRed { get; set; }

        [DefaultValue("#FF5555")]
        public string ColorANSIRedBold { get; set; }

        [DefaultValue("#BBBBBB")]
        public string ColorANSIWhite { get; set; }

        [DefaultValue("#FFFFFF")]
        public string ColorANSIWhiteBold { get; set; }

        [DefaultValue("#BBBB00")]
        public string ColorANSIYellow { get; set; }

        [DefaultValue("#FFFF55")]
        public string ColorANSIYellowBold { get; set; }

        [DefaultValue("#00FF00")]
        public string ColorCursorColor { get; set; }

        [DefaultValue("#000000")]
        public string ColorCursorText { get; set; }

        [DefaultValue("#000000")]
        public string ColorDefaultBackground { get; set; }

        [DefaultValue("#555555")]
        public string ColorDefaultBoldBackground { get; set; }

        [DefaultValue("#FFFFFF")]
        public string ColorDefaultBoldForeground { get; set; }

        [DefaultValue("#BBBBBB")]
        public string ColorDefaultForeground { get; set; }

        [DefaultValue(TerminalCursorBlink.Default)]
        public TerminalCursorBlink CursorBlink { get; set; }

        [DefaultValue(TerminalCursorType.Window)]
        public TerminalCursorType CursorType { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean DisableKeypadMode { get; set; }

        [DefaultValue(TerminalDisconnectAction.NoAction)]
        public TerminalDisconnectAction DisconnectAction { get; set; }

        [DefaultValue("")]
        public string DoubleClickDelimiters { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean EnableX11Forwarding { get; set; }

        [DefaultValue(DefaultBoolean.True)]
        public DefaultBoolean ErrorDisplayMode { get; set; }

        [DefaultValue("")]
        public string Font { get; set; }

        [DefaultValue(10)]
        public int FontHeight { get; set; }

        [DefaultValue(false)]
        public bool FontIsBold { get; set; }

        [DefaultValue(TerminalFontQuality.Draft)]
        public TerminalFontQuality FontQuality { get; set; }

        [DefaultValue(DefaultBoolean.True)]
        public DefaultBoolean ForceScrollHistory { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean InteractiveAuthOnTerminal { get; set; }

        [DefaultValue(TerminalKeypadMode.Alphabetic)]
        public TerminalKeypadMode KeypadMode { get; set; }

        [DefaultValue(TerminalLogOverwriteMode.Overwrite)]
        public TerminalLogOverwriteMode LogOverwriteMode { get; set; }

        [DefaultValue(TerminalMouseClickMode.Default)]
        public TerminalMouseClickMode MouseClickMode { get; set; }

        [DefaultValue(false)]
        public bool OverrideColors { get; set; }

        [DefaultValue(false)]
        public bool OverrideFont { get; set; }

        [DefaultValue(DefaultBoolean.True)]
        public DefaultBoolean ResetScrollOnDisplay { get; set; }

        [DefaultValue(true)]
        public bool ShowToolbar { get; set; }

        /// <summary>
        /// Exposes the highlighting list as an array so it can be serialized and assigned whole;
        /// the getter builds a new array with ToArray on each call, so replacing entries in the
        /// returned array leaves the stored list unchanged, and changes must be made by assigning
        /// an array.
        /// </summary>
        public SyntaxHighlightingItem[] SyntaxHighlightingItemArray
        {
            get
            {
                return syntaxHighlightingItems.ToArray();
            }
            set
            {
                // Clearing first makes assignment a full replacement rather than an append;
                // assigning a two-item array to an option holding three items leaves exactly two.
                syntaxHighlightingItems.Clear();

                // A null array leaves the list empty instead of reaching AddRange, which would
                // throw on null.
                if (value == null)
                    return;

                syntaxHighlightingItems.AddRange(value);
            }
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern that XmlSerializer checks, so the array is
        /// written only when at least one item exists; an empty list is left out of the XML, which
        /// IsEmpty relies on.
        /// </summary>
        public bool ShouldSerializeSyntaxHighlightingItemArray()
        {
            return syntaxHighlightingItems.Count > 0;
        }

        [DefaultValue(DefaultBoolean.False)]
        public DefaultBoolean WarnOnMultilinePaste { get; set; }

        [DefaultValue("")]
        public string X11AuthorityFilePath { get; set; }

        [DefaultValue("")]
        public string X11DisplayLocation { get; set; }

        [DefaultValue(X11AuthenticationProtocol.MagicKey)]
        public X11AuthenticationProtocol X11Protocol { get; set; }


        /// <summary>
        /// Builds a new TerminalColorList from the twenty-two current colour strings, so later
        /// edits to the returned list do not change this option until it is passed back through
        /// SetColorList.
        /// </summary>
        public TerminalColorList GetColorList()
        {
            return new TerminalColorList
            {
                ColorDefaultForeground = this.ColorDefaultForeground,
                ColorDefaultBoldForeground = this.ColorDefaultBoldForeground,
                ColorDefaultBackground = this.ColorDefaultBackground,
                ColorDefaultBoldBackground = this.ColorDefaultBoldBackground,
                ColorCursorText = this.ColorCursorText,
                ColorCursorColor = this.ColorCursorColor,
                ColorANSIBlack = this.ColorANSIBlack,
                ColorANSIBlackBold = this.ColorANSIBlackBold,
                ColorANSIRed = this.ColorANSIRed,
                ColorANSIRedBold = this.ColorANSIRedBold,
                ColorANSIGreen = this.ColorANSIGreen,
                ColorANSIGreenBold = this.ColorANSIGreenBold,
                ColorANSIYellow = this.ColorANSIYellow,
                ColorANSIYellowBold = this.ColorANSIYellowBold,
                ColorANSIBlue = this.ColorANSIBlue,
                ColorANSIBlueBold = this.ColorANSIBlueBold,
                ColorANSIMagenta = this.ColorANSIMagenta,
                ColorANSIMagentaBold = this.ColorANSIMagentaBold,
                ColorANSICyan = this.ColorANSICyan,
                ColorANSICyanBold = this.ColorANSICyanBold,
                ColorANSIWhite = this.ColorANSIWhite,
                ColorANSIWhiteBold = this.ColorANSIWhiteBold
            };
        }

        /// <summary>
        /// Serializes the whole option with SerializationManager and returns true when the text
        /// contains a self-closing TerminalOption element, which happens when nothing was written
        /// inside it. Each call pays for a full serialization. For example, once
        /// SyntaxHighlightingItemArray holds one item, ShouldSerializeSyntaxHighlightingItemArray
        /// returns true, the array is written, the element is no longer self-closing, and the
        /// result is false.
        /// </summary>
        public bool IsEmpty()
        {
            return SerializationManager.SaveObjectToString(this).Contains("<TerminalOption />");
        }

        /// <summary>
        /// Overwrites the same twenty-two strings GetColorList reads, so a round trip through both
        /// leaves them unchanged; colorList must not be null because every line reads from it, and
        /// OverrideColors is left as it was.
        /// </summary>
        public void SetColorList(TerminalColorList colorList)
        {
            ColorDefaultForeground = colorList.ColorDefaultForeground;
            ColorDefaultBoldForeground = colorList.ColorDefaultBoldForeground;
            ColorDefaultBackground = colorList.ColorDefaultBackground;
            ColorDefaultBoldBackground = colorList.ColorDefaultBoldBackground;
            ColorCursorText = colorList.ColorCursorText;
            ColorCursorColor = colorList.ColorCursorColor;
            ColorANSIBlack = colorList.ColorANSIBlack;
            ColorANSIBlackBold = colorList.ColorANSIBlackBold;
            ColorANSIRed = colorList.ColorANSIRed;
            ColorANSIRedBold = colorList.ColorANSIRedBold;
            ColorANSIGreen = colorList.ColorANSIGreen;
            ColorANSIGreenBold = colorList.ColorANSIGreenBold;
            ColorANSIYellow = colorList.ColorANSIYellow;
            ColorANSIYellowBold = colorList.ColorANSIYellowBold;
            ColorANSIBlue = colorList.ColorANSIBlue;
            ColorANSIBlueBold = colorList.ColorANSIBlueBold;
            ColorANSIMagenta = colorList.ColorANSIMagenta;
            ColorANSIMagentaBold = colorList.ColorANSIMagentaBold;
            ColorANSICyan = colorList.ColorANSICyan;
            ColorANSICyanBold = colorList.ColorANSICyanBold;
            ColorANSIWhite = colorList.ColorANSIWhite;
            ColorANSIWhiteBold = colorList.ColorANSIWhiteBold;
        }
    }
}
