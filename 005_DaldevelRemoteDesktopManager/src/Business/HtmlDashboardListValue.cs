/*
 * Carries one entry of a list panel. It holds the texts the generator encodes (title, value,
 * details, dropdown) and the markup it writes as given (the image and the approval images). It
 * also holds the URLs for the item link and for the approve and deny buttons. Only the title is
 * required, and every other argument defaults to null.
 */
using Daldevel.Drawing;
using Color = Daldevel.Drawing.Color;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlDashboardListValue
    {
        public HtmlDashboardListValue(string title, string value = null, string details = null, string url = null, string image = null, Color color = null, string approveImage = null, string denyImage = null, string approveUrl = null, string denyUrl = null, string dropDown = null)
        {
            Title = title;
            Value = value;
            Details = details;
            // A null colour falls back to RGB (31, 133, 235), so Color is set right after
            // construction.
            Color = color ?? Color.FromArgb(31, 133, 235);
            Image = image;
            Url = url;
            ApproveImage = approveImage;
            DenyImage = denyImage;
            ApproveUrl = approveUrl;
            DenyUrl = denyUrl;
            DropDown = dropDown;
        }

        public string ApproveImage { get; set; }
        public string ApproveUrl { get; set; }
        public Color Color { get; set; }
        public string DenyImage { get; set; }
        public string DenyUrl { get; set; }
        public string Details { get; set; }
        public string DropDown { get; set; }
        public string Image { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string Value { get; set; }
    }
}
