/*
 * Edits an HTML document connection as text in a Markdown editor view added to the main box. Text
 * is loaded from a private embedded attachment when the data source supports those and the
 * document has no inline data, and otherwise from Document.Data. Save stores the editor text as
 * UTF-8 bytes, either as embedded data with inline Data cleared or as inline custom data,
 * depending on that same data source capability.
 */
using System.Text;
using Client.Helpers;
using Client.Views.TextEditor.Markdown;
using Daldevel.RemoteDesktopManager;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.DocumentSettings
{
    [EditorForTypeDescriptor(typeof(HtmlEditorDocumentTypeDescriptor))]
    public class HTMLEditorDocumentSettingsView : BaseConnectionSettingsView
    {
        private readonly Connection documentConnection;
        private readonly MarkDownEditorView markDownEditor;

#pragma warning disable 0649, 0169
        [Builder.Object] private readonly Box boxMain;
#pragma warning restore 0649, 0169

        public HTMLEditorDocumentSettingsView(Connection documentConnection) : this(documentConnection, BuilderHelper.CreateBuilder())
        {
        }

        private HTMLEditorDocumentSettingsView(Connection documentConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.documentConnection = documentConnection;
            this.markDownEditor = new MarkDownEditorView();
            this.boxMain.Add(this.markDownEditor);

            // When private attachments are supported and inline Data is null or empty, the content
            // is read from the attachment keyed by the connection ID; a null result leaves the
            // editor empty.
            if (ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported && this.documentConnection.Document.Data.IsNullOrEmpty())
            {
                byte[] file = AttachmentManager.ExportToBytesEmbeddedAttachment(this.documentConnection.ID.ToString(), PrivateAttachmentType.Html);
                if (file != null)
                {
                    this.LoadText(Encoding.UTF8.GetString(file));
                }
            }
            else if (this.documentConnection.Document.Data != null)
            {
                // Inline bytes are decoded as UTF-8, matching the encoding Save uses.
                this.LoadText(Encoding.UTF8.GetString(this.documentConnection.Document.Data));
            }
        }

        public override bool Save()
        {
            if (ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported)
            {
                this.documentConnection.EmbeddedDataInfo = new EmbeddedDataInfo()
                {
                    Data = Encoding.UTF8.GetBytes(this.markDownEditor.Text)
                };
                // Inline Data is cleared so the content lives only in the embedded data, and the
                // mode records which store holds it.
                this.documentConnection.Document.Data = null;
                this.documentConnection.Document.DocumentDataMode = DocumentDataMode.EmbeddedData;
            }
            else
            {
                this.documentConnection.Document.Data = Encoding.UTF8.GetBytes(this.markDownEditor.Text);
                this.documentConnection.Document.DocumentDataMode = DocumentDataMode.CustomData;
            }
            return true;
        }

        private void LoadText(string text)
        {
            // Converts CRLF to LF first so it is not doubled, then turns each LF into the platform
            // newline; for example, "a\r\nb" becomes "a\nb" and then "a" + NewLine + "b".
            text = text.Replace("\r\n", "\n").Replace("\n", System.Environment.NewLine);
            this.markDownEditor.Text = text;
        }
    }
}
