/*
 * An embedded VNC session that wraps a VNCControl created in Setup, so Setup must run before any
 * member that uses control. Connecting is asynchronous: Connect returns true at once, OnConnect
 * stores the control's result code in status, and OnConnectCompleted treats anything other than 0
 * as failure and shows an error. For the thumbnail overview the control can be detached, shown
 * scaled, and later attached back with the view's own display style.
 */
using System;
using Client.Enums;
using Client.Views.Controls.Sessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using MenuItem = Gtk.MenuItem;
using Screen = Gdk.Screen;
using Size = System.Drawing.Size;

namespace Client.Views.Embedded
{
	public class EmbeddedVNCView : BaseEmbeddedView
	{
		private VNCControl control;
		/// <summary>
		/// Starts at Int32.MaxValue, so a completion that runs without OnConnect having set a
		/// result counts as a failure, because it is not 0.
		/// </summary>
		private int status = Int32.MaxValue;

		public EmbeddedVNCView(EmbeddedConnectionResult result) : base(result)
		{
		}

		public override bool CanLiveDisplay => true;

		public override bool CanTypeClipboard => true;

		public override bool Connected => this.control?.IsConnected ?? false;

		protected override bool UseAsyncConnect => true;

		/// <summary>
		/// The saved display style and the view's allocation are put back on the control before it
		/// is re-added.
		/// </summary>
		public override void Attach()
		{
			this.control.SessionView.SwitchDisplayStyle(this.DisplayStyle);
			this.control.ResetSessionViewSize();
			this.control.SizeAllocate(new Rectangle(0, 0, this.Allocation.Width, this.Allocation.Height));

			this.Add(this.control);
			this.IsDetached = false;
		}

		public override bool Connect()
		{
			return true;
		}

		/// <summary>
		/// The control is switched to Scale for the thumbnail tile, and clearing IsDetachRequested
		/// stops the overview from asking for it again.
		/// </summary>
		public override Widget Detach()
		{
			this.control.SessionView.SetSize(-1, -1);
			this.control.SessionView.SwitchDisplayStyle(DisplayStyle.Scale);

			this.Remove(this.control);

			this.IsDetachRequested = false;
			this.IsDetached = true;

			return this.control;
		}

		public override void Disconnect()
		{
			base.Disconnect();
			this.control.Disconnect();
		}

		public override void DispatchInput(INPUT[] inputs)
		{
			this.control.DispatchInput(inputs);
		}

		public override void ExecuteSpecialCommand(string name)
		{
			// Only "CtrlAltDel", the Name given in GetSpecialCommands, is handled; other names do
			// nothing.
			switch (name)
			{
				case "CtrlAltDel":
				{
					this.control.SendCtrlAltDel();
					break;
				}
			}
		}

		public override MenuItem[] GetSpecialCommands()
		{
			return new[]
			{
				new MenuItem { Name = "CtrlAltDel", Label = UIResources.mnuSendCtrlAltDelete }
			};
		}

		public override void FocusContent()
		{
			this.control.GrabFocus();
		}

		public override ThumbnailInfo GetThumbnail(int width, int height)
		{
			// While the control is detached or about to be, a live ThumbnailInfo with no image is
			// returned, so the overview handles the control itself instead of a picture.
			if (this.IsDetached || this.IsDetachRequested)
				return new ThumbnailInfo(this, true);

			var image = control.GetThumbnail(width, height);

			return new ThumbnailInfo(this, image);
		}

		public override bool Setup(Connection connection, OpenConnectionMode mode)
		{
			this.control = new VNCControl();
			var setup = this.control.Setup(connection);

			// The control's initial display style is copied here so Attach can restore it after a
			// detach.
			this.DisplayStyle = this.control.DisplayStyle;

			return setup;
		}

		protected override void CancelConnect()
		{
			this.control.Cancel();
		}

		protected override void OnConnect()
		{
			this.status = this.control.Connect();
		}

		protected override bool OnConnectCompleted()
		{
			if (this.status != 0)
			{
				UIManager.ShowErrorMessage(string.Format(MsgResources.UnableToConnectToHostX, this.Connection.Host));
				return false;
			}

			this.control.PerformAfterConnect();
			this.FocusContent();

			return true;
		}

		protected override void OnShown()
		{
			base.OnShown();

			this.Add(this.control);
			this.ShowAll();
		}
	}
}
