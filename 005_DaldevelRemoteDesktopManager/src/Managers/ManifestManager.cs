/*
 * Reads resources embedded in loaded assemblies, addressed by full manifest names such as the
 * constants here, and returns them as streams or text or writes them to disk. GetText and its
 * overload go through GetManifestResource, which scans every loaded assembly. DeployManifestFile
 * looks only in the executing and entry assemblies. PrepareCssText wraps plain CSS in a style
 * element so it can be placed into HTML.
 */
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class ManifestManager
    {
        /// <summary>
        /// Each constant is a dotted resource path ending in the file name. It must match the
        /// embedded name exactly, because GetManifestResourceStream is case-sensitive.
        /// </summary>
        public const string AddOnInfo50 = "Daldevel.RemoteDesktopManager.Services.Resources.Addoninfo50.xml";

        public const string DiffPlexHtml = "Daldevel.RemoteDesktopManager.Resources.Html.DiffPlex.htm";

        public const string ExportHtmlStyle = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";

        public const string ExportHtmlStyleBlack = "Daldevel.RemoteDesktopManager.Resources.CSS.black.ExportHtmlStyleBlack.css";

        public const string ExportHtmlStyleDark = "Daldevel.RemoteDesktopManager.Resources.CSS.dark.ExportHtmlStyleDark.css";

        public const string HelpPasswordPattern = "Daldevel.RemoteDesktopManager.Resources.Html.HelpPasswordPattern.htm";

        public const string JSEncryption = "Daldevel.RemoteDesktopManager.Resources.Javascript.jsencryption.js";

        public const string MyDataSourceInformationHtmlStyle = "Daldevel.RemoteDesktopManager.Resources.CSS.MyDataSourceInformationHtmlStyle.css";

        public static void DeployManifestFile(string fileName, string manifestName)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestName);

            if (stream == null)
                stream = Assembly.GetEntryAssembly().GetManifestResourceStream(manifestName);

            // When neither assembly holds the resource, an error naming fileName is shown and no
            // file is created.
            if (stream == null)
                Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindTheEmbeddedX, fileName), false);
            else
            {
                // File.Create truncates any existing file at fileName, so an earlier copy is
                // replaced.
                using (FileStream fileStream = File.Create(fileName))
                {
                    StreamUtils.Copy(stream, fileStream);
                }
            }
        }

        public static Stream GetManifestResource(string manifestName)
        {
            if (string.IsNullOrEmpty(manifestName))
                return null;

            Stream stream = null;

            // The first assembly in load order that holds the name wins, and null is returned if
            // none does.
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Dynamic assemblies are skipped because they do not support
                // GetManifestResourceStream.
                if (asm.IsDynamic)
                    continue;

                stream = asm.GetManifestResourceStream(manifestName);

                if (stream != null)
                    break;
            }

            return stream;
        }

        public static string GetText(string manifestName)
        {
            return GetText(manifestName, null);
        }

        public static string GetText(string manifestName, Encoding encoding)
        {
            Stream stream = GetManifestResource(manifestName);

            if (stream == null)
                return null;

            string fileText;

            // With no encoding given, the reader detects one from a byte order mark and falls back
            // to UTF-8 when there is none. Disposing the reader also closes the resource stream.
            if (encoding == null)
            {
                using (StreamReader reader = new StreamReader(stream, true))
                {
                    fileText = reader.ReadToEnd();
                }
            }
            else
            {
                using (StreamReader reader = new StreamReader(stream, encoding))
                {
                    fileText = reader.ReadToEnd();
                }
            }

            return fileText;
        }

        public static string PrepareCssText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Text that already contains the opening tag is returned unchanged, so calling this
            // twice does not nest style elements. For example, "body{}" becomes the opening tag,
            // CRLF, "body{}", CRLF, then the closing tag.
            if (text.Contains("<style type=\"text/css\""))
                return text;

            return "<style type=\"text/css\" >\r\n" + text + "\r\n</style>";
        }
    }
}
