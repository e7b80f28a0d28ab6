using System;
using System.Globalization;

namespace Daldevel.Utils
{
    /// <summary>
    /// MAC addresses written as six hexadecimal bytes separated by colons (or dashes).
    /// </summary>
    public static class MACAddressUtils
    {
        public static bool TryConvertToByteArray(string macAddress, out byte[] bytes)
        {
            bytes = null;
            var parts = (macAddress ?? string.Empty).Trim().Split(':', '-');
            if (parts.Length != 6)
            {
                return false;
            }

            var result = new byte[6];
            for (var i = 0; i < 6; i++)
            {
                if (parts[i].Length == 0 || parts[i].Length > 2 || !byte.TryParse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result[i]))
                {
                    return false;
                }
            }

            bytes = result;
            return true;
        }
    }
}
