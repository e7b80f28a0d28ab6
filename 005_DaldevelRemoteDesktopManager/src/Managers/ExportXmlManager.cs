using System.Security;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Writes the simple XML elements of an entry's export: one escaped value per element.
    /// </summary>
    public static class ExportXmlManager
    {
        /// <summary>
        /// Appends the element as a line; with skipEmpty an empty value writes nothing.
        /// </summary>
        public static void AddXmlNode(StringBuilder builder, string name, string value, bool skipEmpty)
        {
            if (skipEmpty && string.IsNullOrEmpty(value))
            {
                return;
            }

            builder.AppendLine(GetXmlNode(name, value));
        }

        /// <summary>
        /// The element with its value escaped, e.g. &lt;Host&gt;a &amp;amp; b&lt;/Host&gt;; null
        /// gives an empty element.
        /// </summary>
        public static string GetXmlNode(string name, string value)
        {
            return "<" + name + ">" + SecurityElement.Escape(value ?? string.Empty) + "</" + name + ">";
        }
    }
}
