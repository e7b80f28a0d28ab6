/*
 * Declares a document session type for PDF files through fixed metadata: identifier, name, search
 * keywords, images, and support for both embedded and external opening. Requesting an editor
 * throws PlatformNotSupportedException.
 */
using System;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;

namespace RemoteDesktopManager.AddOn.PDFAddOn
{
    public class PDFAddOn : BaseSessionAddOn3
    {
        public const string ADDON_ID = "{040D2392-51A1-4E9A-A1D7-C88C5A9AD0DD}";
        public override string AddOnDescription
        {
            get { return "PDF AddOn"; }
        }

        public override Guid AddOnID
        {
            // Parsed from ADDON_ID into a new Guid on each read.
            get { return new Guid(ADDON_ID); }
        }

        public override SessionAddOnConnectionCategory ConnectionCategory
        {
            get { return SessionAddOnConnectionCategory.Document; }
        }

        public override string[] Keywords
        {
            // A fresh array is built on each read, so a caller that changes it affects no one
            // else.
            get { return new string[] { "ADOBE", "ACROBAT" }; }
        }

        public override IImage LargeImage
        {
            get { return ImageResources.DocumentPDFLarge; }
        }

        public override string Name
        {
            get { return "PDF"; }
        }

        public override IImage SmallImage
        {
            get { return ImageResources.DocumentPDFSmall; }
        }

        public override bool SupportEmbedded
        {
            get { return true; }
        }

        public override bool SupportExternal
        {
            get { return true; }
        }

        public override ISessionEditorUserControl CreateEditor()
        {
            throw new PlatformNotSupportedException();
        }
    }
}
