/*
 * Asks for permission in a modal dialog with editable friendly-name and friendly-text fields. The
 * caller supplies the button captions. FriendlyName and FriendlyText read and write the entries
 * directly, so their values live only in the widgets and can be read after the dialog responds. OK
 * and Cancel each set the matching response and hide the dialog.
 */
using Gtk;
using System;
using Action = System.Action;
using Timer = System.Timers.Timer;
using static Gtk.Builder;

namespace Client.Windows
{
	public class WaykAuthChallengeDialog : BaseModalDialog
	{
		[ObjectAttribute] private readonly Button butOk;
		[ObjectAttribute] private readonly Button butCancel;
		[ObjectAttribute] private readonly Gtk.Label lblPfp;
		[ObjectAttribute] private readonly Gtk.Label lblFriendlyName;
		[ObjectAttribute] private readonly Gtk.Label lblFriendlyText;

		[ObjectAttribute] private Entry txtFriendlyName;
		[ObjectAttribute] private Entry txtFriendlyText;

		public string FriendlyName
		{
			get => txtFriendlyName.Text;
			set => txtFriendlyName.Text = value;
		}

		public string FriendlyText
		{
			get => txtFriendlyText.Text;
			set => txtFriendlyText.Text = value;
		}

		public WaykAuthChallengeDialog(string okText, string cancelText) : this(okText,  cancelText, Helpers.BuilderHelper.CreateBuilder())
		{
		}

		private WaykAuthChallengeDialog(string okText, string cancelText, Builder builder) : base(builder.GetRawOwnedObject("WaykAuthChallengeDialog"))
		{
			builder.Autoconnect(this);
			Helpers.BuilderHelper.Translate(this);

			// Set after Translate, so these fixed English captions replace whatever the builder
			// gave the labels.
			lblPfp.Text = "Prompt For Permission";
			lblFriendlyName.Text = "Friendly Name";
			lblFriendlyText.Text = "Friendly Text";

			butOk.Label = okText;
			butCancel.Label = cancelText;
		}

		private void OnOk(object sender, EventArgs args)
		{
			Respond(Gtk.ResponseType.Ok);
			Hide();
		}

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(Gtk.ResponseType.Cancel);
			Hide();
		}
	}
}
