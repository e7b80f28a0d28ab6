/*
 * Shows a text or RTF document as plain text in an editable text view, next to an Advanced page
 * with file size, creator, creation date and a preview flag. The content is exported as a string,
 * and RTF is converted to plain text, so saving writes plain text back. Save stores the bytes as
 * embedded data or inline data depending on data source support and on whether the connection is a
 * template or a child, and assigns an EmbeddedDataID if none exists.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;
using System;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Views.Connections.DocumentSettings
{
    [EditorForTypeDescriptor(typeof(TextRtfDocumentTypeDescriptor))]
    public class TextRTFDocumentSettingsView : BaseConnectionSettingsView
    {
        private readonly Connection documentConnection;

#pragma warning disable 0649, 0169
		[Builder.Object] private readonly CheckButton chkAllowPreview;
		[Builder.Object] private readonly Grid gridAdvanced;
        [Builder.Object] private readonly Label lblFileSize;
        [Builder.Object] private readonly Label lblCreator;
        [Builder.Object] private readonly Label lblCreationDate;
		[Builder.Object] private readonly Stack stackPages;
        [Builder.Object] private readonly TextView txtTextView;
#pragma warning restore 0649, 0169

        public TextRTFDocumentSettingsView(Connection documentConnection) : this(documentConnection, BuilderHelper.CreateBuilder())
		{
		}

        private TextRTFDocumentSettingsView(Connection documentConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
			BuilderHelper.Translate(this.gridAdvanced);

            this.documentConnection = documentConnection;

            // The text view's parent widget is added as the page, so the view stays inside its own
            // container.
            this.stackPages.AddTitled(this.txtTextView.Parent, UIResources.gbText, UIResources.gbText);
            this.stackPages.AddTitled(this.gridAdvanced, UIResources.gbAdvanced, UIResources.gbAdvanced);

            var text = DocumentTypeService.ExportDocumentToString(this.documentConnection);

            // RTF is detected only by the "{\rtf" prefix and converted to plain text, so
            // formatting is not written back on save.
            if (text.StartsWith("{\\rtf"))
            {
                text = RtfHelper.ToText(text);
            }

            this.txtTextView.Buffer.Text = text;

            var suffix = new[] { "B", "KB", "MB", "GB", "TB" };
            double value = this.documentConnection.Document.Size;

            var i = 0;
            // Divides by 1024 while the value is at least 1024 and a larger suffix remains; for
            // example, 1536 gives 1.5 and i = 1, shown as "1.5 KB", and anything beyond TB stays
            // in TB.
            for (; value >= 1024d && i < suffix.Length - 1; ++i, value /= 1024d);

            // A size of 0 leaves the label empty instead of showing "0 B".
            this.lblFileSize.Text = value > 0d ? $"{value:0.##} {suffix[i]}" : string.Empty;
            this.lblCreator.Text = this.documentConnection.CreatedBy;
            // A null creation date shows an empty label.
            this.lblCreationDate.Text = this.documentConnection.CreationDateTime?.ToString() ?? string.Empty;
            this.chkAllowPreview.Active = this.documentConnection.Document.AllowPreview;
        }

        public override bool Save()
        {
            this.documentConnection.Document.AllowPreview = this.chkAllowPreview.Active;

            // Embedded storage is used only when the data source supports private attachments and
            // the connection is neither a template nor a child; otherwise the bytes go inline as
            // custom data.
            if (ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported && !this.documentConnection.IsTemplate && !this.documentConnection.IsChild)
            {
                this.documentConnection.EmbeddedDataInfo = new EmbeddedDataInfo()
                {
                    Data = this.txtTextView.Buffer.Text.ToBytes()
                };

                this.documentConnection.Document.Data = null;
                this.documentConnection.Document.DocumentDataMode = DocumentDataMode.EmbeddedData;
            }
            else
            {
                this.documentConnection.Document.Data = this.txtTextView.Buffer.Text.ToBytes();
                this.documentConnection.Document.DocumentDataMode = DocumentDataMode.CustomData;
            }

            // An ID is generated only when none exists, so it stays the same across later saves in
            // either mode.
            if (string.IsNullOrEmpty(this.documentConnection.Document.EmbeddedDataID))
            {
                this.documentConnection.Document.EmbeddedDataID = Guid.NewGuid().ToString();
            }

            return true;
        }
    }
}
