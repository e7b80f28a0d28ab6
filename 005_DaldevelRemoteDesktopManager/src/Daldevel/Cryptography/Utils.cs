using System;
using System.Text;

namespace Daldevel.Cryptography
{
    /// <summary>
    /// The encodings the program uses, and the header that marks sealed data.
    /// </summary>
    public static class Utils
    {
        internal const int HeaderLength = 3;

        private static readonly byte[] Magic = { 0x44, 0x43 };

        public static bool ValidateHeader(byte[] data, DataType type)
        {
            return data != null && data.Length >= HeaderLength && data[0] == Magic[0] && data[1] == Magic[1] && data[2] == (byte)type;
        }

        /// <summary>
        /// Whether the Base64 text holds data of that type (false when it is not Base64).
        /// </summary>
        public static bool ValidateHeaderFromBase64(string value, DataType type)
        {
            return ValidateHeader(DecodeFromBase64(value), type);
        }

        internal static byte[] Header(DataType type)
        {
            return new[] { Magic[0], Magic[1], (byte)type };
        }

        /// <summary>
        /// Null when the text is not Base64.
        /// </summary>
        public static byte[] DecodeFromBase64(this string value)
        {
            if (value == null)
            {
                return null;
            }
            try
            {
                return Convert.FromBase64String(value);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static byte[] Base64StringToByteArray(string value)
        {
            return DecodeFromBase64(value);
        }

        public static byte[] DecodeFromBase64Url(string value)
        {
            if (value == null)
            {
                return null;
            }
            var base64 = value.Replace('-', '+').Replace('_', '/');
            return DecodeFromBase64(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        public static string EncodeToBase64String(this byte[] data)
        {
            return data == null ? null : Convert.ToBase64String(data);
        }

        public static string EncodeToBase64UrlString(byte[] data)
        {
            return data == null ? null : Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static byte[] StringToUtf8ByteArray(string value)
        {
            return value == null ? null : Encoding.UTF8.GetBytes(value);
        }

        public static string ByteArrayToUtf8String(this byte[] data)
        {
            return data == null ? null : Encoding.UTF8.GetString(data);
        }
    }
}
