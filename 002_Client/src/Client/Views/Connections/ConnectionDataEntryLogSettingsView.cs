/*
 * Shows and edits a connection's comment and ticket-number prompt flags held in connection.Events.
 * The constructor builds the widgets from a Gtk.Builder, binds them to the fields, translates
 * them, then copies the stored flags into the check buttons. Save copies them back, keeping each
 * "required" flag only while its prompt is on. The two toggle handlers enable or disable the
 * "required" boxes to match their prompt boxes.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections
{
    public class ConnectionDataEntryLogSettingsView : BaseConnectionSettingsView
    {
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkOpenCommentPromptOnBrowserExtensionLink;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkOpenCommentPrompt;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkOpenCommentIsRequired;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkOpenTicketNumberIsRequired;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkPromptForCommentOnCredentialsViewed;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkCredentialsViewedCommentIsRequired;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkCredentialsViewedTicketNumberIsRequired;

        private readonly Connection connection;

        public ConnectionDataEntryLogSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect has to run before LoadSettings, since the check-button fields are only
        /// filled in by it. The connection must be stored first too, because LoadSettings reads
        /// connection.Events.
        /// </summary>
        private ConnectionDataEntryLogSettingsView(Connection connection, Gtk.Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            LoadSettings();
        }

        public override bool Save()
        {
            connection.Events.OpenCommentPromptOnBrowserExtensionLink = chkOpenCommentPromptOnBrowserExtensionLink.Active;
            connection.Events.OpenCommentPrompt = chkOpenCommentPrompt.Active;
            // An open "required" flag is kept only while the box is both checked and sensitive.
            // For example, with both open prompts unchecked, OnPromptOpenToggle makes the box
            // insensitive, so a checked box still saves false.
            connection.Events.OpenCommentIsRequired = chkOpenCommentIsRequired.Active && chkOpenCommentIsRequired.Sensitive;
            connection.Events.TicketNumberIsRequiredOnOpen = chkOpenTicketNumberIsRequired.Active && chkOpenTicketNumberIsRequired.Sensitive;
            connection.Events.CredentialViewedPrompt = chkPromptForCommentOnCredentialsViewed.Active;
            // These flags test the prompt box's Active state, not their own Sensitive.
            // OnPromptCredentialsViewedToggle keeps the two in step, so the result matches.
            connection.Events.CredentialViewedCommentIsRequired = chkCredentialsViewedCommentIsRequired.Active && chkPromptForCommentOnCredentialsViewed.Active;
            connection.Events.TicketNumberIsRequiredOnCredentialViewed = chkCredentialsViewedTicketNumberIsRequired.Active && chkPromptForCommentOnCredentialsViewed.Active;
            // Always reports success; nothing here is validated.
            return true;
        }

        private void LoadSettings()
        {
            chkOpenCommentPromptOnBrowserExtensionLink.Active = connection.Events.OpenCommentPromptOnBrowserExtensionLink;
            chkOpenCommentPrompt.Active = connection.Events.OpenCommentPrompt;
            chkOpenCommentIsRequired.Active = connection.Events.OpenCommentIsRequired;
            chkOpenTicketNumberIsRequired.Active = connection.Events.TicketNumberIsRequiredOnOpen;
            chkPromptForCommentOnCredentialsViewed.Active = connection.Events.CredentialViewedPrompt;
            chkCredentialsViewedCommentIsRequired.Active = connection.Events.CredentialViewedCommentIsRequired;
            chkCredentialsViewedTicketNumberIsRequired.Active = connection.Events.TicketNumberIsRequiredOnCredentialViewed;
        }

        private void OnPromptOpenToggle(object sender, EventArgs args)
        {
            // Either open prompt is enough to enable the "required" boxes.
            chkOpenCommentIsRequired.Sensitive = chkOpenCommentPrompt.Active || chkOpenCommentPromptOnBrowserExtensionLink.Active;
            chkOpenTicketNumberIsRequired.Sensitive = chkOpenCommentPrompt.Active || chkOpenCommentPromptOnBrowserExtensionLink.Active;
        }

        private void OnPromptCredentialsViewedToggle(object sender, EventArgs args)
        {
            chkCredentialsViewedCommentIsRequired.Sensitive = chkPromptForCommentOnCredentialsViewed.Active;
            chkCredentialsViewedTicketNumberIsRequired.Sensitive = chkPromptForCommentOnCredentialsViewed.Active;
        }
    }
}
