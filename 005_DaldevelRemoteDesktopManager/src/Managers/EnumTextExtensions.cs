namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;

    /// <summary>
    /// value.GetEnumText(): the translated display text of an enum value (as
    /// LocalizationService.GetEnumText gives it).
    /// </summary>
    public static class EnumTextExtensions
    {
        /// <remarks>Generic so that the translation key is built from the enum's own type name.</remarks>
        public static string GetEnumText<T>(this T value)
            where T : struct, Enum
        {
            return global::Daldevel.RemoteDesktopManager.Kernel.Kernel.LocalizationService.GetEnumText(value);
        }
    }
}
