/*
 * Edits the file part of a document entry: its data mode, the path or link, whether web default
 * credentials apply, and read-only size, creator and creation time. The constructor fills the
 * controls from the connection's Document. OnModeChanged keeps the documentDataMode field and the
 * visible buttons in step with the combo, and the browse button writes a picked path into txtURI.
 * Save validates, copies the values back and, for a freshly chosen file in a storing mode, passes
 * the path to ConnectionManager.UpdateDocument.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.DocumentSettings
{
    /// <summary>
    /// This one view is registered as the editor for every listed document type descriptor, so all
    /// of them share this settings page.
    /// </summary>
    [EditorForTypeDescriptor(typeof(CertificateDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(DefaultDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(EmailDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(ExcelDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(HtmlDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(ImageDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(OneNoteDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(PhonebookDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(PowerPointDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(RDDDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(RichTextEditorDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(SpreadsheetDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(TextEditorDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(TextPlainDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(VideoDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(VisioDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(WordDocumentTypeDescriptor))]
    public class DefaultDocumentSettingsView : BaseConnectionSettingsView
    {
        [Builder.Object]
        private readonly Button butBrowse;
        [Builder.Object]
        private readonly Button butNavigate;
        [Builder.Object]
        private readonly CheckButton chkUseDefaultCredentials;
        [Builder.Object]
        private readonly ComboBox cbMode;
        [Builder.Object]
        private readonly Entry txtURI;
        [Builder.Object]
        private readonly Label lblFileSize;
        [Builder.Object]
        private readonly Label lblCreator;
        [Builder.Object]
        private readonly Label lblCreationDate;
        private readonly Connection documentConnection;
        private bool IsNew;
        private bool EmbedDataInXml;
        /// <summary>
        /// Mode last picked in cbMode, set by OnModeChanged; Save compares it with the Document's
        /// stored mode to tell whether txtURI now names a new file.
        /// </summary>
        private DocumentDataMode documentDataMode;
        /// <summary>
        /// Model column of cbMode from which OnModeChanged reads the DocumentDataMode value.
        /// </summary>
        private const int MODEL_COLUMN_MODE = 1;

        public DefaultDocumentSettingsView(Connection documentConnection)
            : this(documentConnection, BuilderHelper.CreateBuilder())
        {
        }

        private DefaultDocumentSettingsView(Connection documentConnection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.documentConnection = documentConnection;

            // A document still in Legacy mode is moved to Local before the controls are filled,
            // because the combo leaves Legacy out and would have no matching row.
            if (ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported && this.IsNew || this.documentConnection.Document.DocumentDataMode == DocumentDataMode.Legacy)
                this.documentConnection.Document.DocumentDataMode = DocumentDataMode.Local;

            LoadConnection();
        }

        public override bool Save()
        {
            TreeIter iter;
            if (!this.cbMode.GetActiveIter(out iter))
                return false;

            // A file was chosen when the field no longer holds the stored name, or holds a name
            // again after a mode change emptied it.
            var fileChosen = this.txtURI.Text != this.documentConnection.Document.Filename || documentDataMode != this.documentConnection.Document.DocumentDataMode;
            // An empty path fails in every mode, LinkOnly included; since a mode change clears the
            // field, switching mode forces a new path or link.
            if (string.IsNullOrEmpty(this.txtURI.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheFilenameIsRequired);
                return false;
            }
            // The stored mode is overwritten only after fileChosen was computed from the old
            // value, so that comparison still sees the change.
            this.documentConnection.Document.DocumentDataMode = documentDataMode;
            this.documentConnection.Document.UseWebDefaultCredentials = this.chkUseDefaultCredentials.Active;
            this.documentConnection.Document.Filename = this.txtURI.Text;
            // The file content is stored only for modes other than LinkOnly, and only from a file
            // that was chosen; a link keeps just its path.
            if (documentDataMode != DocumentDataMode.LinkOnly && fileChosen)
                ConnectionManager.UpdateDocument(this.documentConnection, this.txtURI.Text);
            return true;
        }

        private void LoadConnection()
        {
            this.IsNew = string.IsNullOrEmpty(this.documentConnection.Document.Filename);
            this.EmbedDataInXml = this.documentConnection.Document.DocumentType == DocumentConnectionType.Text;
            // Fills cbMode with the localized DocumentDataMode values except Legacy and selects
            // the stored one.
            EnumHelper.PopulateLocalized(this.cbMode, (value => value == this.documentConnection.Document.DocumentDataMode), new[] { DocumentDataMode.Legacy });
            this.txtURI.Text = this.documentConnection.Document.Filename;
            this.chkUseDefaultCredentials.Active = this.documentConnection.Document.UseWebDefaultCredentials;

            // This section formats the string depending on the file size and sets it correctly
            string[] sizes = {"B", "KB", "MB", "GB", "TB"};
            // The size is divided by 1024 until it is under 1024 or TB is reached: 1536 gives 1.5
            // KB, 5368709120 gives 5 GB, and larger sizes stay in TB.
            double len = this.documentConnection.Document.Size;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1) {
                order++;
                len = len / 1024;
            }

            // "0.##" keeps at most two decimals, so 1.234 shows as 1.23; a size of zero leaves the
            // label empty instead of "0 B".
            this.lblFileSize.Text = len > 0 ? string.Format("{0:0.##} {1}", len, sizes[order]) : string.Empty;
            this.lblCreator.Text = this.documentConnection.CreatedBy;
            lblCreationDate.Text = $"{this.documentConnection.CreationDateTime}";
        }

        private void OnModeChanged(object sender, EventArgs args)
        {
            TreeIter iter;
            if (!this.cbMode.GetActiveIter(out iter))
                return;
            this.documentDataMode = (DocumentDataMode)this.cbMode.Model.GetValue(iter, MODEL_COLUMN_MODE);
            // LinkOnly shows the navigate button and the credentials box in place of browse, since
            // a link is opened rather than picked from disk.
            this.butNavigate.Visible = (this.documentDataMode == DocumentDataMode.LinkOnly);
            this.butBrowse.Visible = !this.butNavigate.Visible;
            this.chkUseDefaultCredentials.Visible = this.documentDataMode == DocumentDataMode.LinkOnly;
            // Any mode other than the stored one clears the path; picking the stored mode again
            // does not bring the old path back.
            if (this.documentConnection.Document.DocumentDataMode != this.documentDataMode)
                this.txtURI.Text = string.Empty;
        }

        private void OnButNavigate(object sender, EventArgs args)
        {
            try
            {
                // Failures are only written to the console; the user sees no message.
                WebBrowserService.OpenBrowser(this.txtURI.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void OnButBrowse(object sender, EventArgs args)
        {
            if (this.documentConnection == null)
                return;
            FileFilter fileFilter = new FileFilter();
            // Each extension from DocumentTypeService becomes one "*.ext" pattern in a single
            // filter, e.g. "pdf" becomes "*.pdf".
            foreach (string str in DocumentTypeService.GetFilter(this.documentConnection))
                fileFilter.AddPattern("*." + str);
            FileChooserDialog fileChooserDialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.butCancel, ResponseType.Cancel, UIResources.butSelect, ResponseType.Ok)
            {
                Filter = fileFilter
            };
            // -5 is GTK's ResponseType.Ok, the Select button; any other response leaves the field
            // as it was. Only the first selected file is used.
            if (fileChooserDialog.Run() == -5)
            {
                if (fileChooserDialog.Filenames.Length == 0)
                    return;
                this.txtURI.Text = fileChooserDialog.Filenames[0];
            }
            fileChooserDialog.Destroy();
        }
    }
}
