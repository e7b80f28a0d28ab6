/*
 * Modal dialog that displays one connection log record. The constructor copies each field of the
 * ConnectionLogEntity into its own widget, and nothing is written back. Null strings become empty
 * text, the embedded flag defaults to unchecked, and date fields go through ToText. The message
 * type is shown by its ConnectionLogMessage name only when it is a defined member.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Gtk;
using Client.Windows.ConnectionSettings;
using Client.Views.Connections.CredentialSettings;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Task=System.Threading.Tasks.Task;
using Exception=System.Exception;

namespace Client.Windows
{
	public partial class ConnectionLogEntryWindow : BaseModalDialog
	{
		[Builder.ObjectAttribute] private readonly Entry txtConnection;
		[Builder.ObjectAttribute] private readonly Entry txtConnectionType;
		[Builder.ObjectAttribute] private readonly Entry txtGroup;
		[Builder.ObjectAttribute] private readonly Entry txtMessage;
		[Builder.ObjectAttribute] private readonly Entry txtStart;
		[Builder.ObjectAttribute] private readonly Entry txtEnd;
		[Builder.ObjectAttribute] private readonly TextView txtNotes;
		[Builder.ObjectAttribute] private readonly Entry txtUsername;
		[Builder.ObjectAttribute] private readonly CheckButton chkOpenEmbeddedTabbed;
		[Builder.ObjectAttribute] private readonly Entry txtDatabaseUser;
		[Builder.ObjectAttribute] private readonly Entry txtMachineName;
		[Builder.ObjectAttribute] private readonly Entry txtMessageType;
		[Builder.ObjectAttribute] private readonly Entry txtApplication;
		[Builder.ObjectAttribute] private readonly Entry txtHost;
		[Builder.ObjectAttribute] private readonly Entry txtVersion;
		[Builder.ObjectAttribute] private readonly Entry txtClosedBy;
		[Builder.ObjectAttribute] private readonly Entry txtCloseTime;
		[Builder.ObjectAttribute] private readonly TextView txtOnOpenComment;
		[Builder.ObjectAttribute] private readonly TextView txtOnCloseComment;

		public ConnectionLogEntryWindow(ConnectionLogEntity logEntity) : this(logEntity,BuilderHelper.CreateBuilder())
		{
			
		}
		private ConnectionLogEntryWindow(ConnectionLogEntity logEntity, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			
			BuilderHelper.Translate(this);
			
			// Each nullable string falls back to empty, so every entry here is given a string
			// rather than null.
			this.txtConnection.Text = logEntity.ConnectionName ?? string.Empty;
			this.txtConnectionType.Text = logEntity.ConnectionTypeName ?? string.Empty;
			this.txtGroup.Text = logEntity.GroupName ?? string.Empty;
			this.txtMessage.Text = logEntity.Message ?? string.Empty;
			this.txtStart.Text = logEntity.StartDateTime.ToText();
			this.txtEnd.Text = logEntity.EndDateTime.ToText();
			this.txtNotes.Buffer.Text = logEntity.Comment ?? string.Empty;
			this.txtUsername.Text = logEntity.Username ?? string.Empty;
			// A null IsEmbedded leaves the box unchecked, just as false does.
			this.chkOpenEmbeddedTabbed.Active = logEntity.IsEmbedded ?? false;
			this.txtDatabaseUser.Text = logEntity.LoggedUserName ?? string.Empty;
			this.txtMachineName.Text = logEntity.MachineName ?? string.Empty;
			// A missing code, or one with no named ConnectionLogMessage member, shows as blank
			// text. It does not show as the bare number that a plain cast and ToString would
			// print.
			this.txtMessageType.Text = logEntity.MessageType.HasValue && Enum.IsDefined(typeof(ConnectionLogMessage), logEntity.MessageType) ? ((ConnectionLogMessage)logEntity.MessageType).ToString() : string.Empty;
			this.txtApplication.Text = logEntity.Application ?? string.Empty;
			this.txtHost.Text = logEntity.HostName ?? string.Empty;
			this.txtVersion.Text = logEntity.Version ?? string.Empty;
			this.txtClosedBy.Text = logEntity.ManualClosedBy ?? string.Empty;
			this.txtCloseTime.Text = logEntity.ManualEndDateTime.ToText();
			// Prompt fills the on-open comment box and ClosePrompt fills the on-close box. The
			// record's Comment went to the notes view above.
			this.txtOnOpenComment.Buffer.Text = logEntity.Prompt ?? string.Empty;
			this.txtOnCloseComment.Buffer.Text = logEntity.ClosePrompt ?? string.Empty;
		}
	}
}
