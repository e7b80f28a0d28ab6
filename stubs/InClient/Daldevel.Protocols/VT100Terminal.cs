// Stands in for the VT100 terminal emulator control of the Daldevel.Protocols library (not
// available): a text view that keeps the settings it is given and shows the text sent to it; it
// emulates no terminal.
using System.Collections.Generic;

namespace Daldevel.Protocols
{
    public delegate bool MultilineWarningEventHandler(object sender, string text);

    public class VT100Terminal : Gtk.TextView
    {
        public VT100Terminal()
        {
            Editable = false;
            Monospace = true;
            WrapMode = Gtk.WrapMode.Char;
        }

        /// <summary>
        /// Copies leave the colours out.
        /// </summary>
        public static bool CopyAsPlainText { get; set; }

        /// <summary>
        /// Raised before a paste of several lines; returning false cancels it.
        /// </summary>
        public event MultilineWarningEventHandler MultilineWarning;

        public bool ApplicationCursorKeys { get; set; }

        public bool ApplicationKeypad { get; set; }

        public bool AutoWrapMode { get; set; }

        public int BackscrollMax { get; set; }

        public bool BackspaceIsDelete { get; set; }

        public string CodePage { get; set; }

        public bool CRImpliesLF { get; set; }

        public string CursorBackground { get; set; }

        public string CursorForeground { get; set; }

        public string DefaultBackground { get; set; }

        public string DefaultForeground { get; set; }

        public KeyType FunctionKeys { get; set; }

        public bool LFImpliesCR { get; set; }

        public TriState LocalEcho { get; set; }

        public bool NoApplicationKeys { get; set; }

        public bool NoDestructiveBackspace { get; set; }

        /// <summary>
        /// Milliseconds between two pasted lines.
        /// </summary>
        public int PasteDelay { get; set; }

        public int PingInterval { get; set; }

        public string PingText { get; set; }

        public bool PrintOutput { get; set; }

        public bool ResetScrollOnDisplay { get; set; }

        public bool RXVTHomeEnd { get; set; }

        public bool SendScrollWheel { get; set; }

        public SyntaxColoring SyntaxColoring { get; } = new SyntaxColoring();

        /// <summary>
        /// The 8 normal then the 8 bold ANSI colours.
        /// </summary>
        public string[] TerminalColors { get; } = new string[16];

        public string TerminalType { get; set; } = "xterm";

        /// <summary>
        /// Shows the text as the terminal would echo it; several lines ask MultilineWarning first.
        /// </summary>
        public void Send(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            if (text.TrimEnd('\r', '\n').IndexOfAny(new[] { '\r', '\n' }) >= 0 && MultilineWarning != null && !MultilineWarning(this, text))
            {
                return;
            }

            Gtk.Application.Invoke((sender, args) =>
            {
                var end = Buffer.EndIter;
                Buffer.Insert(ref end, text.Replace("\r\n", "\n").Replace('\r', '\n'));
            });
        }

        public void SetFont(string font, string size)
        {
            var description = Pango.FontDescription.FromString($"{font} {size}");
#pragma warning disable 612, 618
            ModifyFont(description);
#pragma warning restore 612, 618
        }

        internal void WriteLine(string text)
        {
            Send(text + "\n");
        }
    }
}
