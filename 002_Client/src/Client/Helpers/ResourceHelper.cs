/*
 * Maps source paths and qualified names to embedded-resource names, and reads resources back as
 * text.
 */
using System.IO;
using System.Reflection;

namespace Client.Helpers
{
    public static class ResourceHelper
    {
        private const string PREVIOUS_FOLDER = "/Core/";

        public static string GetFullResourceNameFromQualifiedName(string name)
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            return string.Join(".", assemblyName, name);
        }

        /// <summary>
        /// Keeps the part of the path after the last "/Core/" that is followed by the assembly's
        /// folder, and turns it into a dotted name. With assembly Client,
        /// ".../Core/Client/Menus/SessionMenu.cs" becomes "Client/Menus/SessionMenu.cs", then
        /// "Client.Menus.SessionMenu".
        /// </summary>
        public static string GetFullResourceNameFromPath(string name)
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            return name
                .Substring(name.LastIndexOf(PREVIOUS_FOLDER + assemblyName + "/", System.StringComparison.Ordinal) + PREVIOUS_FOLDER.Length)
                .Replace('/', '.')
                .Replace(".cs", string.Empty);
        }

        /// <summary>
        /// Looks in this assembly first, then in the entry assembly. A missing resource yields an
        /// empty string rather than an error. The reader detects the encoding from a byte order
        /// mark.
        /// </summary>
        public static string GetDataFromResource(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceStream = assembly.GetManifestResourceStream(name);

            if( resourceStream == null )
            {
                assembly = Assembly.GetEntryAssembly();
                if( assembly == null )
                    return string.Empty;

                resourceStream = assembly.GetManifestResourceStream(name);
            }

            if( resourceStream == null )
                return string.Empty;

            using( var reader = new StreamReader(resourceStream, true) )
            {
                return reader.ReadToEnd();
            }
        }
    }
}
