/*
 * Modal dialog that asks for a master key and shows a lock image. The OK handler copies the entry
 * text into MasterKey before responding Ok, so callers read MasterKey only after an Ok response.
 */
using System;
using Client.Helpers;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
	public partial class AskMasterKeyWindow : BaseModalDialog
	{
		[Builder.ObjectAttribute] private readonly Image imgDatasourceLock;
		[Builder.ObjectAttribute] private readonly Entry txtMasterKey;

		public AskMasterKeyWindow() : this(BuilderHelper.CreateBuilder())
		{
			this.imgDatasourceLock.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonLockLarge;
		}
		
		private AskMasterKeyWindow(Builder builder) : base(builder.GetRawOwnedObject("AskMasterKeyWindow"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
		}

		public string MasterKey { get; set; }

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
			// Cancel hides the dialog after responding. OK responds without hiding, which leaves
			// closing to the caller.
			Hide();
		}

		private void OnBtnOkClicked(object sender, EventArgs args)
		{
			this.MasterKey = txtMasterKey.Text;
			Respond(ResponseType.Ok);
		}
	}
}
