using System.Net;

namespace Daldevel.Utils
{
    public static class HtmlUtils
    {
        /// <summary>
        /// Escapes text for HTML; null gives an empty string.
        /// </summary>
        public static string HtmlEncode(this string text)
        {
            return text == null ? string.Empty : WebUtility.HtmlEncode(text);
        }

        /// <summary>
        /// Decodes %XX escapes and '+' (space); null gives an empty string.
        /// </summary>
        public static string UrlDecode(string text)
        {
            return text == null ? string.Empty : WebUtility.UrlDecode(text);
        }
    }
}
