/*
 * Exposes LocalizationService's original culture and its enum-to-text lookup as static members.
 */
#region [ Using... ]

using System.Globalization;
using System.Resources;
using Daldevel.RemoteDesktopManager.Kernel;

#endregion [ Using... ]

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class LocalizationManager
    {
        internal static CultureInfo OriginalCultureInfo
        {
            get
            {
                return LocalizationService.OriginalCultureInfo;
            }
        }

        /// <summary>
        /// T is unconstrained, so the compiler infers it from enumValue and the same T flows into
        /// LocalizationService.GetEnumText.
        /// </summary>
        internal static string GetEnumText<T>(T enumValue)
        {
            return LocalizationService.GetEnumText(enumValue);
        }
    }
}
