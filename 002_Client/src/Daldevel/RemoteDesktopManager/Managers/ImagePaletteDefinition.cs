namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The colour the images of a palette are drawn in, as an HTML colour (#RRGGBB).
    /// </summary>
    public class ImagePaletteDefinition
    {
        public ImagePaletteDefinition(ImagePaletteType type, string color)
        {
            Type = type;
            Color = color;
        }

        public string Color { get; set; }

        public ImagePaletteType Type { get; }
    }
}
