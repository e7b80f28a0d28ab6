using System;

namespace Daldevel.Utils
{
    /// <summary>
    /// A Guid written as the hexadecimal of its 16 bytes (Guid.ToByteArray order), and back.
    /// </summary>
    public static class GuidUtils
    {
        public static string ToHexString(this Guid value)
        {
            return value.ToByteArray().ByteArrayToHexString();
        }

        /// <summary>
        /// Throws FormatException when the text is not 32 hexadecimal digits.
        /// </summary>
        public static Guid FromHexString(this string value)
        {
            if (value == null || value.Length != 32)
            {
                throw new FormatException("A Guid in hexadecimal has 32 digits.");
            }

            return new Guid(StringUtils.HexStringToByteArray(value));
        }
    }
}
