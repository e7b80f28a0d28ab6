/*
 * Edits Markdown in an undo-capable text view next to a web preview, which renders the text
 * through MarkdownHelper with a style sheet. Toolbar handlers wrap the selection or prefix lines
 * with Markdown syntax in the text buffer. Each text change re-renders the preview at once and
 * again after 500 ms without further changes. The preview shares a stack with the editor, switched
 * by a StackSwitcher, or sits in the second pane of a split container while split is on. Maximize
 * moves the editor box into a modal dialog and back into its alignment.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Client.Controls;
using Client.Helpers;
using Client.Views.Controls.Editor;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Core;

namespace Client.Views.TextEditor.Markdown
{
    public class MarkDownEditorView : Gtk.Frame
    {
        /// <summary>
        /// Measures the time since the last text change; OnTextChanged restarts it, and its
        /// background task waits on it.
        /// </summary>
        private readonly Stopwatch stopwatch = new Stopwatch();

        public string Text
        {
            // Reads the live buffer and keeps a copy in textValue.
            get => textValue = txtView.Buffer.Text;
            set => txtView.Buffer.Text = textValue = value;
        }

        [Builder.ObjectAttribute] private readonly Gtk.Alignment alignment;
        [Builder.ObjectAttribute] private readonly Gtk.Box boxEditor;
        [Builder.ObjectAttribute] private readonly Gtk.Button butUndo;
        [Builder.ObjectAttribute] private readonly Gtk.Grid gridEditor;
        [Builder.ObjectAttribute] private readonly Gtk.Paned splitContainer;
        [Builder.ObjectAttribute] private readonly Gtk.Stack stackView;
        [Builder.ObjectAttribute] private readonly Gtk.StackSwitcher switcher;
        private readonly UndoRedoTextView txtView;
        private readonly WebView webView;
        private Task refreshTask;
        private bool split;
        private string textValue;
        private bool isFullScreen;
        private Gtk.Dialog window;

        public MarkDownEditorView() : this(BuilderHelper.CreateBuilder())
        {
        }

        private MarkDownEditorView(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();
            gridEditor.Translate();

            // The text view comes from the builder object, wrapped so that undo is available.
            txtView = new UndoRedoTextView(builder.GetRawOwnedObject("txtView"));

            var viewNativePointer = WebView.NewWebView();
            webView = new WebView(viewNativePointer, WebView.webview_get_view(viewNativePointer));

            // Renders the preview once before the pages are added.
            RefreshWebView();

            // The view page is added before the editor page, and OnButSplit re-adds them in the
            // same order.
            stackView.AddTitled(webView, UIResources.gbView, UIResources.gbView);
            stackView.AddTitled(gridEditor, UIResources.gbEditor, UIResources.gbEditor);

            stackView.SetVisibleChildFull(UIResources.gbView, StackTransitionType.None);
        }

        /// <summary>
        /// ShowAll makes the switcher visible as well, so it is hidden again while split is on,
        /// when the stack holds only the editor.
        /// </summary>
        public void ShowAllCheckSwitcher()
        {
            ShowAll();

            switcher.Visible = !split;
        }

        /// <summary>
        /// Uses the root connection's first handbook style sheet when there is one; otherwise it
        /// concatenates the two embedded CSS resources.
        /// </summary>
        private string GetStyle()
        {
            string style;
            if (RootConnectionManager.RootConnection.Root.HandbookStyleSheets == null ||
                RootConnectionManager.RootConnection.Root.HandbookStyleSheets.Length == 0)
            {
                style = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.prism-okaidia.css");
                style += MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.markdown-styles.css");
            }
            else
            {
                style = RootConnectionManager.RootConnection.Root.HandbookStyleSheets[0].Data;
            }
            return style;
        }

        private void InsertAtBeginningOfMultipleLines(string text)
        {
            var buffer = txtView.Buffer;
            var numberOfLines = 0;
            var firstLine = 0;

            if (buffer.HasSelection)
            {
                buffer.GetSelectionBounds(out var beginTextIter, out var endTextIter);
                numberOfLines = endTextIter.Line - beginTextIter.Line;
                firstLine = beginTextIter.Line;

                for (var i = 0; i <= numberOfLines; i++)
                {
                    // A fresh iter is fetched on each pass because inserting into the buffer
                    // invalidates earlier iters.
                    var currentIter = buffer.GetIterAtLine(firstLine + i);
                    currentIter.BackwardChars(currentIter.LineOffset);
                    buffer.InsertMarkup(ref currentIter, text);
                }
            }
            else
            {
                InsertTextAtBeginningOfLine(text);
            }
        }

        private void InsertTextAtBeginningOfLine(string text)
        {
            var iter = txtView.Buffer.GetIterAtOffset(txtView.Buffer.CursorPosition);
            // Moving back by the line offset puts the iter at the start of the cursor's line.
            iter.BackwardChars(iter.LineOffset);
            txtView.Buffer.InsertMarkup(ref iter, text);
        }

        private void InsertTextAtCursor(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            var iter = txtView.Buffer.GetIterAtOffset(txtView.Buffer.CursorPosition);
            txtView.Buffer.InsertMarkup(ref iter, text);
        }

        private void OnButBold(object sender, EventArgs e)
        {
            SurroundSelectedText("**", "**");
        }

        private void OnButBulletedList(object sender, EventArgs e)
        {
            InsertAtBeginningOfMultipleLines("* ");
        }

        private void OnButCode(object sender, EventArgs e)
        {
            using (var markdownLanguageSelectionView = new MarkdownLanguageSelectionView())
            {
                if (markdownLanguageSelectionView.Run() == (int) ResponseType.Ok)
                {
                    // The fence uses a CRLF after the language, and the closing fence gets a CRLF
                    // before it.
                    SurroundSelectedText("```" + markdownLanguageSelectionView.SelectedLanguage + "\r\n", "\r\n```");
                }

                markdownLanguageSelectionView.Destroy();
            }
        }

        private void OnButHeader(object sender, EventArgs e)
        {
            InsertTextAtBeginningOfLine("# ");
        }

        private void OnButHorizontalLine(object sender, EventArgs e)
        {
            InsertTextAtCursor("---");
        }

        private void OnButItalic(object sender, EventArgs e)
        {
            SurroundSelectedText("*", "*");
        }

        private void OnButLink(object sender, EventArgs e)
        {
            SurroundSelectedText("[", "](http://)");
        }

        /// <summary>
        /// Forwards to the toggle below, so closing the maximize dialog restores the editor the
        /// same way pressing the button again does.
        /// </summary>
        private void OnButMaximize(object sender, DestroyEventArgs args)
        {
            OnButMaximize(sender, System.EventArgs.Empty);
        }

        private void OnButMaximize(object sender, EventArgs e)
        {
            if (!isFullScreen)
            {
                window = new Gtk.Dialog(string.Empty, UIManager.GetCurrentModalWindow(), DialogFlags.Modal)
                {
                    TransientFor = UIManager.GetCurrentModalWindow()
                };

                // A widget can have only one parent, so the editor box leaves the alignment before
                // it goes into the dialog's content box.
                alignment.Remove(boxEditor);
                ((Box)window.Child).Add(boxEditor);
                window.ShowAll();

                isFullScreen = true;
                window.DeleteEvent += OnButMaximize;
            }
            else
            {
                // The editor box is taken out of the dialog before the dialog is destroyed, so it
                // is not destroyed along with the dialog.
                isFullScreen = false;
                ((Box)window.Child).Remove(boxEditor);
                window.Hide();
                alignment.Add(boxEditor);
                window.Destroy();
            }
        }

        private void OnButNumberedList(object sender, EventArgs e)
        {
            InsertAtBeginningOfMultipleLines("1. ");
        }

        private void OnButQuote(object sender, EventArgs e)
        {
            InsertAtBeginningOfMultipleLines("> ");
        }

        /// <summary>
        /// Turning split on moves the preview from the stack into the second pane. Turning it off
        /// takes the preview back, re-adds both pages in their original order and shows the editor.
        /// </summary>
        private void OnButSplit(object sender, EventArgs e)
        {
            if (!(sender is ToggleButton toggleButton))
            {
                return;
            }

            split = toggleButton.Active;
            if (split)
            {
                stackView.Remove(webView);
                splitContainer.Add2(webView);
                splitContainer.Child2.Visible = true;
            }
            else
            {
                splitContainer.Remove(webView);
                // The editor page is removed and added again so that the view page comes first.
                stackView.Remove(gridEditor);
                stackView.AddTitled(webView, UIResources.gbView, UIResources.gbView);
                stackView.AddTitled(gridEditor, UIResources.gbEditor, UIResources.gbEditor);
                
                stackView.SetVisibleChildFull(UIResources.gbEditor, StackTransitionType.None);
            }

            switcher.Visible = !split;
            RefreshWebView();
        }

        private void OnButUnderline(object sender, EventArgs e)
        {
            SurroundSelectedText("<u>", "</u>");
        }

        private void OnButUndo(object sender, EventArgs e)
        {
            txtView.Undo();
        }
        
        /// <summary>
        /// Renders at once, then restarts the stopwatch. Only one task runs at a time; later
        /// changes just reset the stopwatch it polls every 10 ms. With changes at 0 and 300 ms, the
        /// task renders again near 800 ms, then clears refreshTask so the next change starts a new
        /// task.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs args)
        {
            RefreshWebView();

            stopwatch.Reset();
            stopwatch.Start();
            if (refreshTask != null)
                return;

            refreshTask = Task.Run(() =>
            {
                while (stopwatch.ElapsedMilliseconds < 500)
                {
                    Task.Delay(10).Wait();
                }

                // The render goes through ThreadManager.Invoke because this loop runs on a
                // thread-pool thread.
                ThreadManager.Invoke(RefreshWebView);
                stopwatch.Stop();
                refreshTask = null;
            });
        }

        private void RefreshWebView()
        {
            // Regenerates the whole HTML from the buffer text and the style sheet on each call; an
            // empty string is used when txtView is not set.
            webView.LoadHtml(MarkdownHelper.GenerateMarkdown(txtView?.Buffer.Text ?? string.Empty, GetStyle()));
            webView.ShowAll();
        }

        /// <summary>
        /// With a selection, replaces it with prefix, text and suffix, so "name" becomes "**name**"
        /// for bold. Without a selection, inserts the prefix and suffix together at the cursor.
        /// </summary>
        private void SurroundSelectedText(string prefix, string suffix)
        {
            if (txtView.Buffer.HasSelection)
            {
                txtView.Buffer.GetSelectionBounds(out var beginTextIter, out var endTextIter);
                var selectedText = txtView.Buffer.GetText(beginTextIter, endTextIter, true);
                txtView.Buffer.Delete(ref beginTextIter, ref endTextIter);
                txtView.Buffer.Insert(ref beginTextIter, prefix + selectedText + suffix);
            }
            else
            {
                txtView.Buffer.InsertAtCursor(prefix + suffix);
            }
        }
    }
}
