/*
 * Creates bitmap wrappers from a file path or a byte buffer by forwarding to the kernel's bitmap
 * factory, which is read once when the class is initialized.
 */
namespace Core.Graphics
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;

    public static class BitmapWrapperUtils
    {
        private static readonly IBitmapWrapperFactory bitmapFactory = BitmapWrapperFactory;

        public static IBitmapWrapper FromPath(string path)
        {
            return bitmapFactory.Create(path);
        }

        public static IBitmapWrapper FromBytes(byte[] bytes, int size)
        {
            return bitmapFactory.Create(bytes, size);
        }
    }
}
