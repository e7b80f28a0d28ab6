/*
 * Shows a remote frame, held in an unmanaged buffer, inside a GTK drawing area through a Cairo
 * image surface built over that buffer's memory. Initialize must run before a frame can be drawn;
 * until then OnDrawn paints only black and GetThumbnail returns a blank image of the requested
 * size. OnDrawn, RegionUpdated and ScaleInput share one mapping: a shrink-to-fit ratio times Zoom,
 * with the image centered by half of the leftover window space, so a change to one of them must be
 * made in all three.
 */
using Cairo;
using Client.Utils;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using System;
using Format = Cairo.Format;
using Rectangle = Gdk.Rectangle;
using Stock = Gtk.Stock;

namespace Daldevel.RemoteDesktopManager.Renderers
{
    public class CairoRenderer : DrawingArea, IRenderer
    {
        public IMemoryBuffer MemoryBuffer { get; private set; }

        private readonly object queueLock = new object();

        /// <summary>
        /// Created over MemoryBuffer.Handle, so pixels written into the buffer show on the next
        /// draw without a copy, and the buffer has to stay alive as long as this surface.
        /// </summary>
        private ImageSurface imageSurface;

        private int width, height;

        private float zoom = 1f;

        public float Zoom
        {
            get { return zoom; }
            set
            {
                zoom = value;
                // The size request follows frame size times zoom, e.g. a 1920x1080 frame at zoom
                // 0.5 asks for 960x540.
                SetSizeRequest((int)(this.width * value), (int)(this.height * value));
                QueueDraw();
            }
        }

        public Pixbuf GetThumbnail(int w, int h)
        {
            if (imageSurface == null)
            {
                return new Pixbuf(Colorspace.Rgb, true, 8, w, h);
            }
            else
            {
                return imageSurface.ToPixbuf(0, 0, imageSurface.Width, imageSurface.Height).ScaleSimple(w, h, InterpType.Bilinear);
            }
        }

        public void Initialize(IMemoryBuffer memoryBuffer, int w, int h)
        {
            MemoryBuffer?.Dispose();

            MemoryBuffer = memoryBuffer;

            width = w;
            height = h;

            imageSurface?.Dispose();
            // Rgb24 takes four bytes per pixel with the top byte unused, hence a stride of width *
            // 4; the surface is rebuilt because both the buffer and the size may have changed.
            imageSurface = new ImageSurface(MemoryBuffer.Handle, Format.Rgb24, w, h, width * 4);
        }

        /// <summary>
        /// Maps a frame region to window coordinates and invalidates it on the UI thread. Like
        /// OnDrawn, it includes zoom in the ratio.
        /// </summary>
        public void RegionUpdated(Rectangle rect)
        {
            ThreadManager.Invoke(() =>
            {
                if (Window == null)
                {
                    return;
                }

                // Example: a 1920x1080 frame in a 960x720 window at zoom 1 gives ratio 0.5, an
                // image of 960x540 and offsets (0, 90), so region (100, 100, 200, 50) invalidates
                // (50, 140, 100, 25).
                double ratio = GetContainerToImageRatio() * this.zoom;

                int imageWidthInContainer = (int)(this.width * ratio);
                int imageHeightInContainer = (int)(this.height * ratio);

                int x = (Window.Width - imageWidthInContainer) / 2;
                int y = (Window.Height - imageHeightInContainer) / 2;

                int scaledX = (int)(rect.X * ratio) + x;
                int scaledY = (int)(rect.Y * ratio) + y;
                int scaledWidth = (int)(rect.Width * ratio);
                int scaledHeight = (int)(rect.Height * ratio);

                Rectangle r = new Rectangle(scaledX, scaledY, scaledWidth, scaledHeight);

                lock (queueLock)
                {
                    // Window is read again under the lock, so a widget that lost its window after
                    // the first check is not invalidated.
                    var tempWindow = Window;

                    if (tempWindow == null)
                    {
                        return;
                    }

                    tempWindow.InvalidateRect(r, true);
                }
            }, false, false);
        }

        public (int, int) ScaleInput(int x, int y)
        {
            double ratio = GetContainerToImageRatio() * this.zoom;

            int imageWidthInContainer = (int)(this.width * ratio);
            int imageHeightInContainer = (int)(this.height * ratio);

            int remoteX = (Window.Width - imageWidthInContainer) / 2;
            int remoteY = (Window.Height - imageHeightInContainer) / 2;

            // Inverse of the mapping in RegionUpdated: window point (50, 140) in that example
            // gives (100, 100); points in the black border give negative or out-of-range values,
            // which are not clamped.
            int scaledX = (int)((x - remoteX) / ratio);
            int scaledY = (int)((y - remoteY) / ratio);

            return (scaledX, scaledY);
        }

        protected override void OnDestroyed()
        {
            this.imageSurface?.Dispose();

            base.OnDestroyed();
        }

        protected override bool OnDrawn(Context cr)
        {
            cr.Antialias = Antialias.None;

            // background
            cr.SetSourceRGB(0, 0, 0);
            cr.Paint();

            if (imageSurface == null)
            {
                return true;
            }

            double ratio = GetContainerToImageRatio() * this.zoom;

            int imageWidthInContainer = (int)(this.width * ratio);
            int imageHeightInContainer = (int)(this.height * ratio);

            int width = (Window.Width - imageWidthInContainer) / 2;
            int height = (Window.Height - imageHeightInContainer) / 2;

            // Translate comes before Scale so the offsets stay in window pixels while the surface
            // itself is drawn at ratio.
            cr.Translate(width, height);
            cr.Scale(ratio, ratio);

            cr.SetSourceSurface(imageSurface, 0, 0);
            cr.Paint();

            cr.GetTarget().Dispose();

            cr.Dispose();

            return true;
        }

        private double GetContainerToImageRatio()
        {
            // Returns 1 when the window holds the whole frame, so the frame is never enlarged
            // beyond zoom; otherwise the smaller axis ratio keeps the aspect, e.g. 960/1920 = 0.5
            // against 720/1080 ≈ 0.67 gives 0.5.
            if (Window == null || (Window.Width >= this.width && Window.Height >= this.height))
            {
                return 1;
            }

            double widthRatio = Window.Width / (double)this.width;
            double heightRatio = Window.Height / (double)this.height;

            return Math.Min(widthRatio, heightRatio);
        }
    }
}
