namespace Daldevel.Graphics
{
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Services;

    /// <summary>
    /// Service that creates empty images; the caller gives them a name and their consumers load
    /// them.
    /// </summary>
    public class ImageFactory : IImageFactory, IService
    {
        public string ServiceName => "ImageFactory";

        public IImage Create()
        {
            return new Daldevel.Drawing.Image();
        }
    }
}
