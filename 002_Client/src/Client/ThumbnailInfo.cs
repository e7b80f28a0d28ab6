/*
 * Pairs an embedded view with a thumbnail image or a live flag. IsValid is true only when the
 * thumbnail is live or has an image, so the live constructor with false gives an invalid entry.
 */
using System;
using Client.Interfaces;
using Client.Views.Embedded;
using Gdk;

namespace Client
{
    public class ThumbnailInfo
    {
        public ThumbnailInfo(IEmbeddedView controller, Pixbuf image)
        {
            this.Image = image;
            this.Controller = controller;
        }

        public ThumbnailInfo(BaseEmbeddedView controller, Boolean isLive)
        {
            this.Image = null;
            this.IsLive = isLive;
            this.Controller = controller;
        }

        public IEmbeddedView Controller { get; }
        public Pixbuf Image { get; }
        public Boolean IsLive { get; }
        public Boolean IsValid => this.IsLive || this.Image != null;
    }
}
