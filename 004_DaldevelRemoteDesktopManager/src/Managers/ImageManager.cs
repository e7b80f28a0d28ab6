/*
 * Maps connections and their type descriptors to icons, and keeps the index-addressed icon cache
 * that views draw from. LoadConnectionImages clears everything and registers the fixed status
 * pairs. It then adds a plain and a "-SELECTED" copy for each type and subtype key, and fills the
 * image lists with one AddRange so list positions equal cached indices. Later ad hoc and add-on
 * loads append to the cache and the lists together so they stay aligned. GetImageIndex builds the
 * same uppercase keys and falls back to the not-found slots on a miss. Other paths decode stored
 * bytes and SVG text, load shell icons by file extension, and fetch website favicons into a
 * per-domain cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Net;
using Daldevel.RemoteDesktopManager.Services;
using Core.Graphics;
using Daldevel.Server;
using Daldevel.Utils;
using HtmlAgilityPack;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Managers
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public static partial class ImageManager
	{
		#region Static Fields

		/// <summary>
		/// Fixed slots created by the first four AddImageInCache calls in LoadConnectionImages,
		/// each plain image followed by its selected copy: group 0/1, running 2/3, not-found 4/5,
		/// group root 6/7. These values hold only while all eight images are non-null, because
		/// AddImageInCache skips a pair with a null member and every later index then shifts down.
		/// </summary>
		public const int GroupImageIndex = 0;
		public const int GroupRootImageIndex = 6;
		public const int NotFoundImageIndex = 4;
		public const int RunningImageIndex = 2;
		public const int SelectedGroupImageIndex = 1;
		public const int SelectedGroupRootImageIndex = 7;
		public const int SelectedNotFoundImageIndex = 5;
		public const int SelectedRunningImageIndex = 3;
		/// <summary>
		/// Key prefixes give each descriptor family its own range of keys in cachedImageKeys. A key
		/// is prefix plus enum name, plus "-" and the subtype when there is one, and it is
		/// uppercased before it is stored. Plain ConnectionType keys carry no prefix; a type T with
		/// subtype s becomes "T-S".
		/// </summary>
		private const string ApplicationToolKeyPrefix = "ApplicationTool_";
		private const string ContactKeyPrefix = "Contact_";
		private const string CredentialResolverKeyPrefix = "CredentialResolver_";
		private const string DataEntryKeyPrefix = "DataEntry_";
		private const string DocumentKeyPrefix = "Doc_";
		private const string GroupImageKey = "_Group";
		private const string GroupKeyPrefix = "Group_";
		private const string GroupRootImageKey = "_GroupRoot";
		private const string NotFoundImageKey = "_NotFound";
		private const string RunningImageKey = "_Running";
		private const string SessionToolKeyPrefix = "SessionTool_";
		private const string SyncKeyPrefix = "Sync_";
		private const string VPNKeyPrefix = "VPN_";
		/// <summary>
		/// Passed to the image lists' AddRange together with the images; every entry this class
		/// adds to it is null.
		/// </summary>
		private static readonly List<Func<IImage, IImage>> cachedImageDeferredActions = new List<Func<IImage, IImage>>();
		/// <summary>
		/// Maps an uppercase key to a slot index shared by cachedSmallImages and cachedLargeImages.
		/// Both lists grow together, so one index addresses the same icon in either size.
		/// </summary>
		private static readonly Dictionary<string, int> cachedImageKeys = new Dictionary<string, int>();
		private static readonly List<IImage> cachedLargeImages = new List<IImage>();
		private static readonly List<IImage> cachedSmallImages = new List<IImage>();
		/// <summary>
		/// These service fields are resolved when the class is first touched, before the static
		/// constructor body runs, so the service container must be able to supply them by then.
		/// </summary>
		private static readonly IBaseConnectionTypeService<ConnectionType, Business.ConnectionTypeDescriptor> connectionTypeService = ServiceContainer.Resolve<IBaseConnectionTypeService<ConnectionType, Business.ConnectionTypeDescriptor>>();
		private static readonly IBaseConnectionTypeService<DataEntryConnectionType, Business.DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeService = ServiceContainer.Resolve<IBaseConnectionTypeService<DataEntryConnectionType, Business.DataEntryConnectionTypeDescriptor>>();
		private static readonly Dictionary<string, IImage> faviconList = new Dictionary<string, IImage>();
		private static readonly IBaseConnectionTypeService<GroupConnectionType, Business.GroupConnectionTypeDescriptor> groupEntryConnectionTypeService = ServiceContainer.Resolve<IBaseConnectionTypeService<GroupConnectionType, Business.GroupConnectionTypeDescriptor>>();

		#endregion

		#region Constructors

		/// <summary>
		/// Runs once before first use. It sets the folder icons that the Group branches of the
		/// default-image methods return and creates the four empty image lists. These properties
		/// are set only here; afterwards the lists are cleared and refilled, never replaced.
		/// </summary>
		static ImageManager()
		{
			GroupSmall = ImageResources.GroupFolderSmall;
			GroupLarge = ImageResources.GroupFolderLarge;
			LargeImageList = new ImageList();
			SmallImageList = new ImageList();
			ShellLargeImageList = new ImageList();
			ShellSmallImageList = new ImageList();
		}

		#endregion

		#region Static  Properties

		/// <summary>
		/// Tri-state setting: an explicit True or False on the data source wins, and Default defers
		/// to the data source's AllowCustomImageDefaultValue.
		/// </summary>
		public static bool AllowCustomImage
		{
			get
			{
				if (ConnectionManager.DataSource.AllowCustomImage == DefaultBoolean.Default)
					return ConnectionManager.DataSource.AllowCustomImageDefaultValue;
				return ConnectionManager.DataSource.AllowCustomImage == DefaultBoolean.True;
			}
		}

		public static IImage ApplicationLarge
		{
			get
			{
				return ApplicationManager.Descriptor.ApplicationLarge;
			}
		}

		public static IImage ApplicationSmall
		{
			get
			{
				return ApplicationManager.Descriptor.ApplicationSmall;
			}
		}

		public static IImage DashboardApplicationLarge
		{
			get
			{
				return ApplicationManager.Descriptor.DashboardApplicationLarge;
			}
		}

		/// <summary>
		/// Fallback folder icons, also registered under the fixed group key at slots 0 and 1.
		/// </summary>
		public static IImage GroupLarge { get; private set; }

		public static IImage GroupSmall { get; private set; }

		/// <summary>
		/// Index-addressed lists used by views; their positions mirror cachedSmallImages and
		/// cachedLargeImages as long as every append goes through the cache methods here.
		/// </summary>
		public static ImageList LargeImageList { get; private set; }

		/// <summary>
		/// Shell icon lists keyed by file extension, filled lazily by GetShellImageIndex and left
		/// untouched by Clear.
		/// </summary>
		public static ImageList ShellLargeImageList { get; private set; }

		public static ImageList ShellSmallImageList { get; private set; }

		public static ImageList SmallImageList { get; private set; }

		#endregion

		#region Static  Methods

		/// <summary>
		/// Resolves an add-on's icon slot and creates it on first request. The key is
		/// "ADDON-&lt;subtype&gt;", plus "-SELECTED" when selected, in the same uppercase form that
		/// GetImageIndexFromCache builds. An empty subtype, an unknown add-on, or an add-on lacking
		/// either image yields 4 or 5 and caches nothing, so the add-on is looked up again on the
		/// next call.
		/// </summary>
		public static int GetAddOnImageIndex(string connectionSubType, bool selected)
		{
			if (string.IsNullOrEmpty(connectionSubType))
			{
				if (!selected)
					return NotFoundImageIndex;
				return SelectedNotFoundImageIndex;
			}

			string key = ConnectionType.AddOn.ToString() + "-" + connectionSubType;

			if (selected)
				key += "-selected";

			key = key.ToUpper();

			if (cachedImageKeys.ContainsKey(key))
			{
				return cachedImageKeys[key];
			}

			// The subtype must be GUID text; new Guid throws FormatException otherwise, before any
			// add-on lookup.
			var addOn = AddOnManager.GetAddOnInfo(new Guid(connectionSubType));

			if (addOn == null || addOn.ImageLarge == null || addOn.ImageSmall == null)
			{
				if (!selected)
					return NotFoundImageIndex;
				return SelectedNotFoundImageIndex;
			}

			IImage largeImage;
			IImage smallImage;

			// The selected slot gets its own copies, so it holds distinct image instances from the
			// unselected slot.
			if (selected)
			{
				largeImage = addOn.ImageLarge.Copy();
				smallImage = addOn.ImageSmall.Copy();
			}
			else
			{
				largeImage = addOn.ImageLarge;
				smallImage = addOn.ImageSmall;
			}

			// Called without addSelected because the key already names one variant. The images are
			// then appended to both lists directly, since the bulk AddRange has already run and
			// list positions must keep matching the new index.
			AddImageInCache(smallImage, largeImage, key);
			SmallImageList.Images.Add(smallImage);
			LargeImageList.Images.Add(largeImage);

			return cachedImageKeys[key];
		}

		/// <summary>
		/// Reads the bytes as UTF-8 text and delegates to the string overload.
		/// </summary>
		public static IImage ConvertSvgToImage(byte[] svgImageRaw, int size)
		{
			return ConvertSvgToImage(Encoding.UTF8.GetString(svgImageRaw), size);
		}

		/// <summary>
		/// Null or empty text returns null. Otherwise the configured converter renders the text at
		/// the given size under a fresh GUID name, so no two conversions share a name.
		/// </summary>
		public static Daldevel.Drawing.Image ConvertSvgToImage(string svgImageRaw, int size)
		{
			if (string.IsNullOrEmpty(svgImageRaw))
				return null;
			
			return ImageResources.SvgConverterService.Convert(svgImageRaw, Guid.NewGuid().ToString(), size);
		}

		/// <summary>
		/// Null or empty gives null. Every '[' and ']' is removed before
		/// CustomImageManager.ExtractColor reads the color, so bracketed names like those
		/// IsDefaultColoredImage detects are accepted.
		/// </summary>
		public static Color GetColorFromImageName(string imageName)
		{
			if (string.IsNullOrEmpty(imageName))
				return null;
			imageName = imageName.Replace("[", string.Empty).Replace("]", string.Empty);
			return CustomImageManager.ExtractColor(imageName);
		}

		/// <summary>
		/// Each typed GetDefault*Image overload asks its family's descriptor lookup for the image
		/// of that subtype, and falls back to a fixed resource when no descriptor matches.
		/// </summary>
		public static Daldevel.Drawing.Image GetDefaultLargeImage(ContactConnectionType connectionType, string connectionSubType)
		{
			var descriptor = ContactTypeManager.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.ContactDefaultLarge;

			return descriptor.GetLargeImage(connectionSubType);
		}

		public static IImage GetDefaultLargeImage(DataEntryConnectionType connectionType, string connectionSubType)
		{
			var descriptor = dataEntryConnectionTypeService.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.DataEntryAccountLarge;

			return descriptor.GetLargeImage(connectionSubType);
		}

		/// <summary>
		/// Group returns GroupLarge without a descriptor lookup. For AddOn with no descriptor, the
		/// subtype is parsed as a GUID and the add-on's own large image is used, or else the
		/// missing-add-on status image. Other unmatched types get the ribbon-template or
		/// dashboard-session image.
		/// </summary>
		public static IImage GetDefaultLargeImage(ConnectionType connectionType, string connectionSubType)
		{
			if (connectionType == ConnectionType.Group)
				return GroupLarge;

			var descriptor = connectionTypeService.Find(connectionType, connectionSubType);

			if (descriptor == null && connectionType == ConnectionType.AddOn)
			{
				var addOn = AddOnManager.GetAddOnInfo(new Guid(connectionSubType));
				if (addOn != null && addOn.ImageLarge != null)
				{
					return addOn.ImageLarge;
				}
				else
				{
					return ImageResources.StatusAddOnMissingLarge;
				}
			}

			if (descriptor == null)
			{
				if(connectionType == ConnectionType.RibbonTemplateGroup)
					return ImageResources.RibbonTemplateGroupLarge;
				
				return ImageResources.DashboardSessionLarge;
			}

			return descriptor.GetLargeImage(connectionSubType);
		}

		public static IImage GetDefaultLargeImage(SessionToolConnectionType connectionType, string connectionSubType)
		{
			var descriptor = SessionToolTypeManager.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.MacroScriptSessionToolLarge;

			return descriptor.GetLargeImage(connectionSubType);
		}

		/// <summary>
		/// Application tools have no default image here; both size variants throw
		/// PlatformNotSupportedException. GetLargeImage and GetSmallImage therefore throw for an
		/// ApplicationTool connection that has no loadable custom image and no stored bytes.
		/// </summary>
		public static IImage GetDefaultLargeImage(ApplicationToolConnectionType connectionType, string connectionSubType)
		{
			throw new PlatformNotSupportedException();
		}

		/// <summary>
		/// A data entry with no types or with several types uses the generic account image. Only a
		/// single-type entry is resolved by its type and subtype, and then the descriptor's
		/// DefaultLargeImage is returned rather than a per-subtype image.
		/// </summary>
		public static IImage GetDefaultLargeImage(Business.DataEntryConnection dataEntryConnection)
		{
			if (dataEntryConnection == null || dataEntryConnection.ConnectionTypes.Count == 0)
				return GetDefaultLargeImage(DataEntryConnectionType.AccountDataEntry, string.Empty);

			if (dataEntryConnection.ConnectionTypes.Count > 1)
				return GetDefaultLargeImage(DataEntryConnectionType.AccountDataEntry, string.Empty);

			var descriptor = dataEntryConnectionTypeService.Find(dataEntryConnection.ConnectionTypes[0].DataEntryConnectionType, dataEntryConnection.ConnectionTypes[0].SubConnectionType);
			if (descriptor == null)
				return ImageResources.DataEntryAccountLarge;

			return descriptor.DefaultLargeImage;
		}

		public static IImage GetDefaultLargeImage(CredentialResolverConnectionType connectionType, string connectionSubType)
		{
			var descriptor = CredentialTypeManager.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.CredentialDefaultLarge;

			return descriptor.GetLargeImage(connectionSubType);
		}

		public static IImage GetDefaultLargeImage(DocumentConnectionType connectionType, string connectionSubType)
		{
			var descriptor = DocumentTypeManager.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.DocumentDefaultLarge;

			return descriptor.GetLargeImage(connectionSubType);
		}

		public static IImage GetDefaultLargeImage(GroupConnectionType connectionType, string connectionSubType)
		{
			var descriptor = groupEntryConnectionTypeService.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return GroupLarge;

			return descriptor.GetLargeImage(connectionSubType);
		}

		/// <summary>
		/// VPN descriptors expose only default images, so the subtype takes part in finding the
		/// descriptor but not in picking the image.
		/// </summary>
		public static IImage GetDefaultLargeImage(VPNApplication connectionType, string connectionSubType)
		{
			var descriptor = Kernel.VPNService.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.VPNCustomLarge;

			return descriptor.DefaultLargeImage;
		}

		public static IImage GetDefaultSmallImage(VPNApplication connectionType, string connectionSubType)
		{
			var descriptor = Kernel.VPNService.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.VPNCustomSmall;

			return descriptor.DefaultSmallImage;
		}

		public static IImage GetDefaultSmallImage(ContactConnectionType connectionType, string connectionSubType)
		{
			var descriptor = ContactTypeManager.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.ContactDefaultSmall;

			return descriptor.GetSmallImage(connectionSubType);
		}

		public static IImage GetDefaultSmallImage(DocumentConnectionType connectionType, string connectionSubType)
		{
			var descriptor = DocumentTypeManager.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.DocumentDefaultSmall;

			return descriptor.GetSmallImage(connectionSubType);
		}

		public static IImage GetDefaultSmallImage(GroupConnectionType connectionType, string connectionSubType)
		{
			var descriptor = groupEntryConnectionTypeService.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return GroupSmall;

			return descriptor.GetSmallImage(connectionSubType);
		}

		public static IImage GetDefaultSmallImage(DataEntryConnectionType connectionType, string connectionSubType)
		{
			var descriptor = dataEntryConnectionTypeService.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.DataEntryAccountSmall;

			return descriptor.GetSmallImage(connectionSubType);
		}

		public static IImage GetDefaultSmallImage(Business.DataEntryConnection dataEntryConnection)
		{
			if (dataEntryConnection == null || dataEntryConnection.ConnectionTypes.Count == 0)
				return GetDefaultSmallImage(DataEntryConnectionType.AccountDataEntry, string.Empty);

			if (dataEntryConnection.ConnectionTypes.Count > 1)
				return GetDefaultSmallImage(DataEntryConnectionType.AccountDataEntry, string.Empty);

			var descriptor = dataEntryConnectionTypeService.Find(dataEntryConnection.ConnectionTypes[0].DataEntryConnectionType, dataEntryConnection.ConnectionTypes[0].SubConnectionType);
			if (descriptor == null)
				return ImageResources.DataEntryAccountSmall;
			return descriptor.DefaultSmallImage;
		}

		/// <summary>
		/// Mirrors the large overload, except that an add-on with no descriptor and no small image
		/// falls back to SessionAddOnSmall instead of a missing-status image.
		/// </summary>
		public static IImage GetDefaultSmallImage(ConnectionType connectionType, string connectionSubType)
		{
			if (connectionType == ConnectionType.Group)
				return GroupSmall;

			var descriptor = connectionTypeService.Find(connectionType, connectionSubType);

			if (descriptor == null && connectionType == ConnectionType.AddOn)
			{
				var addOn = AddOnManager.GetAddOnInfo(new Guid(connectionSubType));
				if (addOn != null && addOn.ImageSmall != null)
				{
					return addOn.ImageSmall;
				}
				else
				{
					return ImageResources.SessionAddOnSmall;
				}
			}

			if (descriptor == null)
			{
				if (connectionType == ConnectionType.RibbonTemplateGroup)
					return ImageResources.RibbonTemplateGroupSmall;
				
				return ImageResources.DashboardSessionSmall;
			}

			return descriptor.GetSmallImage(connectionSubType);
		}

		public static IImage GetDefaultSmallImage(SessionToolConnectionType connectionType, string connectionSubType)
		{
			var descriptor = SessionToolTypeManager.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.MacroScriptSessionToolSmall;

			return descriptor.GetSmallImage(connectionSubType);
		}

		public static IImage GetDefaultSmallImage(ApplicationToolConnectionType connectionType, string connectionSubType)
		{
			throw new PlatformNotSupportedException();
		}

		public static IImage GetDefaultSmallImage(CredentialResolverConnectionType connectionType, string connectionSubType)
		{
			var descriptor = CredentialTypeManager.Find(connectionType, connectionSubType);
			if (descriptor == null)
				return ImageResources.CredentialDefaultSmall;

			return descriptor.GetSmallImage(connectionSubType);
		}

		public static IImage GetFavicon(string website, IImage defaultImage, int timeout = 2000)
		{
			var webRootDomain = string.Empty;

			// Answered before any URI parsing or network work.
			if (website == "about:blank")
				return defaultImage;

			if (!Uri.TryCreate(website, UriKind.Absolute, out Uri uri))
			{
				return defaultImage;
			}

			try
			{
				if (string.IsNullOrEmpty(uri.ToString()))
					return null;

				webRootDomain = uri.Scheme + Uri.SchemeDelimiter + uri.Authority;
				webRootDomain = System.Web.HttpUtility.UrlDecode(webRootDomain);

				if (TryGetFavicon(webRootDomain, out var cachedFavicon))
				{
					return cachedFavicon;
				}

				IImage favicon = null;

				// GetFaviconPath receives the full URL, not the root, because it may download and
				// parse that page.
				var faviconPath = GetFaviconPath(website);
				if (!string.IsNullOrEmpty(faviconPath))
				{
					favicon = InternalGetImage(faviconPath, timeout, defaultImage);
				}

				if (favicon != null)
					AddToFaviconList(webRootDomain, favicon);

				return favicon ?? defaultImage;
			}
			catch (Exception e)
			{
				// The default is cached only when webRootDomain was already set, because
				// AddToFaviconList ignores an empty root.
				LogManager.LogDebug(e.Message);
				AddToFaviconList(webRootDomain, defaultImage);
				return defaultImage;
			}
		}

		/// <summary>
		/// Thin wrapper over DoGetImage; returns null when the file is missing or its bytes cannot
		/// be decoded.
		/// </summary>
		public static IImage GetImage(string fileName, int defaultWidth)
		{
			var image = DoGetImage(fileName, defaultWidth);
			if (image != null)
			{
				return image;
			}

			return null;
		}

		/// <summary>
		/// The image file (SVG or raster) at the width asked for; null when the file is missing.
		/// </summary>
		private static IImage DoGetImage(string fileName, int defaultWidth)
		{
			return File.Exists(fileName) ? GetImageFromImageBytes(File.ReadAllBytes(fileName), defaultWidth) : null;
		}

		/// <summary>
		/// Looks the connection up in the current data source engine; an unknown ID yields the
		/// application's small icon rather than null.
		/// </summary>
		public static IImage GetImageByConnectionID(string connectionID)
		{
			Business.Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionID);

			if (connection != null)
			{
				return GetSmallImage(connection);
			}
			else
			{
				return ApplicationSmall;
			}
		}

		/// <summary>
		/// Encodes the image as BMP through its pixbuf form, whatever format it came from.
		/// </summary>
		public static byte[] GetImageBytes(IImage image)
		{
			var bytes = image.ToPixbuf().SaveToBuffer("bmp");
			return bytes;
		}

		/// <summary>
		/// Decodes image bytes within a square bound of size pixels. SVG-looking content is
		/// rendered directly at that size. If rendering throws, the error is logged and the same
		/// bytes are tried as a raster image. Any raster decoding failure returns null instead of
		/// throwing.
		/// </summary>
		public static Daldevel.Drawing.Image GetImageFromImageBytes(byte[] imageBytes, int size)
		{
			if (imageBytes.IsNullOrEmpty())
				return null;

			if (IsSvgBytes(imageBytes))
			{
				try
				{
					return ConvertSvgToImage(Encoding.UTF8.GetString(imageBytes), size);
				}
				catch (Exception e)
				{
					LogManager.LogDebug(e);
				}
			}

			Daldevel.Drawing.Image image;
			try
			{
				using (var stream = new MemoryStream(imageBytes))
				{
					// The pixbuf is built while the stream is still open, then cast to the drawing
					// library's image type.
					image = (Daldevel.Drawing.Image) new Gdk.Pixbuf(stream);
				}
			}
			catch
			{
				return null;
			}

			// Only images larger than the bound in either dimension are resized, to size by size;
			// smaller ones are kept as they are. Example: with size 32, a 48×24 image goes through
			// ResizeImage(32, 32) and a 16×16 image is returned unchanged.
			return image.Width > size || image.Height > size ? image.ResizeImage(size, size) : image;
		}

		/// <summary>
		/// Get the image index for the connection (if exist)
		/// </summary>
		public static int GetImageIndex(Business.Connection connection, bool selected = false)
		{
			// Null gives -1, unlike unknown types, which get the not-found slots.
			if (connection == null)
				return -1;

			// Custom images are keyed by ImageMD5. A connection with stored bytes only ever gets
			// an unselected slot, because the loaders add no selected copy for those, so selected
			// is forced to false for it. A connection with only an image name has both variants. A
			// lookup that returns NotFoundImageIndex (4) falls through to the type-based icon.
			if (!OptionManager.Options.DisableCustomImages && (connection.HasImage || !string.IsNullOrEmpty(connection.ImageName)))
			{
				int index = GetImageIndexFromCache(connection.ImageMD5, (!connection.HasImage && selected));
				if (index != NotFoundImageIndex)
					return index;
			}

			// Each family is sent to its overload with the type and subtype held on the matching
			// sub-object, so that sub-object is dereferenced for the connection's type.
			switch (connection.ConnectionType)
			{
				case ConnectionType.Group:
					return GetImageIndex(connection.GroupDetails.GroupType, connection.GroupDetails.ConnectionSubType, selected);

				case ConnectionType.Synchronization:
					return GetImageIndex(connection.Sync.SyncType, connection.Sync.ConnectionSubType, selected);

				case ConnectionType.Document:
					return GetImageIndex(connection.Document.DocumentType, connection.Document.ConnectionSubType, selected);

				case ConnectionType.Contact:
					return GetImageIndex(connection.MetaInformation.ContactType, connection.MetaInformation.ConnectionSubType, selected);

				case ConnectionType.SessionTool:
					return GetImageIndex(connection.Tools.ConnectionType, connection.Tools.ConnectionSubType, selected);

				case ConnectionType.ApplicationTool:
					return GetImageIndex(connection.Tools.ApplicationToolConnectionType, connection.Tools.ConnectionSubType, selected);

				case ConnectionType.DataEntry:
					return GetImageIndex(connection.DataEntry, selected);

				case ConnectionType.CredentialsEntry:
					return GetImageIndex(connection.Credentials.CredentialType, connection.ConnectionSubType, selected);

				case ConnectionType.VPN:
					return GetImageIndex(connection.VPN.Application, connection.VPN.ApplicationSubType, selected);

				case ConnectionType.AddOn:
					return GetAddOnImageIndex(connection.ConnectionSubType, selected);

				default:
					return GetImageIndex(connection.ConnectionType, connection.ConnectionSubType, selected);
			}
		}

		/// <summary>
		/// Get image index based from connection type and subtype.
		/// This is usually used when we can not get the image index from a connection object.
		/// </summary>
		public static int GetImageIndex(SessionToolConnectionType connectionType, string connectionSubType, bool selected)
		{
			// Session tools and application tools have no family-wide fallback; a miss returns 4
			// or 5 directly.
			var key = SessionToolKeyPrefix + connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			return GetImageIndexFromCache(key, selected);
		}

		public static int GetImageIndex(ApplicationToolConnectionType connectionType, string connectionSubType, bool selected)
		{
			var key = ApplicationToolKeyPrefix + connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			return GetImageIndexFromCache(key, selected);
		}

		/// <summary>
		/// The family overloads below share one pattern: build prefix plus type, add "-" and the
		/// subtype if present, look it up, and on either not-found index retry with the family's
		/// bare ConnectionType name. Example: a document type T with subtype s and selected true
		/// looks up "DOC_T-S-SELECTED", and on a miss "DOCUMENT-SELECTED".
		/// </summary>
		public static int GetImageIndex(VPNApplication connectionType, string connectionSubType, bool selected)
		{
			var key = VPNKeyPrefix + connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			var index = GetImageIndexFromCache(key, selected);
			if (index == NotFoundImageIndex || index == SelectedNotFoundImageIndex)
				return GetImageIndexFromCache(ConnectionType.VPN.ToString(), selected);
			return index;
		}

		public static int GetImageIndex(CredentialResolverConnectionType connectionType, string connectionSubType, bool selected)
		{
			var key = CredentialResolverKeyPrefix + connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			var index = GetImageIndexFromCache(key, selected);
			if (index == NotFoundImageIndex || index == SelectedNotFoundImageIndex)
				return GetImageIndexFromCache(ConnectionType.CredentialsEntry.ToString(), selected);
			return index;
		}

		public static int GetImageIndex(DocumentConnectionType connectionType, string connectionSubType, bool selected)
		{
			var key = DocumentKeyPrefix + connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			var index = GetImageIndexFromCache(key, selected);
			if (index == NotFoundImageIndex || index == SelectedNotFoundImageIndex)
				return GetImageIndexFromCache(ConnectionType.Document.ToString(), selected);
			return index;
		}

		public static int GetImageIndex(ContactConnectionType connectionType, string connectionSubType, bool selected)
		{
			var key = ContactKeyPrefix + connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			var index = GetImageIndexFromCache(key, selected);
			if (index == NotFoundImageIndex || index == SelectedNotFoundImageIndex)
				return GetImageIndexFromCache(ConnectionType.Contact.ToString(), selected);
			return index;
		}

		public static int GetImageIndex(SyncConnectionType connectionType, string connectionSubType, bool selected)
		{
			var key = SyncKeyPrefix + connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			var index = GetImageIndexFromCache(key, selected);
			if (index == NotFoundImageIndex || index == SelectedNotFoundImageIndex)
				return GetImageIndexFromCache(ConnectionType.Synchronization.ToString(), selected);
			return index;
		}

		public static int GetImageIndex(GroupConnectionType connectionType, string connectionSubType, bool selected)
		{
			var key = GroupKeyPrefix + connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			var index = GetImageIndexFromCache(key, selected);
			if (index == NotFoundImageIndex || index == SelectedNotFoundImageIndex)
				return GetImageIndexFromCache(ConnectionType.Group.ToString(), selected);
			return index;
		}

		/// <summary>
		/// Follows the data-entry default-image rule: no types or several types use the
		/// AccountDataEntry key, and a single type uses its own type and subtype key. The DataEntry
		/// family fallback then applies.
		/// </summary>
		public static int GetImageIndex(Business.DataEntryConnection dataEntryConnection, bool selected)
		{
			string key;
			if (dataEntryConnection == null || dataEntryConnection.ConnectionTypes.Count == 0)
				key = DataEntryKeyPrefix + DataEntryConnectionType.AccountDataEntry.ToString();
			else
			{
				if (dataEntryConnection.ConnectionTypes.Count > 1)
					key = DataEntryKeyPrefix + DataEntryConnectionType.AccountDataEntry.ToString();
				else
				{
					var type = dataEntryConnection.ConnectionTypes[0].DataEntryConnectionType;
					var subType = dataEntryConnection.ConnectionTypes[0].SubConnectionType;
					key = DataEntryKeyPrefix + type.ToString();
					if (!string.IsNullOrEmpty(subType))
						key += "-" + subType;
				}
			}

			var index = GetImageIndexFromCache(key, selected);

			if (index == NotFoundImageIndex || index == SelectedNotFoundImageIndex)
				return GetImageIndexFromCache(ConnectionType.DataEntry.ToString(), selected);

			return index;
		}

		public static int GetImageIndex(DataEntryConnectionType connectionType, string connectionSubType, bool selected)
		{
			var key = DataEntryKeyPrefix + connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			var index = GetImageIndexFromCache(key, selected);
			if (index == NotFoundImageIndex || index == SelectedNotFoundImageIndex)
				return GetImageIndexFromCache(ConnectionType.DataEntry.ToString(), selected);
			return index;
		}

		/// <summary>
		/// Plain ConnectionType keys have no prefix and no family fallback; they match the keys
		/// LoadConnectionImages registers from the connection type descriptors.
		/// </summary>
		public static int GetImageIndex(ConnectionType connectionType, string connectionSubType, bool selected)
		{
			var key = connectionType.ToString();
			if (!string.IsNullOrEmpty(connectionSubType))
				key += "-" + connectionSubType;
			return GetImageIndexFromCache(key, selected);
		}

		/// <summary>
		/// Picks a large image in priority order: a named custom image if CustomImageManager can
		/// load it, then the stored image bytes, then the type's default. A named image that fails
		/// to load is not an error; the next source is tried. Unlike GetImageIndex, this path does
		/// not read the DisableCustomImages option.
		/// </summary>
		public static IImage GetLargeImage(Business.Connection connection)
		{
			if (connection == null)
				return null;

			if (!string.IsNullOrEmpty(connection.ImageName))
			{
				var image = CustomImageManager.LoadCustomLargeImage(connection.ImageName);
				if (image != null)
					return image;
			}
			if (connection.Image == null || connection.Image.Length == 0)
			{
				//Important to verify if the image is null or empty ,because it can return true if it's a default value

				switch (connection.ConnectionType)
				{
					case ConnectionType.CredentialsEntry:
						return GetDefaultLargeImage(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);

					case ConnectionType.VPN:
						return GetDefaultLargeImage(connection.VPN.Application, connection.VPN.ApplicationSubType);

					case ConnectionType.Contact:
						return GetDefaultLargeImage(connection.MetaInformation.ContactType, connection.MetaInformation.ConnectionSubType);

					case ConnectionType.Document:
						return GetDefaultLargeImage(connection.Document.DocumentType, connection.Document.ConnectionSubType);

					case ConnectionType.SessionTool:
						return GetDefaultLargeImage(connection.Tools.ConnectionType, connection.Tools.ConnectionSubType);

					case ConnectionType.Group:
						return GetDefaultLargeImage(connection.GroupDetails.GroupType, connection.GroupDetails.ConnectionSubType);

					case ConnectionType.DataEntry:
						return GetDefaultLargeImage(connection.DataEntry);

					case ConnectionType.ApplicationTool:
						return GetDefaultLargeImage(connection.Tools.ApplicationToolConnectionType, connection.ConnectionSubType);

					default:
						return GetDefaultLargeImage(connection.ConnectionType, connection.ConnectionSubType);
				}
			}

			// Stored bytes are decoded within a 32-pixel bound; GetSmallImage uses 16 for the same
			// bytes.
			return GetImageFromImageBytes(connection.Image, 32);
		}

		/// <summary>
		/// Null maps to the Application palette. Both overloads use the same table, and types not
		/// listed, AddOn among them, fall to Application.
		/// </summary>
		public static ImagePaletteType GetImagePaletteType(Business.Connection connection)
		{
			if (connection == null)
				return ImagePaletteType.Application;

			switch (connection.ConnectionType)
			{
				case ConnectionType.Contact:
					return ImagePaletteType.Contact;

				case ConnectionType.CredentialsEntry:
					return ImagePaletteType.Credential;

				case ConnectionType.VPN:
					return ImagePaletteType.VPN;

				case ConnectionType.Document:
					return ImagePaletteType.Document;

				case ConnectionType.Group:
					return ImagePaletteType.Folder;

				case ConnectionType.Synchronization:
					return ImagePaletteType.Synchronization;

				case ConnectionType.SessionTool:
					return ImagePaletteType.Tool;

				case ConnectionType.DataEntry:
					return ImagePaletteType.DataEntry;

				case ConnectionType.ApplicationTool:
					return ImagePaletteType.Wiz;
				default:
					return ImagePaletteType.Application;
			}
		}

		public static ImagePaletteType GetImagePaletteType(ConnectionType connectionType)
		{
			switch (connectionType)
			{
				case ConnectionType.Contact:
					return ImagePaletteType.Contact;

				case ConnectionType.CredentialsEntry:
					return ImagePaletteType.Credential;

				case ConnectionType.VPN:
					return ImagePaletteType.VPN;

				case ConnectionType.Document:
					return ImagePaletteType.Document;

				case ConnectionType.Group:
					return ImagePaletteType.Folder;

				case ConnectionType.Synchronization:
					return ImagePaletteType.Synchronization;

				case ConnectionType.SessionTool:
					return ImagePaletteType.Tool;

				case ConnectionType.DataEntry:
					return ImagePaletteType.DataEntry;

				case ConnectionType.ApplicationTool:
					return ImagePaletteType.Wiz;
				default:
					return ImagePaletteType.Application;
			}
		}

		/// <summary>
		/// Returns the cached large image at a slot obtained from GetImageIndex; indices outside
		/// the cache give null instead of throwing.
		/// </summary>
		public static IImage GetLargeImage(int index)
		{
			if (index < 0 || index >= cachedLargeImages.Count)
				return null;

			return cachedLargeImages[index];
		}

		/// <summary>
		/// Both sizes share one index because GetShellImageIndex adds the small and large icons
		/// together or not at all.
		/// </summary>
		public static int GetShellLargeImageIndex(string fileName)
		{
			return GetShellImageIndex(fileName);
		}

		public static int GetShellSmallImageIndex(string fileName)
		{
			return GetShellImageIndex(fileName);
		}

		public static IImage GetSmallImage(int index)
		{
			if (index < 0 || index >= cachedSmallImages.Count)
				return null;

			return cachedSmallImages[index];
		}

		/// <summary>
		/// Same priority order as GetLargeImage, at the 16-pixel size.
		/// </summary>
		public static IImage GetSmallImage(Business.Connection connection)
		{
			if (connection == null)
				return null;

			if (!string.IsNullOrEmpty(connection.ImageName))
			{
				var image = CustomImageManager.LoadCustomSmallImage(connection.ImageName);
				if (image != null)
					return image;
			}

			if (connection.Image == null || connection.Image.Length == 0)
			{
				switch (connection.ConnectionType)
				{
					case ConnectionType.Contact:
						return GetDefaultSmallImage(connection.MetaInformation.ContactType, connection.MetaInformation.ConnectionSubType);

					case ConnectionType.CredentialsEntry:
						return GetDefaultSmallImage(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);

					case ConnectionType.VPN:
						return GetDefaultSmallImage(connection.VPN.Application, connection.VPN.ApplicationSubType);

					case ConnectionType.Document:
						return GetDefaultSmallImage(connection.Document.DocumentType, connection.Document.ConnectionSubType);

					case ConnectionType.Group:
						return GetDefaultSmallImage(connection.GroupDetails.GroupType, connection.GroupDetails.ConnectionSubType);

					case ConnectionType.SessionTool:
						return GetDefaultSmallImage(connection.Tools.ConnectionType, connection.Tools.ConnectionSubType);

					case ConnectionType.DataEntry:
						return GetDefaultSmallImage(connection.DataEntry);

					case ConnectionType.ApplicationTool:
						return GetDefaultSmallImage(connection.Tools.ApplicationToolConnectionType, connection.ConnectionSubType);

					default:
						return GetDefaultSmallImage(connection.ConnectionType, connection.ConnectionSubType);
				}
			}

			return GetImageFromImageBytes(connection.Image, 16);
		}

		/// <summary>
		/// Returns -1 for a null list, an empty name, or a name not in the list; otherwise returns
		/// the image's position in the list.
		/// </summary>
		public static int GetSmallImageIndex(ImageCollection imageList, string name)
		{
			if (imageList == null || string.IsNullOrEmpty(name))
				return -1;
			var image = imageList[name];
			if (image == null)
				return -1;
			return imageList.IndexOf(image);
		}

		public static bool IsDefaultColoredImage(Business.Connection connection)
		{
			if (connection == null)
				return false;
			return IsDefaultColoredImage(connection.ImageName);
		}

		/// <summary>
		/// Only a leading '[' is checked; the closing bracket is not.
		/// </summary>
		public static bool IsDefaultColoredImage(string imageName)
		{
			if (string.IsNullOrEmpty(imageName))
				return false;
			return imageName.StartsWith("[");
		}

		/// <summary>
		/// == on the IImage interface compares references, so this is true only when a descriptor
		/// returns the very same instance, not an equal-looking copy. A match from any descriptor
		/// in the array is enough.
		/// </summary>
		public static bool IsDefaultLargeImage(IImage image, string connectionSubType, Business.IConnectionTypeDescriptor[] descriptors)
		{
			if (descriptors == null || image == null)
				return false;
			foreach (var descriptor in descriptors)
			{
				if (descriptor.GetLargeImage(connectionSubType) == image)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Same reference test for small images, over the concrete descriptor type.
		/// </summary>
		public static bool IsDefaultSmallImage(IImage image, string connectionSubType, Business.ConnectionTypeDescriptor[] descriptors)
		{
			if (descriptors == null || image == null)
				return false;
			foreach (var descriptor in descriptors)
			{
				if (descriptor.GetSmallImage(connectionSubType) == image)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Cheap sniff: more than 10 bytes, first byte '&lt;' and second '?' or 's'. This covers
		/// content that starts with an XML declaration or an svg element. Content with a leading
		/// byte-order mark, whitespace or a comment does not match and is decoded as raster
		/// instead.
		/// </summary>
		public static bool IsSvgBytes(byte[] imageBytes)
		{
			return imageBytes != null &&
			       imageBytes.Length > 10 &&
			       // Detects if the content starts with <? or <s which might indicate a svg file
			       (imageBytes[0] == '<' && (imageBytes[1] == '?' || imageBytes[1] == 's'));
		}

		/// <summary>
		/// Rebuilds the whole icon cache, and the order matters. Clear runs first, then the four
		/// fixed pairs so they land on the index constants, then each descriptor family with its
		/// key prefix and subtypes, each key getting a plain and a selected copy. Both lists are
		/// filled with one AddRange each only after everything is cached. Custom images of loaded
		/// connections are appended afterwards, and only once the UI service reports it is
		/// initialized.
		/// </summary>
		public static void LoadConnectionImages()
		{
			Clear();
			AddImageInCache(GroupSmall, GroupLarge, GroupImageKey, true);
			AddImageInCache(ImageResources.StatusConnectedSmall, ImageResources.StatusConnectedLarge, RunningImageKey, true);
			AddImageInCache(ImageResources.SessionAddOnSmall, ImageResources.SessionAddOnLarge, NotFoundImageKey, true);
			AddImageInCache(ImageResources.GroupRootSmall, ImageResources.GroupRootLarge, GroupRootImageKey, true);

			foreach (var connectionTypeDescriptor in ConnectionTypeManager.Descriptors)
			{
				var key = connectionTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(connectionTypeDescriptor.GetSmallImage(null), connectionTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, connectionTypeDescriptor, connectionTypeDescriptor.ConnectionSubTypeValues);
			}
			foreach (var sessionToolConnectionTypeDescriptor in SessionToolTypeManager.Descriptors)
			{
				var key = SessionToolKeyPrefix + sessionToolConnectionTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(sessionToolConnectionTypeDescriptor.GetSmallImage(null), sessionToolConnectionTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, sessionToolConnectionTypeDescriptor, sessionToolConnectionTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var connectionTypeDescriptor in CredentialTypeManager.Descriptors)
			{
				var key = CredentialResolverKeyPrefix + connectionTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(connectionTypeDescriptor.GetSmallImage(null), connectionTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, connectionTypeDescriptor, connectionTypeDescriptor.ConnectionSubTypeValues);
			}

			// VPN descriptors carry no subtype list; each descriptor is one application and
			// subtype combination and gets a single key built from both.
			foreach (var vpnTypeDescriptor in VPNManager.Descriptors)
			{
				var key = VPNKeyPrefix + vpnTypeDescriptor.Application.ToString();
				if (!string.IsNullOrEmpty(vpnTypeDescriptor.ApplicationSubType))
					key += "-" + vpnTypeDescriptor.ApplicationSubType;
				AddImageInCache(vpnTypeDescriptor.DefaultSmallImage, vpnTypeDescriptor.DefaultLargeImage, key, true);
			}

			foreach (var dataEntryTypeDescriptor in DataEntryConnectionTypeManager.Descriptors)
			{
				var key = DataEntryKeyPrefix + dataEntryTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(dataEntryTypeDescriptor.GetSmallImage(null), dataEntryTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, dataEntryTypeDescriptor, dataEntryTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var groupTypeDescriptor in GroupConnectionTypeManager.Descriptors)
			{
				var key = GroupKeyPrefix + groupTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(groupTypeDescriptor.GetSmallImage(null), groupTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, groupTypeDescriptor, groupTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var syncTypeDescriptor in SyncTypeManager.Descriptors)
			{
				var key = SyncKeyPrefix + syncTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(syncTypeDescriptor.GetSmallImage(null), syncTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, syncTypeDescriptor, syncTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var documentTypeDescriptor in DocumentTypeManager.Descriptors)
			{
				var key = DocumentKeyPrefix + documentTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(documentTypeDescriptor.GetSmallImage(null), documentTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, documentTypeDescriptor, documentTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var contactTypeDescriptor in ContactTypeManager.Descriptors)
			{
				var key = ContactKeyPrefix + contactTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(contactTypeDescriptor.GetSmallImage(null), contactTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, contactTypeDescriptor, contactTypeDescriptor.ConnectionSubTypeValues);
			}

			// The type images are filled first and pushed to the image lists in one AddRange,
			// so positions in the image lists equal the cached indices.
			var actionsToLoad = cachedImageDeferredActions.ToArray();

			// Both lists are filled from the same slot order with the same action array, so an
			// index means the same icon in either list.
			SmallImageList.Images.AddRange(cachedSmallImages.ToArray(), actionsToLoad);
			LargeImageList.Images.AddRange(cachedLargeImages.ToArray(), actionsToLoad);

			if (Kernel.UIService.Initialized)
			{
				// Goes through the ad hoc path because AddRange has already run, and that path
				// appends to the cache and both lists in one step.
				LoadConnectionImagesAddHoc(ConnectionManager.Connections);

				// Private connections are added only when their manager reports them loaded.
				if (PrivateConnectionManager.IsLoaded)
				{
					LoadConnectionImagesAddHoc(PrivateConnectionManager.Connections);
				}
			}
		}

		/// <summary>
		/// Rebuilds the cache from the service-resolved descriptors, then registers the given
		/// connections' custom images before the single AddRange. Because those images are cached
		/// before the lists are filled, they go through AddImageInCache rather than the ad hoc
		/// path. A null array loads type images only.
		/// </summary>
		public static void LoadConnectionImages(Business.Connection[] connections)
		{
			Clear();

			AddImageInCache(GroupSmall, GroupLarge, GroupImageKey, true);
			AddImageInCache(ImageResources.StatusConnectedSmall, ImageResources.StatusConnectedLarge, RunningImageKey, true);
			AddImageInCache(ImageResources.SessionAddOnSmall, ImageResources.SessionAddOnLarge, NotFoundImageKey, true);
			AddImageInCache(ImageResources.GroupRootSmall, ImageResources.GroupRootLarge, GroupRootImageKey, true);

			foreach (var connectionTypeDescriptor in connectionTypeService.Descriptors)
			{
				var key = connectionTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(connectionTypeDescriptor.GetSmallImage(null), connectionTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, connectionTypeDescriptor, connectionTypeDescriptor.ConnectionSubTypeValues);
			}
			foreach (var sessionToolConnectionTypeDescriptor in SessionToolTypeManager.Descriptors)
			{
				var key = SessionToolKeyPrefix + sessionToolConnectionTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(sessionToolConnectionTypeDescriptor.GetSmallImage(null), sessionToolConnectionTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, sessionToolConnectionTypeDescriptor, sessionToolConnectionTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var connectionTypeDescriptor in CredentialTypeManager.Descriptors)
			{
				var key = CredentialResolverKeyPrefix + connectionTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(connectionTypeDescriptor.GetSmallImage(null), connectionTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, connectionTypeDescriptor, connectionTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var vpnTypeDescriptor in VPNManager.Descriptors)
			{
				var key = VPNKeyPrefix + vpnTypeDescriptor.Application.ToString();
				if (!string.IsNullOrEmpty(vpnTypeDescriptor.ApplicationSubType))
					key += "-" + vpnTypeDescriptor.ApplicationSubType;
				AddImageInCache(vpnTypeDescriptor.DefaultSmallImage, vpnTypeDescriptor.DefaultLargeImage, key, true);
			}

			foreach (var dataEntryTypeDescriptor in dataEntryConnectionTypeService.Descriptors)
			{
				var key = DataEntryKeyPrefix + dataEntryTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(dataEntryTypeDescriptor.GetSmallImage(null), dataEntryTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, dataEntryTypeDescriptor, dataEntryTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var groupTypeDescriptor in groupEntryConnectionTypeService.Descriptors)
			{
				var key = GroupKeyPrefix + groupTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(groupTypeDescriptor.GetSmallImage(null), groupTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, groupTypeDescriptor, groupTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var documentTypeDescriptor in DocumentTypeManager.Descriptors)
			{
				// Concatenating the enum calls its ToString, so the key matches the form used by
				// the other loops.
				var key = DocumentKeyPrefix + documentTypeDescriptor.ConnectionType;
				AddImageInCache(documentTypeDescriptor.GetSmallImage(null), documentTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, documentTypeDescriptor, documentTypeDescriptor.ConnectionSubTypeValues);
			}

			foreach (var contactTypeDescriptor in ContactTypeManager.Descriptors)
			{
				var key = ContactKeyPrefix + contactTypeDescriptor.ConnectionType.ToString();
				AddImageInCache(contactTypeDescriptor.GetSmallImage(null), contactTypeDescriptor.GetLargeImage(null), key, true);
				LoadConnectionSubTypes(key, contactTypeDescriptor, contactTypeDescriptor.ConnectionSubTypeValues);
			}

			if (connections != null)
			{
				// Flattens top-level connections and their direct children only; grandchildren are
				// not visited.
				var connectionChildren = new List<Business.Connection>();
				foreach (var connection in connections)
				{
					connectionChildren.Add(connection);
					foreach (var child in connection.Children)
					{
						connectionChildren.Add(child);
					}
				}

				foreach (var connection in connectionChildren)
				{
					// With the option on, the loop stops at the first connection, so no custom
					// image is cached.
					if(OptionManager.Options.DisableCustomImages)
						break;

					if (!connection.HasImage && string.IsNullOrEmpty(connection.ImageName))
						continue;

					// Stored bytes take precedence over an image name. They are decoded twice, at
					// 16 and 32 pixels, and get no selected copy, which is why GetImageIndex asks
					// for the unselected key for such connections. Connections with the same
					// ImageMD5 share one slot; later ones are skipped as duplicates.
					if (connection.HasImage)
					{
						var largePixbuf = GetImageFromImageBytes(connection.Image, 32);
						AddImageInCache(GetImageFromImageBytes(connection.Image, 16), largePixbuf, connection.ImageMD5);
					}
					else if (!string.IsNullOrEmpty(connection.ImageName))
					{
						// Named custom images get both variants. If either load returns null,
						// nothing is cached and GetImageIndex falls back to the type icon.
						var smallPixbuf = CustomImageManager.LoadCustomSmallImage(connection.ImageName);
						var largePixbuf = CustomImageManager.LoadCustomLargeImage(connection.ImageName);
						AddImageInCache(smallPixbuf, largePixbuf, connection.ImageMD5, true);
					}
				}
			}

			var actionsToLoad = cachedImageDeferredActions.ToArray();

			SmallImageList.Images.AddRange(cachedSmallImages.ToArray(), actionsToLoad);
			LargeImageList.Images.AddRange(cachedLargeImages.ToArray(), actionsToLoad);
		}

		/// <summary>
		/// Adds the custom images of the given connections and their direct children to an already
		/// built cache, pushing each new slot straight into both image lists. Null input does
		/// nothing. The DisableCustomImages option ends the pass at the first connection, and keys
		/// already cached are left as they are.
		/// </summary>
		public static void LoadConnectionImagesAddHoc(Business.Connection[] connections)
		{
			if (connections != null)
			{
				var connectionChildren = new List<Business.Connection>();
				foreach (var connection in connections)
				{
					connectionChildren.Add(connection);
					foreach (var child in connection.Children)
					{
						connectionChildren.Add(child);
					}
				}

				foreach (var connection in connectionChildren)
				{
					if(OptionManager.Options.DisableCustomImages)
						return;

					if (!connection.HasImage && string.IsNullOrEmpty(connection.ImageName))
						continue;

					if (connection.HasImage)
					{
						var largePixbuf = GetImageFromImageBytes(connection.Image, 32);
						AddImageInCacheAddHoc(GetImageFromImageBytes(connection.Image, 16), largePixbuf, connection.ImageMD5);
						// Stored image bytes take precedence; moves on to the next connection.
						continue;
					}

					if (!string.IsNullOrEmpty(connection.ImageName))
					{
						var smallPixbuf = CustomImageManager.LoadCustomSmallImage(connection.ImageName);
						var largePixbuf = CustomImageManager.LoadCustomLargeImage(connection.ImageName);
						AddImageInCacheAddHoc(smallPixbuf, largePixbuf, connection.ImageMD5, true);
					}
				}
			}
		}

		/// <summary>
		/// Registers a pair under an uppercased key at the next slot index without touching the
		/// image lists; callers fill those later with AddRange or add the entries themselves. A
		/// null in either size drops the pair entirely. With addSelected, copies are stored under
		/// the key plus "-SELECTED" at the following slot, even when the plain key already existed.
		/// Example: on an empty cache, key "Group_T" with addSelected gives "GROUP_T" at 0 and
		/// "GROUP_T-SELECTED" at 1.
		/// </summary>
		private static void AddImageInCache(IImage smallImage, IImage largeImage, string key, bool addSelected = false)
		{
			if (smallImage == null || largeImage == null)
				return;
			// Uppercasing here and in GetImageIndexFromCache makes lookups case-insensitive.
			// "-SELECTED" is appended after uppercasing so it matches the lookup's uppercased
			// "-selected".
			key = key.ToUpper();
			if (!cachedImageKeys.ContainsKey(key))
			{
				cachedSmallImages.Add(smallImage);
				cachedLargeImages.Add(largeImage);
				cachedImageDeferredActions.Add(null);
				cachedImageKeys.Add(key, cachedSmallImages.Count - 1);
			}

			if (addSelected)
			{
				key += "-SELECTED";
				if (!cachedImageKeys.ContainsKey(key))
				{
					// The copies give the selected slot its own instances, separate from the plain
					// slot's images.
					IImage small = smallImage.Copy();
					IImage large = largeImage.Copy();
					cachedSmallImages.Add(small);
					cachedLargeImages.Add(large);
					cachedImageKeys.Add(key, cachedSmallImages.Count - 1);
				}
			}
		}

		/// <summary>
		/// Ad hoc counterpart used after the lists are filled. Each new slot is appended to the
		/// cache and both lists in the same step, so list positions keep matching slot indices.
		/// Unlike AddImageInCache, an existing plain key returns at once, so no selected copy is
		/// added for that key here.
		/// </summary>
		private static void AddImageInCacheAddHoc(IImage smallImage, IImage largeImage, string key, bool addSelected = false)
		{
			if (smallImage == null || largeImage == null)
				return;
			key = key.ToUpper();

			if (cachedImageKeys.ContainsKey(key))
			{
				return;
			}
		
			cachedSmallImages.Add(smallImage);
			cachedLargeImages.Add(largeImage);
			cachedImageDeferredActions.Add(null);
			cachedImageKeys.Add(key, cachedSmallImages.Count - 1);
			SmallImageList.Images.Add(smallImage);
			LargeImageList.Images.Add(largeImage);

			if (addSelected)
			{
				key += "-SELECTED";
				if (!cachedImageKeys.ContainsKey(key))
				{
					IImage small = smallImage.Copy();
					IImage large = largeImage.Copy();
					cachedSmallImages.Add(small);
					cachedLargeImages.Add(large);
					cachedImageKeys.Add(key, cachedSmallImages.Count - 1);
					SmallImageList.Images.Add(small);
					LargeImageList.Images.Add(large);
				}
			}
		}

		/// <summary>
		/// The first image stored for a root is kept; null images and empty roots are ignored. The
		/// lock covers the check and the add together, so two concurrent callers cannot both add.
		/// </summary>
		private static void AddToFaviconList(string rootUrl, IImage image)
		{
			if (image == null || string.IsNullOrEmpty(rootUrl))
				return;

			lock (faviconList)
			{
				if (faviconList.ContainsKey(rootUrl))
					return;

				faviconList.Add(rootUrl, image);
			}
		}

		/// <summary>
		/// Empties the two connection image lists and all four parallel caches so a rebuild
		/// restarts at slot 0. The shell icon lists and the favicon cache are kept.
		/// </summary>
		private static void Clear()
		{
			LargeImageList.Images.Clear();
			SmallImageList.Images.Clear();

			cachedSmallImages.Clear();
			cachedLargeImages.Clear();
			cachedImageDeferredActions.Clear();
			cachedImageKeys.Clear();
		}

		/// <summary>
		/// Looks up an uppercased key, appending "-selected" first when asked. A miss returns the
		/// fixed not-found slot of the matching variant, 4 or 5, which callers compare against to
		/// decide on a fallback.
		/// </summary>
		private static int GetImageIndexFromCache(string key, bool selected)
		{
			if (selected)
				key += "-selected";
			key = key.ToUpper();

			if (!cachedImageKeys.ContainsKey(key)) //Image doesn't exist; return the defaults to NotFound
			{
				if (!selected)
					return NotFoundImageIndex;
				return SelectedNotFoundImageIndex;
			}

			return cachedImageKeys[key];
		}

		/// <summary>
		/// Finds a favicon URL in two steps. For a DNS host it first probes favicon.ico at the root
		/// with a HEAD request. Otherwise, or if that probe fails, it downloads the page and takes
		/// the href of the first link whose rel contains "icon", then of the first apple-touch-icon
		/// link, resolved against the root. Returns null when nothing is found; download and parse
		/// errors propagate to GetFavicon.
		/// </summary>
		private static string GetFaviconPath(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
			{
				return null;
			}

			// The root keeps only the scheme and host: https stays https, any other scheme becomes
			// http, and the port is dropped, unlike the cache key GetFavicon builds.
			string baseUrl = (uri.Scheme == "https" ? "https" : "http") + "://" + uri.Host + "/";

			// Hosts given as IP addresses skip the probe and go straight to page parsing.
			if (uri.HostNameType == UriHostNameType.Dns)
			{
				string faviconUrl = baseUrl + "favicon.ico";

				if (UrlExists(faviconUrl))
				{
					return faviconUrl;
				}
			}

			var content = (new WebClient()).DownloadString(url);
			HtmlDocument pageDocument = new HtmlDocument();
			pageDocument.LoadHtml(content);
			// contains(@rel, 'icon') also matches values such as "shortcut icon" and
			// "apple-touch-icon", so the first such link in document order is taken.
			var linkElements = pageDocument.DocumentNode.SelectNodes("//link[contains(@rel, 'icon')]");

			if (linkElements != null && linkElements.Any())
			{
				var resultPath = linkElements.First().GetAttributeValue("href", null);

				if (!string.IsNullOrWhiteSpace(resultPath))
				{
					return MergeFaviconPath(baseUrl, resultPath);
				}
			}

			// Reached only when no icon link was found or the first one had no usable href.
			var touchIconElements = pageDocument.DocumentNode.SelectNodes("//link[contains(@rel, 'apple-touch-icon')]");

			if (touchIconElements != null && touchIconElements.Any())
			{
				var resultTouchPath = touchIconElements.First().GetAttributeValue("href", null);

				if (!string.IsNullOrWhiteSpace(resultTouchPath))
				{
					return MergeFaviconPath(baseUrl, resultTouchPath);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the shell icon slot for a file's extension, loading the small and large theme
		/// icons on first use. Both icons are named with the extension and added together, so one
		/// index serves both lists. A null or empty name gives -1, and a file without an extension
		/// uses the empty extension as its key. If either icon is null, -1 is returned and nothing
		/// is cached, so the next call tries again.
		/// </summary>
		private static int GetShellImageIndex(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return -1;

			var extension = Path.GetExtension(fileName);
			var key = extension;

			if (!ShellSmallImageList.Images.ContainsKey(key))
			{
				IImage bitmapSmall = GetIconFromExtension(extension, true, true);
				IImage bitmapLarge = GetIconFromExtension(extension, false, true);

				if (bitmapSmall != null && bitmapLarge != null)
				{
					bitmapSmall.ImageName = key;
					bitmapLarge.ImageName = key;
					ShellSmallImageList.Images.Add(bitmapSmall);
					ShellLargeImageList.Images.Add(bitmapLarge);
				}
				else
					return -1;
			}

			return ShellSmallImageList.Images.IndexOfKey(key);
		}

		/// <summary>
		/// Downloads the URL with the given timeout in milliseconds and decodes the response stream
		/// as a pixbuf; a null stream gives defaultImage. Network and decode exceptions are not
		/// caught here.
		/// </summary>
		private static IImage InternalGetImage(string url, int timeout, IImage defaultImage = null)
		{
			System.Net.WebRequest request = System.Net.WebRequest.Create(url);
			request.Timeout = timeout;

			using (var s = request.GetResponse().GetResponseStream())
			{
				return s == null ? defaultImage : (Daldevel.Drawing.Image)new Gdk.Pixbuf(s);
			}
		}

		/// <summary>
		/// Adds a plain and a selected slot for each listed subtype under the key plus "-" and the
		/// subtype. Subtypes whose descriptor returns a null image are skipped by AddImageInCache.
		/// </summary>
		private static void LoadConnectionSubTypes(string key, Business.IConnectionTypeDescriptor connectionTypeDescriptor, IEnumerable<string> connectionSubTypeValues)
		{
			foreach (var connectionSubType in connectionSubTypeValues)
			{
				var subTypeKey = key + "-" + connectionSubType;
				AddImageInCache(connectionTypeDescriptor.GetSmallImage(connectionSubType), connectionTypeDescriptor.GetLargeImage(connectionSubType), subTypeKey, true);
			}
		}

		private static string MergeFaviconPath(string prefix, string result)
		{
			if(result.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
				return result;
			return prefix + result.TrimStart('\\');
		}

		/// <summary>
		/// Reads under the same lock as AddToFaviconList.
		/// </summary>
		private static bool TryGetFavicon(string rootUrl, out IImage favicon)
		{
			lock (faviconList)
			{
				return faviconList.TryGetValue(rootUrl, out favicon);
			}
		}

		/// <summary>
		/// True only for a 200 response to a HEAD request. Any exception, including the
		/// WebException raised for error status codes, gives false.
		/// </summary>
		private static bool UrlExists(string url)
		{
			try
			{
				var request = System.Net.WebRequest.Create(url);
				request.Method = "HEAD";

				var response = (HttpWebResponse)request.GetResponse();
				return response.StatusCode == HttpStatusCode.OK;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The desktop's icon for files of this extension (16 or 32 pixels), from the icon theme.
		/// </summary>
		private static IImage GetIconFromExtension(string extension, bool small, bool useFileAttributes)
		{
			// Only the extension drives the guess: the placeholder name "file" plus the extension
			// is classified, and the type's generic icon name is what the theme loads.
			string contentType = GLib.ContentType.Guess("file" + extension, null, out bool _);
			string iconName = GLib.ContentType.TypeGetGenericIconName(contentType);
			var pixbuf = Gtk.IconTheme.Default.LoadIcon(iconName, small ? 16 : 32, 0);
			return (Daldevel.Drawing.Image)pixbuf;
		}
		#endregion

		#region Nested type: SvgConverterService

		/// <summary>
		/// Renders SVG text through ImageHelper at the requested square size.
		/// </summary>
		public class SvgConverterService : ISvgConverterService
		{
			public Daldevel.Drawing.Image Convert(string svgText, string name, int size)
			{
				return ImageHelper.CreateImageFromSVGContent(svgText, size);
			}
		}
		#endregion
	}
}
