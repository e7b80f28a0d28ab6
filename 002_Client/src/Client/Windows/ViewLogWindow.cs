/*
 * Shows log text in a modal dialog with actions to clear, copy, open or close. The text and the
 * log file name are stored at construction. Clear deletes the file and empties the view, Copy puts
 * the original text on the clipboard, and Open hands the file to xdg-open. Clearing can be
 * disabled by the caller.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using File = System.IO.File;
using Builder = Gtk.Builder;

namespace Client.Windows
{
    public class ViewLogWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private readonly Button btnClearLog;
        [Builder.Object] private readonly Button btnClose;
        [Builder.Object] private readonly Button btnCopy;
        [Builder.Object] private readonly Button btnOpen;
        [Builder.Object] private readonly TextView txtvLog;

        private readonly string fileName;
        /// <summary>
        /// This keeps the text passed in, not the buffer, so Copy still copies the original text
        /// after the log has been cleared.
        /// </summary>
        private readonly string text;

        #endregion

        #region Constructors

        public ViewLogWindow(string text, string fileName, bool scrollToEnd, bool canClear) : this(text, fileName, scrollToEnd, canClear, BuilderHelper.CreateBuilder())
        {
        }

        private ViewLogWindow(string text, string fileName, bool scrollToEnd, bool canClear, Builder builder) : base(builder.GetRawOwnedObject("ViewLogWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.fileName = fileName;
            this.text = text;

            btnClearLog.Sensitive = canClear;
            txtvLog.Buffer.Text = text;

            if (scrollToEnd)
            {
                // This only moves the cursor to the end of the buffer, and it is done when
                // scrollToEnd is set.
                txtvLog.Buffer.PlaceCursor(txtvLog.Buffer.EndIter);
            }
        }

        #endregion

        private void OnClearLog(object sender, EventArgs args)
        {
            // When the file does not exist, the view keeps its text, and the buffer is emptied
            // only after a successful delete.
            if (!File.Exists(fileName))
            {
                return;
            }

            File.Delete(fileName);

            txtvLog.Buffer.Text = string.Empty;
        }

        private void OnClose(object sender, EventArgs args)
        {
            Respond(ResponseType.Close);
            Hide();
        }

        private void OnCopy(object sender, EventArgs args)
        {
            ClipboardManager.SetText(text);
        }

        /// <summary>
        /// Starts xdg-open on the file without waiting for it to finish. Backslashes are doubled
        /// before quotes are escaped, so the backslashes added for quotes are not doubled again.
        /// For example, /tmp/a"b.log becomes "/tmp/a\"b.log". A null fileName gives an empty quoted
        /// argument.
        /// </summary>
        private void OnOpen(object sender, EventArgs args)
        {
            var process = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    FileName = "xdg-open",
                    Arguments = "\"" + fileName?.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""
                }
            };

            process.Start();
        }
    }
}
