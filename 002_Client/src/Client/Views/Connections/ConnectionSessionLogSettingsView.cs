/*
 * Lets the user edit a connection's session-log event settings: a warning when the session is
 * already open, and comment and ticket-number prompts on open, on close and on viewing
 * credentials. The constructor fills the check buttons from connection.Events. It then hides the
 * open and close rows for credential-type entries. For other entries it disables the warning when
 * the connection type has no close logging for the way it opens. The three toggle handlers tie
 * each 'required' box to its prompt box, and Save writes every box back into connection.Events,
 * dropping a 'required' flag whose prompt is off.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

using System;

namespace Client.Views.Connections
{
    public class ConnectionSessionLogSettingsView : Client.Views.Connections.BaseConnectionSettingsView
    {
        /// <summary>
        /// Shown in place of a usable warning box when the connection type cannot log closes for
        /// its current open mode; only the non-credential branch of the constructor sets its
        /// visibility.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.Label lblWarnIfAlreadyOpenedNotSupported;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkWarnIfAlreadyOpened;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkOpenCommentPrompt;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkOpenCommentIsRequired;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkOpenTicketNumberIsRequired;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkCloseCommentPrompt;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkCloseCommentIsRequired;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkCloseTicketNumberIsRequired;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkPromptForCommentOnCredentialsViewed;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkCredentialsViewedCommentIsRequired;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.CheckButton chkCredentialsViewedTicketNumberIsRequired;
  /// <summary>
  /// Edited in place: Save writes straight into its Events object, and the constructor reads
  /// OpenEmbedded and the type fields from it.
  /// </summary>
  private readonly Connection connection;

        public ConnectionSessionLogSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder ("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/ConnectionSessionLogSettingsView.cs"))
        {
        }

        /// <summary>
        /// Autoconnect must run first, since it fills the readonly widget fields that LoadSettings
        /// and the visibility logic below dereference.
        /// </summary>
        private ConnectionSessionLogSettingsView(Connection connection, Gtk.Builder builder) : base (builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);
            this.connection = connection;
            this.LoadSettings();
            // Credential entries keep only the credentials-viewed options; the open and close
            // rows, including the already-opened warning, are hidden.
            if (ConnectionDefinitionManager.IsCredentialType (connection, false))
            {
                this.chkWarnIfAlreadyOpened.Visible = false;
                this.chkOpenCommentPrompt.Visible = false;
                this.chkOpenCommentIsRequired.Visible = false;
                this.chkOpenTicketNumberIsRequired.Visible = false;
                this.chkCloseCommentPrompt.Visible = false;
                this.chkCloseCommentIsRequired.Visible = false;
                this.chkCloseTicketNumberIsRequired.Visible = false;
            }
            else
            {
                // && binds tighter than ||, so this reads (embedded and embedded close mode not
                // None) or (external and external close mode not None). Example: OpenEmbedded true
                // with an embedded close mode of None gives false whatever the external mode is.
                this.chkWarnIfAlreadyOpened.Sensitive = this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseEmbedded (this.connection.ConnectionType, this.connection.ConnectionSubType) != ConnectionLogCloseMode.None || !this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseExternal (this.connection.ConnectionType, this.connection.ConnectionSubType) != ConnectionLogCloseMode.None;
                this.lblWarnIfAlreadyOpenedNotSupported.Visible = !this.chkWarnIfAlreadyOpened.Sensitive;
            }
        }

        public override bool Save ()
        {
            this.connection.Events.WarnIfAlreadyOpened = this.chkWarnIfAlreadyOpened.Active;
            this.connection.Events.OpenCommentPrompt = this.chkOpenCommentPrompt.Active;
            // A required flag counts only while its box is also sensitive, so checking 'required'
            // and then clearing the prompt, which greys the box out, saves false.
            this.connection.Events.OpenCommentIsRequired = this.chkOpenCommentIsRequired.Active && this.chkOpenCommentIsRequired.Sensitive;
            this.connection.Events.TicketNumberIsRequiredOnOpen = this.chkOpenTicketNumberIsRequired.Active && this.chkOpenTicketNumberIsRequired.Sensitive;
            this.connection.Events.CloseCommentPrompt = this.chkCloseCommentPrompt.Active;
            this.connection.Events.CloseCommentIsRequired = this.chkCloseCommentIsRequired.Active && this.chkCloseCommentIsRequired.Sensitive;
            this.connection.Events.TicketNumberIsRequiredOnClose = this.chkCloseTicketNumberIsRequired.Active && this.chkCloseTicketNumberIsRequired.Sensitive;
            this.connection.Events.CredentialViewedPrompt = this.chkPromptForCommentOnCredentialsViewed.Active;
            // The credentials-viewed pair tests the prompt box directly instead of sensitivity;
            // with the prompt off, both required flags save as false even if checked.
            this.connection.Events.CredentialViewedCommentIsRequired = this.chkCredentialsViewedCommentIsRequired.Active && this.chkPromptForCommentOnCredentialsViewed.Active;
            this.connection.Events.TicketNumberIsRequiredOnCredentialViewed = this.chkCredentialsViewedTicketNumberIsRequired.Active && this.chkPromptForCommentOnCredentialsViewed.Active;
            return true;
        }

        /// <summary>
        /// Copies the stored flags into the boxes as they are; it does not touch Sensitive, which
        /// only the toggle handlers change.
        /// </summary>
        private void LoadSettings ()
        {
            this.chkWarnIfAlreadyOpened.Active = this.connection.Events.WarnIfAlreadyOpened;
            this.chkOpenCommentPrompt.Active = this.connection.Events.OpenCommentPrompt;
            this.chkOpenCommentIsRequired.Active = this.connection.Events.OpenCommentIsRequired;
            this.chkOpenTicketNumberIsRequired.Active = this.connection.Events.TicketNumberIsRequiredOnOpen;
            this.chkCloseCommentPrompt.Active = this.connection.Events.CloseCommentPrompt;
            this.chkCloseCommentIsRequired.Active = this.connection.Events.CloseCommentIsRequired;
            this.chkCloseTicketNumberIsRequired.Active = this.connection.Events.TicketNumberIsRequiredOnClose;
            this.chkPromptForCommentOnCredentialsViewed.Active = this.connection.Events.CredentialViewedPrompt;
            this.chkCredentialsViewedCommentIsRequired.Active = this.connection.Events.CredentialViewedCommentIsRequired;
            this.chkCredentialsViewedTicketNumberIsRequired.Active = this.connection.Events.TicketNumberIsRequiredOnCredentialViewed;
        }

        /// <summary>
        /// Each of these three handlers enables or greys out the comment-required and
        /// ticket-required boxes of one group to match its prompt box, and Save relies on that
        /// state to decide what is stored.
        /// </summary>
        private void OnPromptOpenToggle (object sender, EventArgs args)
        {
            this.chkOpenCommentIsRequired.Sensitive = this.chkOpenCommentPrompt.Active;
            this.chkOpenTicketNumberIsRequired.Sensitive = this.chkOpenCommentPrompt.Active;
        }

        private void OnPromptCloseToggle (object sender, EventArgs args)
        {
            this.chkCloseCommentIsRequired.Sensitive = this.chkCloseCommentPrompt.Active;
            this.chkCloseTicketNumberIsRequired.Sensitive = this.chkCloseCommentPrompt.Active;
        }

        private void OnPromptCredentialsViewedToggle (object sender, EventArgs args)
        {
            this.chkCredentialsViewedCommentIsRequired.Sensitive = this.chkPromptForCommentOnCredentialsViewed.Active;
            this.chkCredentialsViewedTicketNumberIsRequired.Sensitive = this.chkPromptForCommentOnCredentialsViewed.Active;
        }
    }
}
