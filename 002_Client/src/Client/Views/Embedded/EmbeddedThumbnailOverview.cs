/*
 * A flow box of session thumbnails that stays in step with ThumbnailManager. Building it
 * subscribes to the open and close events, turns capture on and starts a 3-second timer that
 * refreshes the tiles; Destroy undoes all three. Each refresh either adds or updates a still-image
 * tile, or, for a live session whose detach was requested, moves that session's widget into its
 * tile.
 */
using System;
using System.Linq;
using System.Timers;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Embedded
{
	public class EmbeddedThumbnailOverview : FlowBox
	{
		private const int DefaultHeight = 200;
		private const int DefaultWidth = 300;

		[Builder.Object]
		private readonly FlowBox flowContainer;
		
		private readonly Timer timerRefresh;
		private int height = DefaultHeight;
		private int width = DefaultWidth;

		public EmbeddedThumbnailOverview() : this(BuilderHelper.CreateBuilder())
		{
		}

		private EmbeddedThumbnailOverview(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);

            ThumbnailManager.OnOpened += OpenedHandler;
			ThumbnailManager.OnClosed += ClosedHandler;
			// Capture is switched on for as long as this view exists; Destroy switches it off,
			// unsubscribes and ends the refresh timer, otherwise the static events and the timer
			// would keep this view alive.
			ThumbnailManager.CaptureThumbnails = true;

			this.timerRefresh = new Timer(3000);
			// Elapsed fires off the GTK thread, so the refresh, which reads and changes the tiles,
			// runs through ThreadManager.
			this.timerRefresh.Elapsed += (sender, args) =>
			{
				ThreadManager.Invoke(this.RefreshThumbnails, false, false);
			};

			this.timerRefresh.Start();

			this.RefreshThumbnails();
		}

		/// <summary>
		/// Tiles that hold a detached session control cancel their live preview before the events
		/// and the timer are released.
		/// </summary>
		public override void Destroy()
		{
			foreach (ThumbnailView view in this.flowContainer.Children.OfType<ThumbnailView>())
			{
				if (view.HasDetachedControl)
					view.CancelLivePreview();
			}

			ThumbnailManager.CaptureThumbnails = false;
			ThumbnailManager.OnOpened -= OpenedHandler;
			ThumbnailManager.OnClosed -= ClosedHandler;
			this.timerRefresh.Dispose();

			base.Destroy();
		}

		/// <summary>
		/// The timer is stopped for the length of a refresh and restarted in finally, so the next
		/// wait counts from the end of this one and an exception does not stop later refreshes.
		/// </summary>
		public void RefreshThumbnails()
		{
			this.timerRefresh.Stop();

			try
			{
				var thumbnails = ThumbnailManager.GetThumbnails(width, height);

				foreach (var info in thumbnails)
				{
					if (info is null)
						continue;

					if (info.IsLive)
					{
						Widget control = null;

						// A control exists only when a detach was requested; otherwise the loop
						// below breaks at once and the tile is left as it is.
						if (info.Controller.IsDetachRequested)
							control = info.Controller.Detach();

						foreach (var view in this.flowContainer.Children.OfType<ThumbnailView>().Where(view => view.Controller == info.Controller))
						{
							if (control is null)
								break;

							// The detached control is sized to the tile's current allocation
							// before it is attached.
							control.SizeAllocate(new Rectangle(0, 0, view.Allocation.Width, view.Allocation.Height));
							view.Attach(control);

							break;
						}
					}
					else
					{
						this.AddOrUpdateThumbnailInView(info);
					}
				}
			}
			finally
			{
				this.timerRefresh.Start();
			}
		}

		private void AddOrUpdateThumbnailInView(ThumbnailInfo info)
		{
			if (info is null)
				return;

			// Only the first tile with the same controller is updated; when there is none, a new
			// tile is inserted at position 0, the front of the box.
			foreach (var view in this.flowContainer.Children.OfType<ThumbnailView>().Where(view => view.Controller == info.Controller))
			{
				view.UpdateImage(info.Image);
				view.SetSizeRequest(this.width, this.height);

				return;
			}

			var thumbnail = new ThumbnailView(info);
			thumbnail.UpdateImage(info.Image);
			thumbnail.SetSizeRequest(this.width, this.height);

			this.flowContainer.Insert(thumbnail, 0);
		}

		private void ClosedHandler(IEmbeddedView controller)
		{
			// Removes only the first tile matching the closed controller.
			foreach (var view in this.flowContainer.Children.OfType<ThumbnailView>().Where(view => view.Controller == controller))
			{
				this.flowContainer.Remove(view);

				return;
			}
		}

		private void OpenedHandler(IEmbeddedView view)
		{
			var info = view.GetThumbnail(this.width, this.height);

			this.AddOrUpdateThumbnailInView(info);
		}
	}
}
