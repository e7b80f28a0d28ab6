/*
 * Describes a session tool by its name, ID, system flag, default visibility and an SVG name from
 * which its icons are loaded.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SessionTool
    {
        private IImage largeImage;
        private IImage smallImage;

        public SessionTool(string name, string id, string svgName, MacroScriptToolVisibility defaultVisibility = MacroScriptToolVisibility.Right, bool isSystem = true)
        {
            Name = name;
            ID = id;
            IsSystem = isSystem;
            this.svgName = svgName;
            DefaultVisibility = defaultVisibility;
        }

        public MacroScriptToolVisibility DefaultVisibility { get; set; }

        public string ID { get; set; }

        public bool IsSystem { get; set; }

        /// <summary>
        /// Loaded on first read from the large image named "Ribbon" plus svgName, then cached.
        /// Assigning null makes the next read load it again. Changing svgName after a read does not
        /// refresh an image that is already cached.
        /// </summary>
        public IImage LargeImage
        {
            get
            {
                if (largeImage == null)
                {
                    largeImage = GetRibbonImageLarge(svgName);
                }
                return largeImage;
            }
            set
            {
                largeImage = value;
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// Follows the same lazy, cached pattern as LargeImage, but uses the small image named
        /// "Ribbon" plus svgName.
        /// </summary>
        public IImage SmallImage
        {
            get
            {
                if (smallImage == null)
                {
                    smallImage =  GetRibbonImageSmall(svgName);
                }
                return smallImage;
            }
            set
            {
                smallImage = value;
            }
        }

        public string svgName { get; set; }

        private static IImage GetRibbonImageLarge(string svgName)
        {
            return ImageResources.GetLargeImage("Ribbon" + svgName, null); 
        }

        private static IImage GetRibbonImageSmall(string svgName)
        {
            return ImageResources.GetSmallImage("Ribbon" + svgName, null);
        }
    }
}
