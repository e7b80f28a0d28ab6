/*
 * Modal dialog for editing or viewing a note through the Message property. Read-only mode disables
 * the text view and changes the title. Each note change re-enables OK only when the text has
 * visible content.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Task = System.Threading.Tasks.Task;
using Timer = System.Windows.Forms.Timer;

namespace Client.Windows
{
	public partial class ConnectionLogNoteWindow : BaseModalDialog
    {
		[Builder.ObjectAttribute] private readonly Gtk.Label lblTitle;
        [Builder.ObjectAttribute] private readonly Gtk.TextView txtNotes;
        [Builder.ObjectAttribute] private readonly Gtk.Button butOk;

        private bool enableMessage = true;

        public ConnectionLogNoteWindow(bool readOnly = false) : this(BuilderHelper.CreateBuilder())
        {
            if (readOnly)
            {
	            this.txtNotes.Sensitive = false;
	            this.lblTitle.Text = UIResources.lblViewEntryComment;
            }
        }
        private ConnectionLogNoteWindow(Gtk.Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
	        builder.Autoconnect(this);
	        
	        BuilderHelper.Translate(this);
        }

        public string Message
        {
            get => this.txtNotes.Buffer.Text;
            // Null is stored as empty text, so the buffer and the getter always hold a string.
            set => this.txtNotes.Buffer.Text = value ?? string.Empty;
        }

        private void OnNoteChange(object sender, EventArgs args)
        {
            // Text made only of spaces or line breaks counts as no note and keeps OK disabled.
            this.butOk.Sensitive = !string.IsNullOrWhiteSpace(this.txtNotes.Buffer.Text);
        }
    }
}
