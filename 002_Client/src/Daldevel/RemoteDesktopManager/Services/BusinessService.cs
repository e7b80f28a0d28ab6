/*
 * Implements business-layer service interfaces by forwarding calls to application managers and
 * resources. The services cover images, the Linux credential store, localization, logging, opened
 * connections, options, profiling and repositories. Apart from local variables, the classes keep
 * no state, so every call reflects the managers' state at that moment. Most members are one-line
 * delegations. The image service adds a size-based choice between small and large SVGs, type
 * conversion of manager images, and a repository lookup by string identifier.
 */
using Core;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using DaldevelBusiness = Daldevel.RemoteDesktopManager.Business;
using Image = Daldevel.Drawing.Image;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Services
{
	/// <summary>
	/// Status and favorite overlays map to fixed resources; connection images are wrapped from the
	/// image manager's IImage results.
	/// </summary>
	class BusinessImageService : IBusinessImageService
	{
		public Image FavoriteBothOverlaySmall => ImageResources.FavoriteBothOverlaySmall;

		public Image FavoriteLocalOverlaySmall => ImageResources.FavoriteLocalOverlaySmall;

		public Image FavoriteOverlaySmall => ImageResources.FavoriteOverlaySmall;

		public bool IsHDPI => DpiManager.IsHDPI;

		public Image RunningImageLarge => ImageResources.StatusConnectedLarge;

		public Image RunningImageSmall => ImageResources.StatusConnectedSmall;

		public Image StatusDefaultLarge => ImageResources.RibbonStatusLarge;

		public Image StatusDefaultSmall => ImageResources.RibbonStatusSmall;

		public Image StatusDisabledLarge => ImageResources.StatusDisabledLarge;

		public Image StatusDisabledSmall => ImageResources.StatusDisabledSmall;

		public Image StatusExpiredLarge => ImageResources.StatusExpiredLarge;

		public Image StatusExpiredSmall => ImageResources.StatusExpiredSmall;

		public Image StatusLockedLarge => ImageResources.StatusLockedLarge;

		public Image StatusLockedSmall => ImageResources.StatusLockedSmall;

		public Image StatusWarningLarge => ImageResources.StatusWarningLarge;

		public Image StatusWarningSmall => ImageResources.StatusWarningSmall;

		/// <summary>
		/// Unlike the other fixed images, this one comes from Properties.Resources rather than
		/// ImageResources.
		/// </summary>
		public Image TransparentSmall => Properties.Resources.TransparentSmall;

		/// <summary>
		/// This public overload passes round as false; the repository overloads below pass true.
		/// </summary>
		public Image GetAvatarImage(string displayName, int size)
		{
			return GetAvatarImage(displayName, false, size);
		}

		public Image GetDefaultLargeImage(ConnectionType connectionType, string connectionSubType)
		{
			// ImageManager returns an IImage, which Image.FromIImage converts to the
			// Daldevel.Drawing Image type that the interface declares.
			return Image.FromIImage(ImageManager.GetDefaultLargeImage(connectionType, connectionSubType));
		}

		public Image GetDefaultSmallImage(ConnectionType connectionType, string connectionSubType)
		{
			return Image.FromIImage(ImageManager.GetDefaultSmallImage(connectionType, connectionSubType));
		}

		public string GetImageNameFromDefaultDirectory(string fileName)
		{
			return FileManager.GetImageNameFromDefaultDirectory(fileName);
		}

		public ImagePaletteType GetImagePaletteType(Connection connection)
		{
			return ImageManager.GetImagePaletteType(connection);
		}

		public ImagePaletteType GetImagePaletteType(ConnectionType type)
		{
			return ImageManager.GetImagePaletteType(type);
		}

		public Image GetLargeImage(Connection connection)
		{
			return Image.FromIImage(ImageManager.GetLargeImage(connection));
		}

		/// <summary>
		/// A null entity gives null instead of a default avatar; otherwise only the entity's Name
		/// is used.
		/// </summary>
		public Image GetRepositoryImage(RepositoryEntity entity, int size)
		{
			if (entity == null)
			{
				return null;
			}
			else
			{
				return GetAvatarImage(entity.Name, true, size);
			}
		}

		public Image GetRepositoryImage(string displayName, int size)
		{
			return GetAvatarImage(displayName, true, size);
		}

		public Image GetRepositoryPrivateVaultImage(int size)
		{
			// The private vault image is rendered from an SVG in the default palette colour at the
			// requested size.
			return ImageResources.GetSvgImage(SvgNames.PrivateVaultRepository, ImagePaletteManager.DefaultColor, size);
		}

		public Image GetSmallImage(Connection connection)
		{
			return Image.FromIImage(ImageManager.GetSmallImage(connection));
		}

		public Image GetSmallRepositoryImage(string repositoryId)
		{
			// This fixed identifier is checked first and served by PrivateConnectionManager
			// instead of the repository list.
			if (repositoryId == "B9107443-6A28-4410-A13F-A8845E12431A")
			{
				return PrivateConnectionManager.RepositoryImage;
			}

			// Matching uses exact, case-sensitive string equality with IDString, so an ID that
			// differs only in letter case does not match. Any unmatched ID gives null through the
			// null-conditional access.
			return RepositoryManager.Repositories.FirstOrDefault(x => x.IDString == repositoryId)?.SmallImage;
		}

		public string GetSvgName(Connection connection)
		{
			return null;
		}

		public string GetSvgName(ConnectionType type, string connectionSubType, string connectionMasterSubType)
		{
			return null;
		}

		public Image GetUserImage(UserEntity entity, int size)
		{
			if (entity == null)
			{
				return null;
			}

			// Role entities get the Roles SVG: small when size is 16 and large for any other size.
			// They never reach the user avatar path.
			if (entity is RoleEntity)
			{
				if (size == 16)
				{
					return ImageResources.GetSvgSmallImage(SvgNames.Roles, ImagePaletteType.Connections);
				}
				else
				{
					return ImageResources.GetSvgLargeImage(SvgNames.Roles, ImagePaletteType.Connections);
				}
			}

			// GravatarEmail is passed in the email slot and the account Email in the gravatarEmail
			// slot. Because a non-empty gravatarEmail overrides email, the account email wins
			// whenever it is set.
			return GetUserImage(entity.Display, size, entity.UserProfile.GravatarEmail, entity.UserAccount.Email);
		}

		public Image GetUserImage(string display, int size, string email = null, string gravatarEmail = null)
		{
			// An empty or null gravatarEmail leaves the email argument as passed.
			if (!string.IsNullOrEmpty(gravatarEmail))
			{
				email = gravatarEmail;
			}

			Image img = null;

			if (img != null)
			{
				return img;
			}
			else
			{
				return GetAvatarImage(display, false, size);
			}
		}

		private Image GetAvatarImage(string displayName, bool round, int size)
		{
			// Only size 16 selects the small user SVG; any other value, such as 24 or 32, selects
			// the large one.
			if (size == 16)
			{
				return ImageResources.GetSvgSmallImage(SvgNames.User, ImagePaletteType.Connections);
			}
			else
			{
				return ImageResources.GetSvgLargeImage(SvgNames.User, ImagePaletteType.Connections);
			}
		}
	}

	public class LinuxCredentialService : IBusinessLinuxCredentialService
	{
		/// <summary>
		/// Follows the Try pattern: success is reported by the return value and the password
		/// through the out parameter, both as LinuxCredentialManager sets them.
		/// </summary>
		public bool TryGetPassword(string schemaName, string key, out SecureString password)
		{
			return LinuxCredentialManager.TryGetPassword(schemaName, key, out password);
		}

		public bool TryStorePassword(string schemaName, string key, SecureString password)
		{
			return LinuxCredentialManager.TryStorePassword(schemaName, key, password);
		}
	}

	class BusinessLocalizationService : IBusinessLocalizationService
	{
		public CultureInfo OriginalCultureInfo => LocalizationManager.OriginalCultureInfo;

		/// <summary>
		/// The string overload resolves through GetUIText, the same lookup as GetUIText below;
		/// allowNull is passed through unchanged.
		/// </summary>
		public string GetEnumText(string name, bool allowNull = false)
		{
			return LocalizationManager.GetUIText(name, allowNull);
		}

		public string GetEnumText(ServerFeatureRole serverFeatureRole)
		{
			return LocalizationManager.GetEnumText(serverFeatureRole);
		}

		public string GetEnumText(UserType userType)
		{
			return LocalizationManager.GetEnumText(userType);
		}

		public string GetEnumText(SecurityRoleOverride securityRoleOverride)
		{
			return LocalizationManager.GetEnumText(securityRoleOverride);
		}

		public string GetEnumText(ConnectionStatusBehavior connectionStatusBehavior)
		{
			return LocalizationManager.GetEnumText(connectionStatusBehavior);
		}

		public string GetEnumText(LicenseUserCountType licenseUserCountType)
		{
			return LocalizationManager.GetEnumText(licenseUserCountType);
		}

		public string GetEnumText(ConnectionType connectionType)
		{
			return LocalizationManager.GetEnumText(connectionType);
		}

		public string GetEnumText(LogMessageType messageType)
		{
			return LocalizationManager.GetEnumText(messageType);
		}

		public string GetEnumText(LogMessageCategory category)
		{
			return LocalizationManager.GetEnumText(category);
		}

		public string GetEnumText(ServerUserType serverUserType)
		{
			return LocalizationManager.GetEnumText(serverUserType);
		}

		public string GetEnumText(Gender gender)
		{
			return LocalizationManager.GetEnumText(gender);
		}

		public string GetEnumText(DVLSEdition edition)
		{
			return LocalizationManager.GetEnumText(edition);
		}

		public string GetEnumText(MandatoryProperty property)
		{
			return LocalizationManager.GetEnumText(property);
		}

		public string GetEnumText(AccessRequestAction action)
		{
			return LocalizationManager.GetEnumText(action);
		}

		public string GetEnumText(AccessRequestStatus status)
		{
			return LocalizationManager.GetEnumText(status);
		}

		public string GetUIText(string name, bool allowNull = false)
		{
			return LocalizationManager.GetUIText(name, allowNull);
		}

		public string GetYesNo(bool value)
		{
			// Returns the localized Yes or No label instead of the bool's own text.
			if (value)
			{
				return UIResources.lblYes;
			}
			return UIResources.lblNo;
		}
	}

	class BusinessLogService : BusinessLogServiceBase
	{
		public override void LogDebug(string message, DebugLevel level = DebugLevel.Normal)
		{
			LogManager.LogDebug(message, level);
		}

		public override void LogDebug(Exception exception)
		{
			LogManager.LogDebug(exception);
		}

		public override void LogError(Exception exception)
		{
			LogManager.LogError(exception);
		}

		public override void LogError(string title, string message, LogMessageCategory category, Guid? contextId)
		{
			// Category, title and message are flattened into one error line, and contextId is not
			// included. For example, category Security, title Sync and message Failed become
			// "Security: Sync\r\nFailed".
			LogManager.LogError(category + ": " + title + "\r\n" + message);
		}

		public override void LogInfo(string message)
		{
			LogManager.LogInfo(message);
		}

		public override void LogSilentError(Exception exception)
		{
			LogManager.LogSilentError(exception);
		}

		public override void LogSilentError(string message)
		{
			LogManager.LogSilentError(message);
		}

		public override void LogValidationError(ValidationLogMessage logMessage)
		{
			LogManager.LogValidationError(logMessage);
		}

		public override void ShowErrorMessage(string message)
		{
			// This goes to the UI error message rather than the log, unlike the other members of
			// this class.
			UIManager.ShowErrorMessage(message);
		}
	}

	class BusinessOpenedConnectionService : IBusinessOpenedConnectionService
	{
		public bool CloseProcess(Process process, Connection connection)
		{
			return OpenedConnectionManager.CloseProcess(process, connection);
		}
	}

	class BusinessOptionService : IBusinessOptionService
	{
		/// <summary>
		/// Each option reads OptionManager.Options at call time, so changes to the options are
		/// visible to callers immediately.
		/// </summary>
		public bool ApplicationPasswordEncrypt => OptionManager.Options.ApplicationPasswordEncrypt;

		public SecureString ApplicationPassword => OptionManager.Options.ApplicationPassword;

		public string EncryptionInfo
		{
			get => OptionManager.Options.EncryptionInfo;

			// The setter writes straight into the shared options object, so every reader of
			// OptionManager.Options sees the new value.
			set => OptionManager.Options.EncryptionInfo = value;
		}

		/// <summary>
		/// The profile flag comes from ProfileManager, not from the options object.
		/// </summary>
		public bool IsProfileEnabled => ProfileManager.IsEnabled;

		public int MRUPasswordPatternMaxItem => OptionManager.Options.MRUPasswordPatternMaxItem;

		public int NotificationExpiringDays => OptionManager.Options.NotificationExpiringDays;

		public int NotificationExpiringPassportDays => OptionManager.Options.NotificationExpiringPassportDays;

		public int NotificationExpiringSoftwareRenewalDays => OptionManager.Options.NotificationExpiringSoftwareRenewalDays;

		public int NotificationExpiringWarrantyDays => OptionManager.Options.NotificationExpiringWarrantyDays;

		public PingConnectionMethod PingConnectionMethod => OptionManager.Options.PingConnectionMethod;

		public int PingTimeout => OptionManager.Options.PingTimeout;

		public bool IsDebugLevel(DebugLevel level)
		{
			return OptionManager.Options.IsDebugLevel(level);
		}

		public bool IsProfilerLevel(ProfilerLevel level)
		{
			return OptionManager.Options.IsProfilerLevel(level);
		}
	}

	public class BusinessProfilerService : IBusinessProfilerService
	{
		/// <summary>
		/// This is an explicit interface implementation, so the method can only be called through
		/// an IBusinessProfilerService reference.
		/// </summary>
		void IBusinessProfilerService.LogDebug(string text, ProfilerLevel level)
		{
			ProfileManager.LogDebug(text, level);
		}
	}

	public class BusinessRepositoryService : IBusinessRepositoryService
	{
		/// <summary>
		/// The repository identifiers are read from RepositoryManager on each access rather than
		/// copied into this service.
		/// </summary>
		public Guid DefaultRepositoryID => RepositoryManager.DefaultRepositoryID;

		public string DefaultRepositoryIDString => RepositoryManager.DefaultRepositoryIDString;

		public Guid GlobalRepositoryID => RepositoryManager.GlobalRepositoryID;

		public Guid NoneRepositoryID => RepositoryManager.NoneRepositoryID;

		public Repository[] GetRepositoriesFromRole(string role)
		{
			return RepositoryManager.GetRepositoriesFromRole(role);
		}

		public string GetRepositoryName(string repositoryId)
		{
			return RepositoryManager.GetRepositoryName(repositoryId);
		}
	}
}
