/*
 * Declares a document-category session add-on that can run embedded or external, with search
 * keywords and images; CreateEditor always throws PlatformNotSupportedException, so there is no
 * settings editor on this platform.
 */
namespace RemoteDesktopManager.AddOn.OfficeAddOn
{
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    public class OfficeAddOn : BaseSessionAddOn3
    {
        /// <summary>
        /// Public so other code can refer to this add-on's identifier without an instance; AddOnID
        /// parses it on each read.
        /// </summary>
        public const string ADDON_ID = "{1619150F-6EF6-4850-98F7-5E335B72DFB2}";

        public override string AddOnDescription => "Microsoft Office AddOn (Word, Excel and Power Point)";

        public override Guid AddOnID => new Guid(ADDON_ID);

        public override SessionAddOnConnectionCategory ConnectionCategory => SessionAddOnConnectionCategory.Document;

        public override string[] Keywords
        {
            get
            {
                // Upper-case search keywords, returned in a fresh array on every read.
                return new[] { "WORD", "EXCEL", "POWERPOINT", "MICROSOFT", "VISIO" };
            }
        }

        public override IImage LargeImage => ImageResources.DocumentOfficeLarge;

        public override string Name => "Office (Word, Excel and Power Point)";

        public override IImage SmallImage => ImageResources.DocumentOfficeSmall;

        public override bool SupportEmbedded => true;

        public override bool SupportExternal => true;

        public override ISessionEditorUserControl CreateEditor()
        {
            throw new PlatformNotSupportedException();
        }
    }
}
