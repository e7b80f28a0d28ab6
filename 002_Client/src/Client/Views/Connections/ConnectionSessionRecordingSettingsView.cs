/*
 * Edits a connection's session recording options: recording mode, recording target, destination
 * folder mode and path, and file-name mode, custom name and prompt flag. LoadSettings fills the
 * four enum combos and the text fields from connection.Recording before the combos' Changed events
 * are subscribed, so loading does not trigger a write. After that, every combo change copies all
 * controls into connection.Recording and then recomputes which controls are shown. Visibility is
 * derived from the connection's resolved recording mode and target, not from the combos. Save
 * checks that a custom path or file name is not blank before committing.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Views.Connections
{
    public partial class ConnectionSessionRecordingSettingsView : Client.Views.Connections.BaseConnectionSettingsView
    {
        [Gtk.Builder.ObjectAttribute]
    private readonly ComboBox cbMode;
        /// <summary>
        /// Each of the four list stores holds its combo's entries with the enum value in column 1,
        /// which the Current* properties read back.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
    private readonly ListStore storeMode;
        [Gtk.Builder.ObjectAttribute]
    private readonly Label lblRecording;
        [Gtk.Builder.ObjectAttribute]
    private readonly ComboBox cbRecording;
        [Gtk.Builder.ObjectAttribute]
    private readonly ListStore storeRecording;
        [Gtk.Builder.ObjectAttribute]
    private readonly Label lblDestination;
        [Gtk.Builder.ObjectAttribute]
    private readonly ComboBox cbDestination;
        [Gtk.Builder.ObjectAttribute]
    private readonly ListStore storeDestination;
        [Gtk.Builder.ObjectAttribute]
    private readonly Entry txtDestination;
        [Gtk.Builder.ObjectAttribute]
    private readonly Label lblFilename;
        [Gtk.Builder.ObjectAttribute]
    private readonly ComboBox cbFilename;
        [Gtk.Builder.ObjectAttribute]
    private readonly ListStore storeFilename;
        [Gtk.Builder.ObjectAttribute]
    private readonly Entry txtFilename;
        [Gtk.Builder.ObjectAttribute]
    private readonly CheckButton chkAlwaysPromptName;
  /// <summary>
  /// Both OnDataChange and Save write into this connection's Recording object directly.
  /// </summary>
  private readonly Connection connection;

        public ConnectionSessionRecordingSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder ("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/ConnectionSessionRecordingSettingsView.cs"))
        {
        }

        private ConnectionSessionRecordingSettingsView(Connection connection, Builder builder) : base (builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);
            this.connection = connection;
            this.LoadSettings();
            // Subscribed only after LoadSettings so that populating the combos does not commit
            // into the connection.
            this.cbMode.Changed += new EventHandler (this.OnDataChange);
            this.cbRecording.Changed += new EventHandler (this.OnDataChange);
            this.cbDestination.Changed += new EventHandler (this.OnDataChange);
            this.cbFilename.Changed += new EventHandler (this.OnDataChange);
            // Called once explicitly because no Changed event has fired since the subscriptions
            // above.
            this.SetControlsState();
        }

        /// <summary>
        /// Each Current* property reads the enum from column 1 of the active row and falls back to
        /// a fixed value when no row is active: Inherit here, RemoteDesktopManager for the target,
        /// UseDefault for the directory and AlwaysPromptName for the file name.
        /// </summary>
        private SessionRecordingMode CurrentMode
        {
            get => this.cbMode.GetActiveIter (out TreeIter iter) ? (SessionRecordingMode) this.storeMode.GetValue (iter, 1) : SessionRecordingMode.Inherit;
        }

        private SessionRecordingTarget CurrentRecordingMode
        {
            get => !this.cbRecording.GetActiveIter(out TreeIter iter) ? SessionRecordingTarget.RemoteDesktopManager : (SessionRecordingTarget) this.storeRecording.GetValue(iter, 1);
        }

        private SessionRecordingDirectoryMode CurrentDestinationMode
        {
            get => this.cbDestination.GetActiveIter (out TreeIter iter) ? (SessionRecordingDirectoryMode) this.storeDestination.GetValue (iter, 1) : SessionRecordingDirectoryMode.UseDefault;
        }

        private SessionRecordingFileNameMode CurrentFileNameMode
        {
            get => !this.cbFilename.GetActiveIter(out TreeIter iter) ? SessionRecordingFileNameMode.AlwaysPromptName : (SessionRecordingFileNameMode) this.storeFilename.GetValue(iter, 1);
        }

        public override bool Save ()
        {
            // Blank or whitespace-only text only matters when the matching combo selects the
            // custom option; a path typed under UseDefault is still saved as it is. Returning
            // false skips the commit, though combo choices may already be in the connection
            // because OnDataChange commits on every change.
            if (this.CurrentDestinationMode == SessionRecordingDirectoryMode.CustomPath && string.IsNullOrWhiteSpace (this.txtDestination.Text))
            {
                UIService.ShowValidationMessage (MsgResources.TheRecordingPathIsRequired);
                return false;
            }
            if (this.CurrentFileNameMode == SessionRecordingFileNameMode.CustomFileName && string.IsNullOrWhiteSpace (this.txtFilename.Text))
            {
                UIService.ShowValidationMessage (MsgResources.TheRecordingFileNameIsRequired);
                return false;
            }
            this.CommitIntoConnection();
            return true;
        }

        /// <summary>
        /// Writes the text boxes and the check box as well as the combos, so any combo change also
        /// pushes the current text into the connection.
        /// </summary>
        private void CommitIntoConnection()
        {
            this.connection.Recording.Mode = this.CurrentMode;
            this.connection.Recording.SessionRecordingTarget = this.CurrentRecordingMode;
            this.connection.Recording.DirectoryMode = this.CurrentDestinationMode;
            this.connection.Recording.Destination = this.txtDestination.Text;
            this.connection.Recording.FileNameMode = this.CurrentFileNameMode;
            this.connection.Recording.CustomFileName = this.txtFilename.Text;
            this.connection.Recording.CustomPromptForName = this.chkAlwaysPromptName.Active;
        }

        /// <summary>
        /// Reads the resolved mode and target from the connection, not from the combos, which is
        /// why OnDataChange commits before calling it. Example: mode Inherit resolving to Disable
        /// hides the recording, destination and file-name rows alike.
        /// </summary>
        private void SetControlsState()
        {
            // recordingDisabled is true when recording resolves to disabled. In that case every dependent
            // control is hidden.
            bool recordingDisabled = SessionRecordingManager.ResolveSessionRecordingMode (this.connection) == SessionRecordingMode.Disable;
            // recordsToServer is true when recording goes to a recording server the data source supports.
            // Local destination and file-name settings do not apply then.
            bool recordsToServer = SessionRecordingManager.ResolveSessionRecordingTarget (this.connection) == SessionRecordingTarget.RecordingServer && DataSourceManager.DataSource.SupportRecordingServer;
            // The target combo appears only for a Hub data source.
            this.lblRecording.Visible = this.cbRecording.Visible = DataSourceManager.DataSource.DataSourceType == DataSourceType.Hub && !recordingDisabled;
            this.lblDestination.Visible = this.cbDestination.Visible = !recordingDisabled && !recordsToServer;
            this.txtDestination.Visible = this.CurrentDestinationMode == SessionRecordingDirectoryMode.CustomPath && !recordingDisabled && !recordsToServer;
            // File-name controls never apply to the ScreenshotSequence connection type; the custom
            // name box and its prompt check appear only with CustomFileName selected.
            this.lblFilename.Visible = this.cbFilename.Visible = this.connection.ConnectionType != ConnectionType.ScreenshotSequence && !recordingDisabled && !recordsToServer;
            this.txtFilename.Visible = this.chkAlwaysPromptName.Visible = this.CurrentFileNameMode == SessionRecordingFileNameMode.CustomFileName && this.connection.ConnectionType != ConnectionType.ScreenshotSequence && !recordingDisabled && !recordsToServer;
        }

        private void OnDataChange (object sender, EventArgs args)
        {
            this.CommitIntoConnection();
            this.SetControlsState();
        }

        private void LoadSettings()
        {
            // Each predicate compares an enum value with the stored setting, which gives
            // PopulateLocalized a way to pick the entry matching the connection.
            this.cbMode.PopulateLocalized<SessionRecordingMode>(this.IsCurrentMode);
            this.cbRecording.PopulateLocalized<SessionRecordingTarget>(this.IsCurrentRecordingTarget);
            this.cbDestination.PopulateLocalized<SessionRecordingDirectoryMode>(this.IsCurrentDirectoryMode);
            this.cbFilename.PopulateLocalized<SessionRecordingFileNameMode>(this.IsCurrentFileNameMode);
            // Null stored strings become empty so the entries never receive null.
            this.txtDestination.Text = this.connection.Recording.Destination ?? string.Empty;
            this.txtFilename.Text = this.connection.Recording.CustomFileName ?? string.Empty;
            this.chkAlwaysPromptName.Active = this.connection.Recording.CustomPromptForName;
        }

        private bool IsCurrentMode(SessionRecordingMode value)
        {
            return value == this.connection.Recording.Mode;
        }

        private bool IsCurrentRecordingTarget(SessionRecordingTarget value)
        {
            return value == this.connection.Recording.SessionRecordingTarget;
        }

        private bool IsCurrentDirectoryMode(SessionRecordingDirectoryMode value)
        {
            return value == this.connection.Recording.DirectoryMode;
        }

        private bool IsCurrentFileNameMode(SessionRecordingFileNameMode value)
        {
            return value == this.connection.Recording.FileNameMode;
        }
    }
}
