/*
 * Provides a non-modal find bar for a WebView. Typing enables Find and ends any running search,
 * Find starts a search, and Next and Previous move through the matches. Closing the window also
 * finishes the search. A static InUse flag is true while a window with a web view exists, and on
 * destroy the flag is reset and CloseAction is invoked.
 */
using Gtk;
using Client.Controls;
using Client.Helpers;
using Action = System.Action;
using Builder = Gtk.Builder;

namespace Client.Windows
{
    public class WebviewFindWindow : Gtk.Window 
    {
        #region Fields

        /// <summary>
        /// The flag is shared by every instance. It is set when a constructor receives a web view
        /// and cleared in OnDestroy.
        /// </summary>
        public static bool InUse;

        [Builder.Object] private readonly Entry txtSearch;
        [Builder.Object] private readonly CheckButton chkMatchCase;
        [Builder.Object] private readonly CheckButton chkWrap;
        [Builder.Object] private readonly Button butFind;
        [Builder.Object] private readonly Button butFindNext;
        [Builder.Object] private readonly Button butFindPrevious;

        private readonly WebView webView;

        #endregion

        public WebviewFindWindow(WebView webView) : this(webView, BuilderHelper.CreateBuilder())
        {
        }

        private WebviewFindWindow(WebView webView, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Given a null web view, the window closes at once, leaves InUse unset, and keeps a
            // null webView field.
            if (webView == null)
            {
                Close();
                return;
            }

            InUse = true;
            this.webView = webView;
        }

        public Action CloseAction { get; set; }

        /// <summary>
        /// Any change to the search text ends the current search, and Next and Previous stay
        /// disabled until Find runs again. Find is enabled only when there is text to search for.
        /// </summary>
        private void OnChange(object sender, System.EventArgs args)
        {
            butFind.Sensitive = !string.IsNullOrEmpty(txtSearch.Text);

            webView.FinishSearch();
            butFindNext.Sensitive = butFindPrevious.Sensitive = false;
        }

        private void OnFind(object sender, System.EventArgs args)
        {
            // The match case and wrap options are read when Find is pressed, so changing them
            // afterwards has no effect until the next Find.
            webView.StartSearch(txtSearch.Text, chkMatchCase.Active, true, chkWrap.Active);
            butFindNext.Sensitive = butFindPrevious.Sensitive = true;
        }

        private void OnFindPrevious(object sender, System.EventArgs args)
        {
            webView.PreviousSearch();
        }

        private void OnFindNext(object sender, System.EventArgs args)
        {
            webView.NextSearch();
        }

        private void OnClose(object sender, DeleteEventArgs args)
        {
            webView.FinishSearch();
        }

        /// <summary>
        /// InUse is cleared before CloseAction runs, so the callback already sees the window as no
        /// longer in use.
        /// </summary>
        private void OnDestroy(object sender, System.EventArgs args)
        {
            InUse = false;

            CloseAction?.Invoke();
        }
    }
}
