/*
 * Declares a document session type through fixed metadata only: identifier, name, search keywords,
 * images, and support for embedded and external opening. It overrides no editor or connection
 * method, so those come from BaseSessionAddOn3.
 */
using System;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;

namespace RemoteDesktopManager.AddOn.VisioAddOn
{
    public class VisioAddOn : BaseSessionAddOn3
    {
        public const string ADDON_ID = "{AE5119B6-5752-44C0-8AB5-B1C13D3C9645}";

        public override string AddOnDescription
        {
            get { return "Visio AddOn"; }
        }

        public override Guid AddOnID
        {
            // A new Guid parsed from ADDON_ID on each read.
            get { return new Guid(ADDON_ID); }
        }

        public override SessionAddOnConnectionCategory ConnectionCategory
        {
            get { return SessionAddOnConnectionCategory.Document; }
        }

        public override string[] Keywords
        {
            // Returns a new array on every read.
            get { return new string[] { "MICROSOFT", "OFFICE" }; }
        }

        public override IImage LargeImage
        {
            get { return ImageResources.DocumentVisioLarge; }
        }

        public override string Name
        {
            get { return "Visio"; }
        }

        public override IImage SmallImage
        {
            get { return ImageResources.DocumentVisioSmall; }
        }

        public override bool SupportEmbedded
        {
            get { return true; }
        }

        public override bool SupportExternal
        {
            get { return true; }
        }
    }
}
