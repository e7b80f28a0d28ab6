/*
 * Modal prompt that shows a connection's message text and accepts only the matching passcode. The
 * constructor fills the label from ConnectionEvents and clears the title. OK responds Ok only when
 * the typed passcode matches, and Cancel always responds Cancel.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Task = System.Threading.Tasks.Task;
using Timer = System.Windows.Forms.Timer;

namespace Client.Windows
{
	public partial class BeforeConnectionPromptMessageWindow : BaseModalDialog
    {
		[Builder.ObjectAttribute] private readonly Entry txtPasscode;
		[Builder.ObjectAttribute] private readonly Label lblMessage;
		[Builder.ObjectAttribute] private readonly Image imgMain;
		
		private readonly ConnectionEvents connectionEvents;
        
		public BeforeConnectionPromptMessageWindow(ConnectionEvents connectionEvents) : this(connectionEvents,BuilderHelper.CreateBuilder())
		{
			
		}
		private BeforeConnectionPromptMessageWindow(ConnectionEvents connectionEvents, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			
			BuilderHelper.Translate(this);

			this.connectionEvents = connectionEvents;
			this.Title = string.Empty;

			this.lblMessage.Text = this.connectionEvents.BeforeConnectionPromptMessage;
			this.imgMain.Pixbuf = ImageManager.ApplicationLarge.ToPixbuf();
		}

		private void OnOk(object sender, EventArgs args)
		{
			// The comparison is an exact string match. A wrong passcode sends no response and
			// shows no message, so the dialog stays open and the user can retry or cancel.
			if (txtPasscode.Text == connectionEvents.BeforeConnectionPassCode)
			{
				Respond(ResponseType.Ok);
			}
		}

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
		}
    }
}
