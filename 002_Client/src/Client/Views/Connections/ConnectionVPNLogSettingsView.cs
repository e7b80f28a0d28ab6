/*
 * Edits a connection's session-logging options: a warn-if-already-opened flag, and whether a
 * comment is prompted for, and required, when the connection opens and when it closes. The
 * constructor builds the widgets and copies the five flags from connection.Events into the check
 * buttons. It then enables the warning check only where the connection type supports close logging
 * in the mode it opens in. Save writes the check states back to the same Events object.
 */
using System;

using Gtk;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;

using Client.Helpers;

namespace Client.Views.Connections
{
    public class ConnectionVPNLogSettingsView : BaseConnectionSettingsView
    {
        [Builder.Object]
        private readonly Label lblWarnIfAlreadyOpenedNotSupported;
        [Builder.Object]
        private readonly CheckButton chkWarnIfAlreadyOpened;
        [Builder.Object]
        private readonly CheckButton chkOpenCommentPrompt;
        [Builder.Object]
        private readonly CheckButton chkOpenCommentIsRequired;
        [Builder.Object]
        private readonly CheckButton chkCloseCommentPrompt;
        [Builder.Object]
        private readonly CheckButton chkCloseCommentIsRequired;

        private readonly Connection connection;

        public ConnectionVPNLogSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The builder must be autoconnected before LoadSettings runs, because the check-button
        /// fields stay null until Autoconnect fills them.
        /// </summary>
        private ConnectionVPNLogSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            this.LoadSettings();

            // Support is checked for the mode the connection actually opens in: embedded asks
            // SupportLogCloseEmbedded, external asks SupportLogCloseExternal, and
            // ConnectionLogCloseMode.None in that mode disables the warning check.
            this.chkWarnIfAlreadyOpened.Sensitive = this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseEmbedded(this.connection.ConnectionType, this.connection.ConnectionSubType) != ConnectionLogCloseMode.None || !this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseExternal(this.connection.ConnectionType, this.connection.ConnectionSubType) != ConnectionLogCloseMode.None;
            // The explanatory label is shown exactly when the warning check is disabled, and
            // hidden otherwise.
            this.lblWarnIfAlreadyOpenedNotSupported.Visible = !this.chkWarnIfAlreadyOpened.Sensitive;
        }

        /// <summary>
        /// Copies all five check states onto connection.Events and always returns true. A disabled
        /// warning check still saves whatever Active state it holds.
        /// </summary>
        public override bool Save()
        {
            this.connection.Events.WarnIfAlreadyOpened = this.chkWarnIfAlreadyOpened.Active;
            this.connection.Events.OpenCommentPrompt = this.chkOpenCommentPrompt.Active;
            this.connection.Events.OpenCommentIsRequired = this.chkOpenCommentIsRequired.Active;
            this.connection.Events.CloseCommentPrompt = this.chkCloseCommentPrompt.Active;
            this.connection.Events.CloseCommentIsRequired = this.chkCloseCommentIsRequired.Active;

            return true;
        }

        private void LoadSettings()
        {
            this.chkWarnIfAlreadyOpened.Active = this.connection.Events.WarnIfAlreadyOpened;
            this.chkOpenCommentPrompt.Active = this.connection.Events.OpenCommentPrompt;
            this.chkOpenCommentIsRequired.Active = this.connection.Events.OpenCommentIsRequired;
            this.chkCloseCommentPrompt.Active = this.connection.Events.CloseCommentPrompt;
            this.chkCloseCommentIsRequired.Active = this.connection.Events.CloseCommentIsRequired;
        }

        /// <summary>
        /// The "required" option only matters while a prompt is shown, so it is enabled only while
        /// the open-prompt check is active. The close pair below follows the same rule.
        /// </summary>
        private void OnPromptOpenToggle(object sender, EventArgs args)
        {
            this.chkOpenCommentIsRequired.Sensitive = this.chkOpenCommentPrompt.Active;
        }
        
        private void OnPromptCloseToggle(object sender, EventArgs args)
        {
            this.chkCloseCommentIsRequired.Sensitive = this.chkCloseCommentPrompt.Active;
        }
    }
}
