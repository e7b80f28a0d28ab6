/*
 * Creates an image through the kernel's image factory and labels it with the given name.
 */
namespace Core.Graphics
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;

    public static class Image
    {
        public static IImage ImageNamed(string imageName)
        {
            IImage image = ImageFactory.Create();
            image.ImageName = imageName;
            return image;
        }
    }
}
