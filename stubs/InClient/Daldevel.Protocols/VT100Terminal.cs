// The terminal control of Daldevel.Protocols: a text view that keeps the settings it is given, shows
// the session's text and hands typed keys to the session; it emulates no VT100 screen (cursor
// movement and colours are left out).
using System;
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
            KeyPressEvent += OnKeyPress;
        }

        /// <summary>
        /// The characters of a typed key, for the session.
        /// </summary>
        internal event Action<string> Input;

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

        /// <summary>
        /// Shows the session's output.
        /// </summary>
        internal void Write(string text)
        {
            Gtk.Application.Invoke((sender, args) =>
            {
                var end = Buffer.EndIter;
                Buffer.Insert(ref end, text.Replace("\r\n", "\n"));
                ScrollToMark(Buffer.InsertMark, 0, false, 0, 0);
            });
        }

        internal void WriteLine(string text)
        {
            Write(text + "\n");
        }

        [GLib.ConnectBefore]
        private void OnKeyPress(object sender, Gtk.KeyPressEventArgs args)
        {
            if (Input == null)
            {
                return;
            }

            string text;
            switch (args.Event.Key)
            {
                case Gdk.Key.Return:
                case Gdk.Key.KP_Enter:
                    text = "\r";
                    break;
                case Gdk.Key.BackSpace:
                    text = BackspaceIsDelete ? "\x7f" : "\b";
                    break;
                case Gdk.Key.Tab:
                    text = "\t";
                    break;
                case Gdk.Key.Escape:
                    text = "\x1b";
                    break;
                case Gdk.Key.Up:
                    text = "\x1b[A";
                    break;
                case Gdk.Key.Down:
                    text = "\x1b[B";
                    break;
                case Gdk.Key.Right:
                    text = "\x1b[C";
                    break;
                case Gdk.Key.Left:
                    text = "\x1b[D";
                    break;
                case Gdk.Key.Delete:
                    text = "\x1b[3~";
                    break;
                default:
                    var c = (char)Gdk.Keyval.ToUnicode((uint)args.Event.Key);
                    if (c == 0)
                    {
                        return;
                    }

                    // Control with a letter gives its control character (Ctrl+C is 3).
                    text = (args.Event.State & Gdk.ModifierType.ControlMask) != 0 && char.IsLetter(c) ? ((char)(char.ToUpperInvariant(c) - '@')).ToString() : c.ToString();
                    break;
            }

            Input(text);
            args.RetVal = true;
        }
    }
}
