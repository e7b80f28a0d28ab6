/*
 * Supplies images for connections. It gives default large and small images for each type family
 * and looks up images by connection, connection ID, file name or list index. It also exposes
 * shared large and small ImageLists and fetches favicons with a timeout.
 */
using Daldevel.RemoteDesktopManager.Business;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IImageService : IService
    {
        ImageList LargeImageList { get; }
        int RunningImageIndex { get; }
        ImageList SmallImageList { get; }
        /// <summary>
        /// Each size has eight overloads, one per type enum, each paired with a sub-type string.
        /// The overload is chosen at compile time by the enum type passed.
        /// </summary>
        IImage GetDefaultLargeImage(ConnectionType connectionType, string connectionSubType);
        IImage GetDefaultLargeImage(ContactConnectionType connectionType, string connectionSubType);
        IImage GetDefaultLargeImage(DataEntryConnectionType connectionType, string connectionSubType);
        IImage GetDefaultLargeImage(GroupConnectionType connectionType, string connectionSubType);
        IImage GetDefaultLargeImage(CredentialResolverConnectionType connectionType, string connectionSubType);
        IImage GetDefaultLargeImage(SessionToolConnectionType connectionType, string connectionSubType);
        IImage GetDefaultLargeImage(DocumentConnectionType connectionType, string connectionSubType);
        IImage GetDefaultLargeImage(VPNApplication connectionType, string connectionSubType);
        IImage GetDefaultSmallImage(ConnectionType connectionType, string connectionSubType);
        IImage GetDefaultSmallImage(ContactConnectionType connectionType, string connectionSubType);
        IImage GetDefaultSmallImage(DataEntryConnectionType connectionType, string connectionSubType);
        IImage GetDefaultSmallImage(DocumentConnectionType connectionType, string connectionSubType);
        IImage GetDefaultSmallImage(GroupConnectionType connectionType, string connectionSubType);
        IImage GetDefaultSmallImage(CredentialResolverConnectionType connectionType, string connectionSubType);
        IImage GetDefaultSmallImage(SessionToolConnectionType connectionType, string connectionSubType);
        IImage GetDefaultSmallImage(VPNApplication connectionType, string connectionSubType);


        /// <summary>
        /// Timeout defaults to 2000, and the caller supplies defaultImage along with the website
        /// string.
        /// </summary>
        IImage GetFavicon(string website, IImage defaultImage, int timeout = 2000);
        /// <summary>
        /// DefaultWidth is a required int and has no default.
        /// </summary>
        IImage GetImage(string fileName, int defaultWidth);
        IImage GetImageByConnectionID(string connectionID);
        byte[] GetImageBytes(IImage image);
        /// <summary>
        /// Selected defaults to false, so a separate index for the selected state is requested only
        /// when the caller passes true.
        /// </summary>
        int GetImageIndex(Connection connection, bool selected = false);
        IImage GetLargeImage(Connection connection);
        /// <summary>
        /// The int overloads read an image by index, and the Connection overloads read it by
        /// connection.
        /// </summary>
        IImage GetLargeImage(int index);
        IImage GetSmallImage(Connection connection);
        IImage GetSmallImage(int index);
        void LoadConnectionImages();
    }
}
