/*
 * Declares a session add-on with a fixed identifier, name and images that can run embedded; it
 * offers no settings editor on this platform, since CreateEditor always throws
 * PlatformNotSupportedException.
 */
namespace RemoteDesktopManager.AddOn.AzureStorageExplorerAddOn
{
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    public class AzureStorageExplorerAddOn : BaseSessionAddOn3
    {
        public override string AddOnDescription => "Azure Storage Explorer";

        /// <summary>
        /// A new Guid is parsed from the same string on each read, so the value is stable.
        /// </summary>
        public override Guid AddOnID => new Guid("{45CF16EE-81AF-42fd-8585-BDCB69E390A8}");

        public override IImage LargeImage => ImageResources.SessionAzureStorageLarge;

        public override string Name => "Azure Storage Explorer";

        public override IImage SmallImage => ImageResources.SessionAzureStorageSmall;

        public override bool SupportEmbedded => true;

        public override ISessionEditorUserControl CreateEditor()
        {
            throw new PlatformNotSupportedException();
        }
    }
}
