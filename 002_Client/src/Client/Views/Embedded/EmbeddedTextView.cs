/*
 * Shows a connection's document as read-only plain text in a scrollable text view. The constructor
 * picks the source once. It uses the embedded private attachment when the data source supports
 * attachments and the stored bytes are empty, and otherwise the stored bytes. When neither source
 * yields data, the view stays empty.
 */
using System;
using System.Text;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Daldevel.Utils;
using Gdk;

namespace Client.Views.Embedded
{
    public class EmbeddedTextView : BaseEmbeddedView
    {
        private readonly TextView txtView;
        private readonly ScrolledWindow scrolledWindow;
        private readonly Connection documentConnection;

        public EmbeddedTextView(EmbeddedConnectionResult embeddedConnectionResult, string text)
            : base(embeddedConnectionResult)
        {
            this.documentConnection = embeddedConnectionResult.Connection;

            this.txtView = new TextView
            {
                Editable = false,
                Buffer = new TextBuffer(new TextTagTable()),
                Justification = Justification.Left
            };

            this.scrolledWindow = new ScrolledWindow { this.txtView };

            this.Add(this.scrolledWindow);

            // If the attachment export returns null, nothing is loaded and the buffer stays empty.
            if (ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported && documentConnection.Document.Data.IsNullOrEmpty())
            {
                var data = AttachmentManager.ExportToBytesEmbeddedAttachment(this.documentConnection.ID.ToString(), PrivateAttachmentType.Document);

                if (data != null)
                {
                    this.LoadText(Encoding.UTF8.GetString(data));
                }

            }
            else if(documentConnection.Document.Data != null)
            {
                this.LoadText(Encoding.UTF8.GetString(documentConnection.Document.Data));
            }

        }

        private void LoadText(string text)
        {
            // "\r\n" is folded to "\n" first so that it is not doubled. For example, "a\r\nb\nc"
            // becomes a, b and c separated by Environment.NewLine.
            txtView.Buffer.Text = text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }
    }
}
