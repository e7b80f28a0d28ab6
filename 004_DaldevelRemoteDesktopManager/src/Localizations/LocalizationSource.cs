using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Daldevel.RemoteDesktopManager.Localizations
{
    /// <summary>
    /// Finds the translation of a text code in the registered resource managers, in the order
    /// they were registered. An override resource manager, when set, is searched first.
    /// </summary>
    public class LocalizationSource
    {
        private readonly List<ResourceManager> resourceManagers = new List<ResourceManager>();

        /// <summary>
        /// The source the application translates with (set by LocalizationManager.Initialize).
        /// </summary>
        public static LocalizationSource Default { get; set; }

        /// <summary>
        /// On a development computer, codes with no translation are written to the console.
        /// </summary>
        public static bool IsDevelopmentComputer { get; set; }

        public ResourceManager ForceOverride { get; set; }

        public string GetTranslation(string code)
        {
            return GetTranslation(code, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// The translation, or the code itself when there is none.
        /// </summary>
        public string GetTranslation(string code, CultureInfo cultureInfo)
        {
            return GetTranslationWithNull(code, cultureInfo) ?? code;
        }

        /// <summary>
        /// The translation in the current language, or null when there is none.
        /// </summary>
        public string GetTranslationWithNull(string code)
        {
            return GetTranslationWithNull(code, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// The translation, or null when no resource manager has the code.
        /// </summary>
        public virtual string GetTranslationWithNull(string code, CultureInfo cultureInfo)
        {
            if (code == null)
            {
                return null;
            }

            string value = ForceOverride?.GetString(code, cultureInfo);
            if (value != null)
            {
                return value;
            }

            foreach (var resourceManager in resourceManagers)
            {
                value = resourceManager.GetString(code, cultureInfo);
                if (value != null)
                {
                    return value;
                }
            }

            if (IsDevelopmentComputer)
            {
                Console.WriteLine("Missing translation: " + code);
            }

            return null;
        }

        public void RegisterResourceManager(ResourceManager resourceManager)
        {
            if (!resourceManagers.Contains(resourceManager))
            {
                resourceManagers.Add(resourceManager);
            }
        }
    }
}
