using Daldevel.RemoteDesktopManager.Managers;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the descriptors of the kinds of things the program knows (VPNs, ...) have in common:
    /// a name, an SVG image name and the images shown for them.
    /// </summary>
    public abstract class BaseDescriptor
    {
        private Image smallImage;

        private Image largeImage;

        public virtual Image DefaultLargeImage
        {
            get { return largeImage ?? ImageResources.GetSvgLargeImage(SvgName, ImagePaletteType); }
        }

        public virtual Image DefaultSmallImage
        {
            get { return smallImage ?? ImageResources.GetSvgSmallImage(SvgName, ImagePaletteType); }
        }

        public virtual ImagePaletteType ImagePaletteType
        {
            get { return ImagePaletteType.Default; }
        }

        public string Name { get; protected set; }

        public virtual string NameID
        {
            get { return GetType().Name; }
        }

        public string SvgName { get; protected set; }

        /// <summary>
        /// Images given by the kind itself; without them the images are drawn from the SVG name.
        /// </summary>
        protected void SetImages(Image small, Image large)
        {
            smallImage = small;
            largeImage = large;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
