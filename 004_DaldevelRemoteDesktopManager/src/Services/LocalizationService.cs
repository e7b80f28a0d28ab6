/*
 * Exposes culture settings and localized text by reading them from the static LocalizationManager
 * on each access, so every value tracks the manager's current state. CreatedByUnknown is the
 * exception: it reads the UIResources class directly. The VPN and communication-session messages
 * come from LocalizationManager.Resources, which is read at the moment each property is accessed.
 */
using Daldevel.RemoteDesktopManager.Localizations;
using Daldevel.RemoteDesktopManager.Managers;
using System.Globalization;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class LocalizationService : ILocalizationService
    {
        public string ServiceName => "LocalizationService";

        /// <summary>
        /// Read from the UIResources class rather than from LocalizationManager.Resources, unlike
        /// the message properties below.
        /// </summary>
        public string CreatedByUnknown => UIResources.lblUnknown;

        public string CurrentDateTimeFormat => LocalizationManager.CurrentDateTimeFormat;

        public CultureInfo InitialCultureInfo => LocalizationManager.InitialCultureInfo;

        public CultureInfo OriginalCultureInfo => LocalizationManager.OriginalCultureInfo;

        public LocalizationSource Source => LocalizationManager.Source;

        public string UnableToConnectSonicWallVPN => LocalizationManager.Resources.UnableToConnectSonicWallVPN;

        public string UnableToDisconnectSonicWallVPN => LocalizationManager.Resources.UnableToDisconnectSonicWallVPN;

        public string UnableToOpenCommunicationSessionContinue => LocalizationManager.Resources.UnableToOpenCommunicationSessionContinue;

        public string UnableToOpenVPNContinue => LocalizationManager.Resources.UnableToOpenVPNContinue;

        public CultureInfo CreateCultureInfo(string language)
        {
            return LocalizationManager.CreateCultureInfo(language);
        }

        /// <summary>
        /// The type argument is given explicitly, so the manager's generic method is called with
        /// the same T the caller used.
        /// </summary>
        public string GetEnumText<T>(T enumValue) => LocalizationManager.GetEnumText<T>(enumValue);

        public string GetYesNo(bool value)
        {
            return LocalizationManager.GetYesNo(value);
        }
    }
}
