/*
 * Ribbon layout sizes, kept as float constants.
 */
namespace Daldevel.RemoteDesktopManager
{
    public static class RibbonConsts
    {
        /// <summary>
        /// Normal buttons are square, 60 by 60, and hold a 28 by 28 image.
        /// </summary>
        public const float BUTTON_NORMAL_HEIGHT = 60;
        public const float BUTTON_NORMAL_IMAGE_DIMENSION = 28;
        public const float BUTTON_NORMAL_WIDTH = 60;
        public const float RIBBON_BUTTON_PADDING = 2;
        public const float RIBBON_FOOTER_HEIGHT = 24;
        /// <summary>
        /// Equals RIBBON_TABS_HEIGHT plus RIBBON_PAGES_HEIGHT: 24 + 70 = 94.
        /// </summary>
        public const float RIBBON_HEIGHT = 94;
        public const float RIBBON_PAGE_GROUP_BUTTON_SPACING = 5;
        public const float RIBBON_PAGE_GROUP_RIGHT_MARGIN = 6;
        public const float RIBBON_PAGE_GROUP_SEPARATOR_WIDTH = 1;
        public const float RIBBON_PAGE_GROUP_TOP_MARGIN = 5;
        public const float RIBBON_PAGES_HEIGHT = 70;
        public const float RIBBON_TABS_HEIGHT = 24;
    }
}
