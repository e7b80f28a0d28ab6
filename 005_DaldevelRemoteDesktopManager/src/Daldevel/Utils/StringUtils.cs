using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Daldevel.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// A new, empty, read-only secure string.
        /// </summary>
        public static SecureString EmptySecureString
        {
            get
            {
                var value = new SecureString();
                value.MakeReadOnly();
                return value;
            }
        }

        /// <summary>
        /// Appends ":port" to the host of the URL when a port is given and the URL has none.
        /// </summary>
        public static string AddPortToURL(string url, int port)
        {
            if (string.IsNullOrEmpty(url) || port <= 0)
            {
                return url;
            }

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsDefaultPort)
            {
                return url;
            }

            return new UriBuilder(uri) { Port = port }.Uri.ToString();
        }

        public static bool AreCaseInsensitiveEquals(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static string Concat<T>(IEnumerable<T> values, string separator)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }

        public static byte[] DecodeBase64(string value)
        {
            return string.IsNullOrEmpty(value) ? new byte[0] : Convert.FromBase64String(value);
        }

        public static string EncodeBase64(byte[] value)
        {
            return value == null ? string.Empty : Convert.ToBase64String(value);
        }

        public static string EnsureLeadingSlash(string value)
        {
            return EnsureLeadingString(value, "\\");
        }

        public static string EnsureLeadingString(this string value, string leading)
        {
            value = value ?? string.Empty;
            return value.StartsWith(leading, StringComparison.Ordinal) ? value : leading + value;
        }

        /// <summary>
        /// Puts the text between double quotes. With always false, only text holding a space is
        /// quoted; text already quoted is left as it is.
        /// </summary>
        public static string EnsureQuote(this string value, bool always = true)
        {
            if (string.IsNullOrEmpty(value) || (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\"")))
            {
                return value;
            }

            return always || value.Contains(" ") ? "\"" + value + "\"" : value;
        }

        /// <summary>
        /// Group paths use backslashes.
        /// </summary>
        public static string EnsureTraillingSlash(this string value)
        {
            return EnsureTraillingString(value, "\\");
        }

        public static string EnsureTraillingString(this string value, string trailling)
        {
            value = value ?? string.Empty;
            return value.EndsWith(trailling, StringComparison.Ordinal) ? value : value + trailling;
        }

        public static string FirstLine(string value)
        {
            return SplitLines(value).FirstOrDefault() ?? string.Empty;
        }

        public static string FormatKiloByteToString(long kiloBytes)
        {
            string[] units = { "KB", "MB", "GB", "TB" };
            double size = kiloBytes;
            var unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return string.Format(CultureInfo.CurrentCulture, "{0:0.##} {1}", size, units[unit]);
        }

        public static string FromBytes(byte[] value)
        {
            return value == null ? null : Encoding.UTF8.GetString(value);
        }

        /// <summary>
        /// Null stays null.
        /// </summary>
        public static string FromSecureString(this SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            var pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }
            }
        }

        /// <summary>
        /// A hash that stays the same from one run to the next (FNV-1a), unlike string.GetHashCode.
        /// </summary>
        public static int GetHashCode32(this string value)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var c in value ?? string.Empty)
                {
                    hash = (hash ^ c) * 16777619;
                }

                return hash;
            }
        }

        /// <summary>
        /// The bytes as upper-case hexadecimal, two digits each, e.g. { 0x0A, 0xFF } gives "0AFF".
        /// </summary>
        public static string ByteArrayToHexString(this byte[] value)
        {
            return value == null ? string.Empty : BitConverter.ToString(value).Replace("-", string.Empty);
        }

        public static byte[] HexStringToByteArray(this string value)
        {
            var bytes = new byte[value.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        /// The positions of every occurrence of the text.
        /// </summary>
        public static int[] IndexOfAll(string value, string text)
        {
            var result = new List<int>();
            for (var index = value.IndexOf(text, StringComparison.Ordinal); index >= 0; index = value.IndexOf(text, index + text.Length, StringComparison.Ordinal))
            {
                result.Add(index);
            }

            return result.ToArray();
        }

        public static bool IsGuid(this string value)
        {
            Guid guid;
            return Guid.TryParse(value, out guid);
        }

        public static bool IsHttp(string value)
        {
            return value != null && (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty(this SecureString value)
        {
            return value == null || value.Length == 0;
        }

        public static bool IsRtf(string value)
        {
            return value != null && value.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal);
        }

        /// <summary>
        /// A menu label without its trailing dots ("Settings..." gives "Settings").
        /// </summary>
        public static string TrimDots(this string value)
        {
            return value?.TrimEnd('.', '\u2026');
        }

        public static string NullToEmpty(this string value)
        {
            return value ?? string.Empty;
        }

        public static string QuoteString(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Runs of white space become a single space.
        /// </summary>
        public static string ReduceWhitespace(string value)
        {
            return value == null ? null : Regex.Replace(value, @"\s+", " ");
        }

        public static string RemoveDiacritics(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var builder = new StringBuilder();
            foreach (var c in value.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(c);
                }
            }

            return builder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string RemoveQuotes(this string value)
        {
            if (value != null && value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
            {
                return value.Substring(1, value.Length - 2);
            }

            return value;
        }

        public static string RemoveTraillingSlash(this string value)
        {
            return value == null ? null : value.TrimEnd('\\', '/');
        }

        /// <summary>
        /// Line breaks as the web shows them.
        /// </summary>
        public static string ReplaceEnterForWeb(string value)
        {
            return value == null ? null : value.Replace("\r\n", "<br/>").Replace("\n", "<br/>");
        }

        /// <summary>
        /// XML reading leaves bare line feeds; they become carriage return and line feed again.
        /// </summary>
        public static string ReplaceXmlLine(this string value)
        {
            return value == null ? null : Regex.Replace(value, "\r?\n", "\r\n");
        }

        public static string SecureStringToString(this SecureString value)
        {
            return FromSecureString(value);
        }

        /// <summary>
        /// "ProductName" gives "Product Name".
        /// </summary>
        public static string SplitCamelCase(string value)
        {
            return value == null ? null : Regex.Replace(value, @"(?<=[a-z])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        }

        public static string[] SplitLines(string value)
        {
            return value == null ? new string[0] : value.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        }

        /// <summary>
        /// HTML-encoded, with line breaks as &lt;br/&gt;.
        /// </summary>
        public static string StringToHtml(string value)
        {
            return ReplaceEnterForWeb(WebUtility.HtmlEncode(value ?? string.Empty));
        }

        public static byte[] ToBytes(this string value)
        {
            return value == null ? null : Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Guid.Empty when the value is not a GUID.
        /// </summary>
        public static Guid ToGuid(this object value)
        {
            if (value is Guid)
            {
                return (Guid)value;
            }

            Guid guid;
            return value != null && Guid.TryParse(value.ToString(), out guid) ? guid : Guid.Empty;
        }

        public static int ToInt(this string value, int defaultValue = 0)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        public static string ToNotNullOrEmpty(this string value, string defaultValue)
        {
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static string ToPascalCase(string value)
        {
            return value == null ? null : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value);
        }

        /// <summary>
        /// Null stays null.
        /// </summary>
        public static SecureString ToSecureString(this string value)
        {
            if (value == null)
            {
                return null;
            }

            var result = new SecureString();
            foreach (var c in value)
            {
                result.AppendChar(c);
            }

            return result;
        }

        /// <summary>
        /// The text without what comes from the separator on; with removeSeparator false the
        /// separator is kept.
        /// </summary>
        public static string TrimAfter(this string value, string separator, bool removeSeparator)
        {
            if (value == null)
            {
                return null;
            }

            var index = value.IndexOf(separator, StringComparison.Ordinal);
            if (index < 0)
            {
                return value;
            }

            return value.Substring(0, removeSeparator ? index : index + separator.Length);
        }

        public static string TrimStart(this string value, string prefix)
        {
            if (value != null && !string.IsNullOrEmpty(prefix) && value.StartsWith(prefix, StringComparison.Ordinal))
            {
                return value.Substring(prefix.Length);
            }

            return value;
        }

        /// <summary>
        /// Cuts the text to the length; with ellipsis the last character becomes "…".
        /// </summary>
        public static string Trunc(this string value, int length, bool ellipsis)
        {
            if (value == null || value.Length <= length)
            {
                return value;
            }

            return ellipsis ? value.Substring(0, length - 1) + "…" : value.Substring(0, length);
        }

        /// <summary>
        /// True when the text holds a character that XML 1.0 does not allow (control characters
        /// other than tab, line feed and carriage return, lone surrogates, U+FFFE and U+FFFF).
        /// </summary>
        public static bool ContainsInvalidXmlChar(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            for (var i = 0; i < value.Length; i++)
            {
                if (char.IsHighSurrogate(value[i]) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                {
                    i++;
                    continue;
                }

                if (!System.Xml.XmlConvert.IsXmlChar(value[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// string.Format with the text as the format, e.g. "{0}-{1}".F(1, 2) gives "1-2".
        /// </summary>
        public static string F(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static bool IsNullOrEmptyTrim(this string value)
        {
            return value == null || value.Trim().Length == 0;
        }

        /// <summary>
        /// Doubles each backtick, so the text can stand inside a `quoted` MySQL identifier.
        /// </summary>
        public static string ProtectBacktick(this string value)
        {
            return value?.Replace("`", "``");
        }

        /// <summary>
        /// Doubles each single quote and backslash, so the text can stand inside a 'quoted' SQL
        /// literal.
        /// </summary>
        public static string ProtectSingleQuote(this string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Replaces only the first occurrence of oldValue; the text is returned as is when it has
        /// none.
        /// </summary>
        public static string ReplaceFirst(this string value, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue))
            {
                return value;
            }

            var index = value.IndexOf(oldValue, StringComparison.Ordinal);
            return index < 0 ? value : value.Substring(0, index) + newValue + value.Substring(index + oldValue.Length);
        }

        /// <summary>
        /// Like Substring, but a range reaching past the end is cut to the text, and null stays
        /// null.
        /// </summary>
        public static string SubString(this string value, int startIndex, int length)
        {
            if (value == null || startIndex >= value.Length)
            {
                return value == null ? null : string.Empty;
            }

            return value.Substring(startIndex, Math.Min(length, value.Length - startIndex));
        }

        /// <summary>
        /// The Guid the text holds, or null for empty or unparsable text.
        /// </summary>
        public static Guid? ToGuidNullable(this string value)
        {
            return Guid.TryParse(value, out var guid) ? guid : null;
        }

        /// <summary>
        /// The bytes as upper-case hexadecimal (see ByteArrayToHexString), with "0x" in front when
        /// prefix is set.
        /// </summary>
        public static string ToHex(this byte[] value, bool prefix = false)
        {
            return (prefix ? "0x" : string.Empty) + value.ByteArrayToHexString();
        }

        public static string XmlEncode(this string value)
        {
            return SecurityElement.Escape(value);
        }
    }
}
