namespace Daldevel.Drawing
{
    /// <summary>
    /// A colour given by its red, green and blue parts (0 to 255), opaque unless told otherwise.
    /// </summary>
    public class Color
    {
        private Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static Color Black => FromArgb(0, 0, 0);

        public static Color Blue => FromArgb(0, 0, 255);

        public static Color DarkGray => FromArgb(169, 169, 169);

        public static Color ForestGreen => FromArgb(34, 139, 34);

        public static Color Green => FromArgb(0, 128, 0);

        public static Color Orange => FromArgb(255, 165, 0);

        public static Color Red => FromArgb(255, 0, 0);

        public static Color WhiteSmoke => FromArgb(245, 245, 245);

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public static Color FromArgb(int red, int green, int blue)
        {
            return new Color(255, (byte)red, (byte)green, (byte)blue);
        }

        public static implicit operator Color(System.Drawing.Color color)
        {
            return new Color(color.A, color.R, color.G, color.B);
        }

        public static implicit operator System.Drawing.Color(Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
