using System.Collections.Generic;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The colours of the image palettes. Every palette starts in the default colour (the blue of
    /// the dashboard panels); a theme may change a palette's colour through its definition.
    /// </summary>
    public static class ImagePaletteManager
    {
        public static readonly string DefaultColor = ColorTranslator.ToHtml(Color.FromArgb(31, 133, 235));

        private static readonly Dictionary<ImagePaletteType, ImagePaletteDefinition> definitions = new Dictionary<ImagePaletteType, ImagePaletteDefinition>();

        /// <summary>
        /// The definition is made on first use, in the default colour.
        /// </summary>
        public static ImagePaletteDefinition GetDefinition(ImagePaletteType type)
        {
            if (!definitions.TryGetValue(type, out var definition))
            {
                definition = new ImagePaletteDefinition(type, DefaultColor);
                definitions.Add(type, definition);
            }

            return definition;
        }

        public static Color GetPaletteColorAsColor(ImagePaletteType type)
        {
            var html = GetDefinition(type).Color.TrimStart('#');
            return Color.FromArgb(System.Convert.ToInt32(html.Substring(0, 2), 16), System.Convert.ToInt32(html.Substring(2, 2), 16), System.Convert.ToInt32(html.Substring(4, 2), 16));
        }

        /// <summary>
        /// #RRGGBB, or #AARRGGBB with withAlpha.
        /// </summary>
        public static string ToHexColor(Color color, bool withAlpha)
        {
            return withAlpha ? "#" + color.A.ToString("X2") + ColorTranslator.ToHtml(color).Substring(1) : ColorTranslator.ToHtml(color);
        }
    }
}
