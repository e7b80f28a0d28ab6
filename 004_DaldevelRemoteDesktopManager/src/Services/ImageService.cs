/*
 * Implements IImageService by forwarding every call to the static ImageManager, which owns the
 * image lists and all lookups. The image-list properties read through to ImageManager on each
 * access, so callers always get whatever lists it currently holds. The GetDefaultLargeImage and
 * GetDefaultSmallImage overloads differ only in the connection-type enum they accept, and each one
 * passes its sub-type string through untouched. RunningImageIndex and ServiceName are constants,
 * and the class keeps no fields of its own.
 */
using DirectoryInfo = System.IO.DirectoryInfo;
using Directory = System.IO.Directory;
using File = System.IO.File;
using System.IO;
using System.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ImageService : IImageService
    {
        /// <summary>
        /// Expression-bodied, so each read returns the list ImageManager holds at that moment
        /// rather than one captured when the service was created.
        /// </summary>
        public Core.Graphics.ImageList LargeImageList => ImageManager.LargeImageList;

        /// <summary>
        /// A fixed index that callers can use as an image index; nothing here checks it against the
        /// size of either image list.
        /// </summary>
        public int RunningImageIndex => 2;

        /// <summary>
        /// Fixed identifier that this service reports through the interface.
        /// </summary>
        public string ServiceName => "ImageService";

        public Core.Graphics.ImageList SmallImageList => ImageManager.SmallImageList;

        /// <summary>
        /// Each overload below selects the matching ImageManager overload by the static type of
        /// connectionType and forwards the sub-type unchanged.
        /// </summary>
        public IImage GetDefaultLargeImage(ConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultLargeImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultLargeImage(ContactConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultLargeImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultLargeImage(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultLargeImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultLargeImage(GroupConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultLargeImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultLargeImage(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultLargeImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultLargeImage(SessionToolConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultLargeImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultLargeImage(DocumentConnectionType connectionType, string connectionsSubType)
        {
            return ImageManager.GetDefaultLargeImage(connectionType, connectionsSubType);
        }

        /// <summary>
        /// Takes a VPNApplication value where the other overloads take a connection-type enum, and
        /// forwards it the same way.
        /// </summary>
        public IImage GetDefaultLargeImage(VPNApplication connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultLargeImage(connectionType, connectionSubType);
        }

        /// <summary>
        /// Small-image counterparts of the large-image overloads above, with the same one-to-one
        /// forwarding to ImageManager.
        /// </summary>
        public IImage GetDefaultSmallImage(ConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultSmallImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultSmallImage(ContactConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultSmallImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultSmallImage(DocumentConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultSmallImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultSmallImage(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultSmallImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultSmallImage(GroupConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultSmallImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultSmallImage(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultSmallImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultSmallImage(SessionToolConnectionType connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultSmallImage(connectionType, connectionSubType);
        }

        public IImage GetDefaultSmallImage(VPNApplication connectionType, string connectionSubType)
        {
            return ImageManager.GetDefaultSmallImage(connectionType, connectionSubType);
        }

        /// <summary>
        /// The timeout default of 2000 and the defaultImage are handed to ImageManager as given;
        /// how a failed lookup is handled is decided there.
        /// </summary>
        public IImage GetFavicon(string website, IImage defaultImage, int timeout = 2000)
        {
            return ImageManager.GetFavicon(website, defaultImage, timeout);
        }

        /// <summary>
        /// defaultWidth is forwarded unchanged; no sizing happens in this class.
        /// </summary>
        public IImage GetImage(string fileName, int defaultWidth)
        {
            return ImageManager.GetImage(fileName, defaultWidth);
        }

        public IImage GetImageByConnectionID(string connectionID)
        {
            return ImageManager.GetImageByConnectionID(connectionID);
        }

        public byte[] GetImageBytes(IImage image)
        {
            return ImageManager.GetImageBytes(image);
        }

        /// <summary>
        /// The optional selected flag defaults to false and is forwarded together with the
        /// connection.
        /// </summary>
        public int GetImageIndex(Connection connection, bool selected = false)
        {
            return ImageManager.GetImageIndex(connection, selected);
        }

        public IImage GetLargeImage(Connection connection)
        {
            return ImageManager.GetLargeImage(connection);
        }

        /// <summary>
        /// Index-based overloads take a plain list position instead of a connection, and
        /// ImageManager resolves it.
        /// </summary>
        public IImage GetLargeImage(int index)
        {
            return ImageManager.GetLargeImage(index);
        }

        public IImage GetSmallImage(Connection connection)
        {
            return ImageManager.GetSmallImage(connection);
        }

        public IImage GetSmallImage(int index)
        {
            return ImageManager.GetSmallImage(index);
        }

        /// <summary>
        /// Has ImageManager load the connection images; nothing is returned and nothing is cached
        /// in this class.
        /// </summary>
        public void LoadConnectionImages()
        {
            ImageManager.LoadConnectionImages();
        }
    }

}
