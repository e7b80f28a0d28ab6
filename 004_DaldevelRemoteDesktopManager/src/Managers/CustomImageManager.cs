/*
 * Resolves image names to connection icons. A name starting with the system prefix is looked up
 * among the connection type descriptors registered by the static constructor. Any other name is
 * split into a base SVG file name and a colour name from the fixed colour list, and the SVG is
 * recoloured, converted at 16 or 32 pixels and kept in one of two size-specific caches. The list
 * of available SVG sets is read from disk on first request and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Drawing;
using Daldevel.Utils;


namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CustomImageManager
    {
        /// <summary>
        /// Marks names that refer to a built-in connection type; the rest of such a name is the
        /// descriptor's TypeID.
        /// </summary>
        public const string SystemPrefix = "SYS_";

        private static readonly List<CustomImageColorDefinition> definitions = new List<CustomImageColorDefinition>();

        /// <summary>
        /// Keyed by the system prefix plus TypeID and filled only by the static constructor.
        /// </summary>
        private static readonly Hashtable descriptors = new Hashtable();

        /// <summary>
        /// Keyed by a path-like string made from the custom image path, the image name and a size
        /// suffix; it serves only as a lookup key, and no file is read from it.
        /// </summary>
        private static readonly Dictionary<string, Image> largeImages = new Dictionary<string, Image>();

        private static readonly Dictionary<string, Image> smallImages = new Dictionary<string, Image>();

        /// <summary>
        /// Null until the first GetCustomLargesImages call, then filled once and not refreshed, so
        /// SVG files added later are not listed.
        /// </summary>
        private static List<CustomImageSet> customImageSets;

        public static string DefaultColorName => "Blue";

        public static string DefaultSamplePrefix => "Sample";

        /// <summary>
        /// Returns a new array, so callers cannot change the stored list.
        /// </summary>
        public static CustomImageManager.CustomImageColorDefinition[] Definitions => definitions.ToArray();

        static CustomImageManager()
        {
            // Order matters, because colour lookups stop at the first name found inside the image
            // name: for "ServerBlueRed" the result is Blue, not Red.
            definitions.Add(new CustomImageColorDefinition("Blue", "2481EB", Color.FromArgb(36, 129, 235)));
            definitions.Add(new CustomImageColorDefinition("Forest", "339900", Color.FromArgb(51, 153, 0)));
            definitions.Add(new CustomImageColorDefinition("Green", "00FF00", Color.FromArgb(0, 255, 0)));
            definitions.Add(new CustomImageColorDefinition("Grey", "787878", Color.FromArgb(120, 120, 120)));
            definitions.Add(new CustomImageColorDefinition("Orange", "FF9900", Color.FromArgb(255, 153, 0)));
            definitions.Add(new CustomImageColorDefinition("Purple", "CC66CC", Color.FromArgb(204, 102, 204)));
            definitions.Add(new CustomImageColorDefinition("Red", "FF0000", Color.FromArgb(255, 0, 0)));
            definitions.Add(new CustomImageColorDefinition("Royal", "3300CC", Color.FromArgb(51, 0, 204)));
            definitions.Add(new CustomImageColorDefinition("Yellow", "EAB766", Color.FromArgb(234, 183, 102)));

            // Data-entry descriptors are added first, and AddDescriptor keeps the first entry for
            // a key, so they take precedence over a connection type with the same TypeID.
            foreach (DataEntryConnectionTypeDescriptor dataEntryConnectionTypeDescriptor in DataEntryConnectionTypeManager.Descriptors)
            {
                AddDescriptor(SystemPrefix + dataEntryConnectionTypeDescriptor.TypeID, dataEntryConnectionTypeDescriptor);
            }

            foreach (ConnectionTypeDescriptor connectionTypeDescriptor in ConnectionTypeManager.Descriptors)
            {
                AddDescriptor(SystemPrefix + connectionTypeDescriptor.TypeID, connectionTypeDescriptor);
            }
        }

        public static Color ExtractColor(string imageName)
        {
            if (string.IsNullOrEmpty(imageName))
            {
                return null;
            }

            foreach (CustomImageColorDefinition definition in definitions)
            {
                // Contains finds the colour anywhere in the name, like the checks elsewhere.
                // Null means no known colour.
                if (imageName.Contains(definition.Name))
                {
                    return definition.Color;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the hex without a leading '#'; for example "ServerOrange" gives "FF9900", and a
        /// name containing no known colour gives black.
        /// </summary>
        public static string GetCustomImageColorHex(string imageName)
        {
            string result = imageName;

            foreach (CustomImageColorDefinition definition in definitions)
            {
                if (result.Contains(definition.Name))
                {
                    return definition.ColorHex;
                }
            }

            return "000000"; // Black by default.
        }

        public static CustomImageSet[] GetCustomLargesImages()
        {
            customImageSets = customImageSets ?? LoadCustomSvgImageSets();
            return customImageSets.ToArray();
        }

        public static Image LoadCustomLargeImage(string imageName)
        {
            // If no descriptor is registered for the prefixed name, control falls through and the
            // name is handled like a custom SVG name.
            if (imageName.StartsWith(SystemPrefix))
            {
                IConnectionTypeDescriptor descriptor = descriptors[imageName] as IConnectionTypeDescriptor;
                if (descriptor != null)
                {
                    // Descriptor images are converted on every call and are not put in a cache.
                    return (Image)descriptor.DefaultLargeImage.ToPixbuf();
                }
            }

            string cacheKey = FileUtils.Combine(FileManager.CustomImagePath, imageName) + "Large.png";
            if (largeImages.ContainsKey(cacheKey))
            {
                return largeImages[cacheKey];
            }

            // A missing SVG file yields null and nothing is cached, so the file check repeats on
            // each later call for that name.
            return LoadSvgImage(imageName, 32, cacheKey, largeImages);
        }
        public static Image LoadCustomSmallImage(string imageName)
        {
            if (imageName.StartsWith(SystemPrefix))
            {
                IConnectionTypeDescriptor descriptor = descriptors[imageName] as IConnectionTypeDescriptor;
                if (descriptor != null)
                {
                    return (Image)descriptor.DefaultSmallImage.ToPixbuf();
                }
            }

            string cacheKey = FileUtils.Combine(FileManager.CustomImagePath, imageName) + "Small.png";
            if (smallImages.ContainsKey(cacheKey))
            {
                return smallImages[cacheKey];
            }

            return LoadSvgImage(imageName, 16, cacheKey, smallImages);
        }

        private static void AddDescriptor(string key, IConnectionTypeDescriptor connectionTypeDescriptor)
        {
            if (descriptors.ContainsKey(key))
            {
                return;
            }

            descriptors.Add(key, connectionTypeDescriptor);
        }

        /// <summary>
        /// Each entry's ImageName is the file name plus the default colour, so "Server.svg" yields
        /// "ServerBlue", which LoadSvgImage maps back to Server.svg tinted 2481EB; the MD5 is taken
        /// from the bare name.
        /// </summary>
        private static List<CustomImageSet> LoadCustomSvgImageSets()
        {
            System.Collections.Generic.List<CustomImageSet> customImageSets = new System.Collections.Generic.List<CustomImageSet>();

            if (!Directory.Exists(FileManager.CustomSvgImagePath))
            {
                return customImageSets;
            }

            foreach (string iconPath in Directory.EnumerateFiles(FileManager.CustomSvgImagePath, "*.svg"))
            {
                Business.CustomImageSet customImageSet = new CustomImageSet();
                string fileName = Path.GetFileNameWithoutExtension(iconPath);

                if (string.IsNullOrEmpty(fileName)) continue;

                string imageName = fileName;
                customImageSet.ImageName = imageName + DefaultColorName;
                customImageSet.ImageMD5 = UnsafeEncryptionManager.CalculateMD5(imageName);
                customImageSet.SvgImagePath = iconPath;
                customImageSets.Add(customImageSet);
            }

            return customImageSets;
        }

        private static Image LoadSvgImage(string imageName, int size, string fileName, Dictionary<string, Image> cache)
        {
            string imageNameTmp = imageName;

            string colorHex = "#000000";
            foreach (CustomImageColorDefinition definition in definitions)
            {
                if (imageNameTmp.Contains(definition.Name))
                {
                    // Removes every occurrence of the matched colour name and then stops, so
                    // "ServerOrange" becomes "Server" with colour FF9900.
                    imageNameTmp = imageNameTmp.Replace(definition.Name, string.Empty);
                    colorHex = definition.ColorHex;
                    break;
                }
            }

            string iconPath = FileUtils.Combine(FileManager.CustomSvgImagePath, imageNameTmp) + ".svg";
            if (!File.Exists(iconPath))
            {
                return null;
            }

            string svgContent = File.ReadAllText(iconPath);
            // Both pure black and the near-black #010101 in the SVG are replaced with the chosen
            // colour, so shapes drawn in either shade take the tint.
            svgContent = svgContent.Replace("#000000", "#" + colorHex).Replace("#010101", "#" + colorHex);

            // The render name keeps the full coloured name and the size, e.g. "ServerOrange32x32",
            // and the pixel size is passed through ScaleSize before conversion.
            Image image = ImageResources.SvgConverterService.Convert(svgContent, string.Format("{0}{1}x{2}", imageName, size, size), size.ScaleSize());

            // Stored under the caller's key, so the next request for the same name and size is
            // served from the cache without reading the file.
            cache.AddOrUpdate(fileName, image);
            return image;
        }

        /// <summary>
        /// Holds one named colour both as a hex string without '#' and as a Color value.
        /// </summary>
        public class CustomImageColorDefinition
        {
            public CustomImageColorDefinition(string name, string colorHex, Color color)
            {
                Name = name;
                ColorHex = colorHex;
                Color = color;
            }

            public Color Color { get; set; }

            public string ColorHex { get; set; }

            public string Name { get; set; }
        }
    }
}
