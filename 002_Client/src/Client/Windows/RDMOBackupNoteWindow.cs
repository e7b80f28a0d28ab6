/*
 * Edits a backup note in a modal dialog: Note reads and writes the text buffer, turning null into
 * an empty string, and ReadOnly switches editing off or on.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System;

namespace Client.Windows
{
    public class RDMOBackupNoteWindow : BaseModalDialog
    {
        [Builder.Object] private readonly TextView txtNotes;
        [Builder.Object] private readonly Button butOk;

        public RDMOBackupNoteWindow() : this(BuilderHelper.CreateBuilder())
        {

        }
        
        private RDMOBackupNoteWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);
        }

        public string Note
        {
            get => txtNotes.Buffer.Text;
            set => txtNotes.Buffer.Text = value ?? string.Empty;
        }

        public bool ReadOnly
        {
            // The inverse of Editable: true means the note cannot be edited.
            get => !txtNotes.Editable;
            set => txtNotes.Editable = !value;
        }

        private void OnNoteChange(object sender, EventArgs args)
        {
            // OK stays disabled while the note is empty or only whitespace, so a note of "  "
            // cannot be confirmed.
            butOk.Sensitive = !string.IsNullOrWhiteSpace(txtNotes.Buffer.Text);
        }
    }
}
