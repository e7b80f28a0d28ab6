/*
 * A modal dialog that shows the password-pattern help as HTML, read from an embedded manifest
 * resource, in a web view packed into the builder's box.
 */
using System;
using Client.Controls;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows.PasswordGenerator
{
    public class PatternHelpWindow : BaseModalDialog
    {
#pragma warning disable 649
        [Builder.Object] private readonly Box box;
#pragma warning restore 649
        private readonly WebView webHelp;

        public PatternHelpWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private PatternHelpWindow(Builder builder) : base(builder.GetRawOwnedObject(nameof(PatternHelpWindow)))
        {
            builder.Autoconnect(this);
            this.Translate();

            // The native view is created first and its pointer wrapped; the wrapper must exist
            // before the HTML is loaded and the view is packed.
            IntPtr ptr = WebView.NewWebView();
            this.webHelp = new WebView(ptr, WebView.webview_get_view(ptr));
            
            string html = ManifestManager.GetText("Daldevel.RemoteDesktopManager.Resources.Html.HelpPasswordPattern.htm");
            
            this.webHelp.LoadHtml(html);
            this.box.PackStart(this.webHelp, true, true, 0);
            // ShowAll makes the newly packed web view visible along with the dialog.
            this.ShowAll();
        }

        private void OnClose(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Close);
            // The dialog is destroyed on close, so each use needs a new instance.
            Destroy();
        }
    }
}
