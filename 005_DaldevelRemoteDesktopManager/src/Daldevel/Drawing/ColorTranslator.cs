namespace Daldevel.Drawing
{
    /// <summary>
    /// Writes colours as HTML writes them.
    /// </summary>
    public static class ColorTranslator
    {
        /// <summary>
        /// The colour as #RRGGBB.
        /// </summary>
        public static string ToHtml(Color color)
        {
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }
    }
}
