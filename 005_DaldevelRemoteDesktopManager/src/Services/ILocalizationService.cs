/*
 * Service contract for localized text and culture data: fixed message strings, a date-time format,
 * initial and original CultureInfo values, a LocalizationSource, and helpers that turn a language,
 * an enum value or a boolean into a culture or text.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System.Globalization;
    using Daldevel.RemoteDesktopManager.Localizations;

    public interface ILocalizationService : IService
    {
        string CreatedByUnknown { get; }

        string CurrentDateTimeFormat { get; }

        CultureInfo InitialCultureInfo { get; }

        CultureInfo OriginalCultureInfo { get; }

        LocalizationSource Source { get; }

        string UnableToConnectSonicWallVPN { get; }

        string UnableToDisconnectSonicWallVPN { get; }

        string UnableToOpenCommunicationSessionContinue { get; }

        string UnableToOpenVPNContinue { get; }

        CultureInfo CreateCultureInfo(string language);

        /// <summary>
        /// T has no constraint, so callers can pass any type, not only enums.
        /// </summary>
        string GetEnumText<T>(T enumValue);

        string GetYesNo(bool value);
    }
}
