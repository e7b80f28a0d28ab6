namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The colours of a terminal, as "#RRGGBB" strings: default text and background, cursor, and
    /// the eight ANSI colours in normal and bold.
    /// </summary>
    public class TerminalColorList
    {
        public string ColorDefaultForeground { get; set; }

        public string ColorDefaultBoldForeground { get; set; }

        public string ColorDefaultBackground { get; set; }

        public string ColorDefaultBoldBackground { get; set; }

        public string ColorCursorText { get; set; }

        public string ColorCursorColor { get; set; }

        public string ColorANSIBlack { get; set; }

        public string ColorANSIBlackBold { get; set; }

        public string ColorANSIRed { get; set; }

        public string ColorANSIRedBold { get; set; }

        public string ColorANSIGreen { get; set; }

        public string ColorANSIGreenBold { get; set; }

        public string ColorANSIYellow { get; set; }

        public string ColorANSIYellowBold { get; set; }

        public string ColorANSIBlue { get; set; }

        public string ColorANSIBlueBold { get; set; }

        public string ColorANSIMagenta { get; set; }

        public string ColorANSIMagentaBold { get; set; }

        public string ColorANSICyan { get; set; }

        public string ColorANSICyanBold { get; set; }

        public string ColorANSIWhite { get; set; }

        public string ColorANSIWhiteBold { get; set; }
    }
}
