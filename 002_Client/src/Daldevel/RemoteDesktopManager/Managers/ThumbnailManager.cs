/*
 * Gathers thumbnails of open embedded sessions when capture is enabled, and relays view open and
 * close notifications to subscribers of its two static events.
 */
using System.Collections.Generic;
using System.Linq;
using Client;
using Client.Interfaces;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class ThumbnailManager
	{
		public delegate void ThumbnailNotification(IEmbeddedView view);

		public static bool CaptureThumbnails { get; set; }

		public static event ThumbnailNotification OnClosed;

		public static event ThumbnailNotification OnOpened;

		public static ThumbnailInfo[] GetThumbnails(int width, int height)
		{
			List<ThumbnailInfo> thumbnailInfos = new List<ThumbnailInfo>();
			// With capture off, an empty array is returned without touching any view.
			if (!CaptureThumbnails) {
				return thumbnailInfos.ToArray();
			}

			// Containers without a connection are skipped, so each thumbnail comes from a view
			// tied to a connection.
			foreach (var container in EmbeddedViewManager.Children.Where(container => container.Connection != null)) {
				thumbnailInfos.Add(container.EmbeddedView.GetThumbnail(width, height));
			}

			return thumbnailInfos.ToArray();
		}

		public static void ViewClosed(IEmbeddedView view)
		{
			OnClosed?.Invoke(view);
		}

		public static void ViewOpened(IEmbeddedView view)
		{
			OnOpened?.Invoke(view);
		}
	}
}
