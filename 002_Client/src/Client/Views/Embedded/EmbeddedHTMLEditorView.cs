/*
 * Renders a connection's document as Markdown in an embedded web view, with an edit button above
 * it. The constructor builds the layout and calls LoadText. LoadText takes its text from the
 * document bytes stored on the connection, or from the embedded private attachment when the data
 * source supports attachments and the stored bytes are empty. If neither source gives any text, it
 * keeps the text the caller passed. The text is converted to HTML together with the CSS from
 * GetStyle, then loaded into the web view.
 */
using System;
using Client.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;
using System.Text;
using Daldevel.Utils;

namespace Client.Views.Embedded
{
    public class EmbeddedHTMLEditorView : BaseEmbeddedView
    {
        private readonly WebView webView;
        private readonly Button butEdit;
        private readonly Connection documentConnection;

        public EmbeddedHTMLEditorView(EmbeddedConnectionResult embeddedConnectionResult, string text) : base(embeddedConnectionResult)
        {
            this.documentConnection = embeddedConnectionResult.Connection;

            this.butEdit = new Button
            {
                Image = new Gtk.Image(ImageResources.RibbonEditSmall),
                Halign = Align.Start
            };

            // After the edit dialog returns, the view reloads. The text captured by the
            // constructor is only the fallback, because the connection's document bytes are read
            // again and take precedence.
            this.butEdit.Clicked += (sender, args) =>
             {
                 ActionManager.EditConnection(UIManager.FrmMain);
                 this.LoadText(text);
             };

            var gObject = WebView.NewWebView();
            this.webView = new WebView(gObject, WebView.webview_get_view(gObject));
            var mainVertical = new Box(Orientation.Vertical, 5)
            {
                Hexpand = true,
                Vexpand = true,
                BorderWidth = 5
            };

            this.webView.Vexpand = true;

            this.Add(mainVertical);
            mainVertical.Add(this.butEdit);
            mainVertical.Add(this.webView);

            this.LoadText(text);
        }

        private string PrepareText(string text)
        {
            // Line endings are folded to "\n" first so that "\r\n" is not expanded twice. For
            // example, "a\r\nb\nc" becomes a, b and c separated by Environment.NewLine.
            return text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }

        private string GetStyle()
        {
            string style = String.Empty;

            // With no handbook style sheets configured, the two bundled CSS resources are
            // concatenated. Otherwise only the first configured sheet's data is used.
            if (RootConnectionManager.RootConnection.Root.HandbookStyleSheets == null || RootConnectionManager.RootConnection.Root.HandbookStyleSheets.Length == 0)
            {
                style += MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.prism-okaidia.css");
                style += MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.markdown-styles.css");
            }
            else
            {
                style = RootConnectionManager.RootConnection.Root.HandbookStyleSheets[0].Data;
            }

            return style;
        }

        private void LoadText(string text)
        {
            // When attachments are supported, the stored bytes are empty and the export returns
            // null, text stays as the caller passed it. The same holds when attachments are
            // unsupported and the stored bytes are null.
            if (ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported && documentConnection.Document.Data.IsNullOrEmpty())
            {
                var data = AttachmentManager.ExportToBytesEmbeddedAttachment(this.documentConnection.ID.ToString(), PrivateAttachmentType.Document);

                if (data != null)
                {
                    text = this.PrepareText(Encoding.UTF8.GetString(data));
                }
            }
            else if (this.documentConnection.Document.Data != null)
            {
                text = this.PrepareText(Encoding.UTF8.GetString(this.documentConnection.Document.Data));
            }

            // A null text becomes an empty string, so GenerateMarkdown always receives a string.
            this.webView.LoadHtml(MarkdownHelper.GenerateMarkdown(text ?? string.Empty, this.GetStyle()));
            this.webView.ShowAll();
        }
    }
}
