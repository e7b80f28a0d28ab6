namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A custom icon found in the custom SVG folder: the name it is chosen by, the MD5 of that
    /// name and the SVG file.
    /// </summary>
    public class CustomImageSet
    {
        public string ImageMD5 { get; set; }

        public string ImageName { get; set; }

        public string SvgImagePath { get; set; }
    }
}
