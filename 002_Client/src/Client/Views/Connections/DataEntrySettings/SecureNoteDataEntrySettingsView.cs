/*
 * Edits a connection's secure note as plain text or markdown, using a stack with a builder page
 * named "text" and a markdown editor page added in code. The note type combo decides which page
 * shows, which editor LoadData fills and which editor Save reads from. When the note is protected
 * and IsViewing is set to true, a mask string is loaded instead of the stored note.
 */
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using Client.Views.TextEditor.Markdown;
using Builder = Gtk.Builder;


namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntrySecureNoteConnectionTypeDescriptor))]
    public class SecureNoteDataEntrySettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Mask used instead of HideText when the stored note type is RichText.
        /// </summary>
        private const string HideRtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang4105{\fonttbl{\f0\fnil\fcharset0 Tahoma;}}\viewkind4\uc1\pard\f0\fs17 ••••••••••••••••••••\fs17\par}";
        private const string HideText = "••••••••••••••••••••";
        private const int NOTE_TYPE_VALUE_COLUMN = 1;

        [Builder.Object] private readonly ComboBox cbType;
        [Builder.Object] private readonly CheckButton chkIsSensitive;
        [Builder.Object] private readonly Stack stackView;

        [Builder.Object] private readonly SizeGroup sgMarkDown;
        [Builder.Object] private readonly TextView txtNote;
        [Builder.Object] private readonly Stack stack;


        private readonly Connection dataEntryConnection;
        /// <summary>
        /// False during construction, so the constructor always loads the real note; the mask
        /// applies only once IsViewing is set to true.
        /// </summary>
        private bool isViewing;
        private readonly MarkDownEditorView markdownEditor;

        public SecureNoteDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder())
        {
        }

        private SecureNoteDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
            this.dataEntryConnection = dataEntryConnection;
            this.markdownEditor = new MarkDownEditorView();

            this.stack.AddNamed(markdownEditor, "markdown");

            // When the data source forces secure fields, the checkbox is checked and locked.
            var isSensitive = DataSourceManager.GetCurrentDataSource().ForceSecureFieldsWhenAvailable;
            this.chkIsSensitive.Active = dataEntryConnection.DataEntry.SecureNoteIsProtected || isSensitive;
            this.chkIsSensitive.Sensitive = !isSensitive;

            // Resolving runs before LoadData reads SecureNoteRtf.
            if (DataSourceManager.GetCurrentDataSource().MustResolveSensitiveProperties && isSensitive)
            {
                ActionManager.ResolveSensitives(this.dataEntryConnection);
            }

            // RichText, Note and RDMCustom are left out of the choices (Save keeps plain text or markdown).
            EnumHelper.PopulateLocalized(this.cbType, foo => foo == dataEntryConnection.DataEntry.SecureNoteType, new[] { SecureNoteType.RichText, SecureNoteType.Note, SecureNoteType.RDMCustom });
            this.LoadData(this.SelectedNoteType, dataEntryConnection.DataEntry.SecureNoteIsProtected && this.isViewing ? this.GetHideString() : this.dataEntryConnection.DataEntry.SecureNoteRtf);
        }

        /// <summary>
        /// Setting this reloads the editor, showing the mask or the stored note.
        /// </summary>
        public bool IsViewing
        {
            set
            {
                this.isViewing = value;
                this.LoadData(this.SelectedNoteType, this.dataEntryConnection.DataEntry.SecureNoteIsProtected && this.isViewing ? this.GetHideString() : this.dataEntryConnection.DataEntry.SecureNoteRtf);
            }
            get => this.isViewing;
        }

        /// <summary>
        /// Falls back to MarkDown when the combo has no active row.
        /// </summary>
        private SecureNoteType SelectedNoteType
        {
            get
            {
                if (!this.cbType.GetActiveIter(out TreeIter iter))
                    return SecureNoteType.MarkDown;

                return (SecureNoteType)(this.cbType.Model.GetValue(iter, NOTE_TYPE_VALUE_COLUMN));
            }
        }

        /// <summary>
        /// Type and protection are always written. Note types other than PlainText and MarkDown
        /// leave SecureNoteRtf unchanged, and the method returns true on every path.
        /// </summary>
        public override bool Save()
        {
            this.dataEntryConnection.DataEntry.SecureNoteType = this.SelectedNoteType;
            this.dataEntryConnection.DataEntry.SecureNoteIsProtected = this.chkIsSensitive.Active;

            switch (this.SelectedNoteType)
            {
                case SecureNoteType.PlainText:
                {
                    this.dataEntryConnection.DataEntry.SecureNoteRtf = this.txtNote.Buffer.Text;
                    break;
                }
                case SecureNoteType.MarkDown:
                {
                    this.dataEntryConnection.DataEntry.SecureNoteRtf = this.markdownEditor.Text;
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Chosen by the stored note type, not by the combo's current selection.
        /// </summary>
        private string GetHideString()
        {
            if (this.dataEntryConnection.DataEntry.SecureNoteType == SecureNoteType.RichText)
            {
                return HideRtf;
            }
            else
            {
                return HideText;
            }
        }

        /// <summary>
        /// Other note types load nothing into either editor.
        /// </summary>
        private void LoadData(SecureNoteType noteType, string data)
        {
            switch (noteType)
            {
                case SecureNoteType.PlainText:
                {
                    this.txtNote.Buffer.Text = data;
                    break;
                }
                case SecureNoteType.MarkDown:
                {
                    this.markdownEditor.Text = data;
                    break;
                }
            }
        }

        /// <summary>
        /// Only PlainText and MarkDown switch the stack page; the markdown page also calls
        /// ShowAllCheckSwitcher on the editor.
        /// </summary>
        private void OnNoteTypeChanged(object sender, EventArgs args)
        {
            switch (this.SelectedNoteType)
            {
                case SecureNoteType.PlainText:
                {
                    this.stack.SetVisibleChildFull("text", StackTransitionType.None);
                    break;
                }
                case SecureNoteType.MarkDown:
                {
                    this.stack.SetVisibleChildFull("markdown", StackTransitionType.None);
                        this.markdownEditor.ShowAllCheckSwitcher();
                        break;
                }
            }
        }
    }
}
