/*
 * Builds the list of installed UI languages, turns language option codes into cultures and applies
 * them to the current thread, and routes text lookups through one shared localization source. The
 * static constructor runs on first use: it scans the application folder for satellite resource
 * folders, sorts them by display text and puts English first. Initialize then makes that source
 * the default and registers the UI, message and business resource managers with it. Setting
 * CurrentLanguage stores the option, switches thread cultures and notifies connection descriptors.
 * The nested Resources class reads each string either from compiled resources or by key through
 * the source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Resources;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Localizations;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LocalizationManager
    {
        /// <summary>
        /// Translation source used by the whole application: codes for keyboard shortcuts are
        /// rewritten as readable key combinations, and every other code goes to the base lookup
        /// with the given culture.
        /// </summary>
        public class ApplicationLocalizationSource : LocalizationSource
        {
            public override string GetTranslationWithNull(string code, CultureInfo cultureInfo)
            {
                // A null code yields null without reaching the base lookup.
                if (code == null)
                {
                    return null;
                }

                // Binding codes such as "ShortcutBinding_CtrlShiftF5" are formatted without any
                // resource lookup, so the culture argument plays no part for either shortcut form.
                if (code.StartsWith("ShortcutBinding_"))
                {
                    return TranslateShortcut(code, "ShortcutBinding_");
                }

                // Plain shortcut codes, such as "Shortcut_AltF4", get the same formatting with the
                // shorter prefix.
                if (code.StartsWith("Shortcut_") || (code.StartsWith("ShortcutBinding_")))
                {
                    return TranslateShortcut(code, "Shortcut_");
                }

                // Anything that is not a shortcut code is resolved by the base class against its
                // registered resource managers.
                return base.GetTranslationWithNull(code, cultureInfo);
            }

            /// <summary>
            /// Builds a grid column name: "col" followed by the ToPascalCase result with every
            /// space and hyphen removed.
            /// </summary>
            private string GetColumnNameFromText(string text)
            {
                string name = "col" + StringUtils.ToPascalCase(text).Replace(" ", string.Empty).Replace("-", string.Empty);
                return name;
            }

            /// <summary>
            /// The text and prefix are passed to StringUtils.TrimStart, and the result is then
            /// trimmed of whitespace. If what remains is "CtrlShiftF5", the three replacements give
            /// "Ctrl+Shift+F5". Each Replace covers every occurrence, so a modifier name anywhere
            /// in the text gets a "+" appended.
            /// </summary>
            private string TranslateShortcut(String text, string prefix)
            {
                text = StringUtils.TrimStart(text, prefix).Trim();
                text = text.Replace("Alt", "Alt+");
                text = text.Replace("Ctrl", "Ctrl+");
                text = text.Replace("Shift", "Shift+");
                return text;
            }
        }

        /// <summary>
        /// One selectable language: display text, a culture name (the folder name for scanned
        /// languages, "en-US" for English) and the version of its resource file.
        /// </summary>
        public class LanguageInfo
        {
            public LanguageInfo(string text, string cultureName, string version)
            {
                this.Text = text;
                this.CultureName = cultureName;
                this.Version = version;
            }

            public string CultureName { get; private set; }

            public string Text { get; private set; }

            public string Version { get; private set; }

            /// <summary>
            /// Shows the localized language name. The culture name, with hyphens turned into
            /// underscores, is looked up in BusinessResources; for example, "pt-PT" gives the key
            /// "Language_pt_PT". A missing or empty entry falls back to Text.
            /// </summary>
            public override string ToString()
            {
                string key = "Language_" + this.CultureName.Replace("-", "_");
                string translation = BusinessResources.ResourceManager.GetString(key);

                if (string.IsNullOrEmpty(translation))
                {
                    // On a development computer, the missing entry is also written to the console
                    // and shown as a warning, formatted as a resx data element holding the key and
                    // Text.
                    if (SystemManager.IsDevelopmentComputer)
                    {
                        string lang = "  <data name=\"{0}\" xml:space=\"preserve\">\n    <value>{1}</value>\n  </data>";
                        lang = string.Format(lang, key, this.Text);
                        Console.WriteLine(lang);
                        UIService.ShowWarningMessage(lang, false);
                    }
                    return this.Text;
                }
                return translation;
            }
        }

        public const string ValueTag = "[Value]";

        /// <summary>
        /// Languages offered to the user. The static constructor fills this list once, and
        /// LanguageInfos hands out the same list instance rather than a copy.
        /// </summary>
        private static readonly List<LanguageInfo> languageInfos;
        /// <summary>
        /// Thread culture at the moment the class is first used, read before any language option is
        /// applied.
        /// </summary>
        private static readonly CultureInfo originalCultureInfo;
        /// <summary>
        /// Culture from the first CurrentLanguage assignment. It stays null until then and later
        /// assignments leave it unchanged.
        /// </summary>
        private static CultureInfo initialCultureInfo;
        /// <summary>
        /// The single source instance returned by Source and made the default by Initialize.
        /// </summary>
        private static readonly ApplicationLocalizationSource source;

        static LocalizationManager()
        {
            languageInfos = new List<LanguageInfo>();
            source = new ApplicationLocalizationSource();
            // Read before any culture switch happens, so OriginalCultureInfo keeps the starting
            // culture even after CurrentLanguage changes the thread.
            originalCultureInfo = Thread.CurrentThread.CurrentCulture;

            LoadLanguageInfos();

            // The ordinal sort compares character codes, so the order does not depend on the
            // current culture. English is inserted afterwards at index 0, outside the sort, with
            // the executing assembly's version.
            languageInfos.Sort((a, b) => string.CompareOrdinal(a.Text, b.Text));

            // Add english
            languageInfos.Insert(0, new LanguageInfo("English", "en-US", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()));

            // The naming check on resource keys runs only on development computers.
            if (SystemManager.IsDevelopmentComputer)
            {
                VerifyResourcesFile();
            }
        }

        /// <summary>
        /// Reads the framework's current culture, which the CurrentLanguage setter replaces for the
        /// calling thread only.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                return CultureInfo.CurrentCulture;
            }
        }

        public static string CurrentDateFormat
        {
            get
            {
                return CurrentCulture.DateTimeFormat.ShortDatePattern;
            }
        }

        public static string CurrentDateTimeFormat
        {
            get
            {
                // Short date pattern, one space, then short time pattern.
                return CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CurrentCulture.DateTimeFormat.ShortTimePattern;
            }
        }

        public static string CurrentLanguage
        {
            get
            {
                return OptionManager.Options.CurrentLanguage;
            }
            set
            {
                // The option is saved first because CreateCurrentCulture reads the language back
                // from the options.
                OptionManager.Options.CurrentLanguage = value;
                var cultureInfo = CreateCurrentCulture();
                // Only the first assignment sets the initial culture, so UICulture keeps reporting
                // it after later language changes.
                if (initialCultureInfo == null)
                {
                    initialCultureInfo = cultureInfo;
                }

                // Both cultures are set, so formatting and resource lookup follow the same
                // language on this thread.
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                // Descriptors are notified only after the UI is initialized; a change before that
                // point updates the thread cultures alone.
                if (UIService.Initialized)
                {
                    foreach (ConnectionTypeDescriptor desc in ConnectionTypeManager.Descriptors)
                    {
                        desc.CultureChanged();
                    }
                }
            }
        }

        public static string CurrentTimeFormat
        {
            get
            {
                return CurrentCulture.DateTimeFormat.ShortTimePattern;
            }
        }

        public static CultureInfo InitialCultureInfo
        {
            get
            {
                return initialCultureInfo;
            }
        }

        /// <summary>
        /// This is the live list, so any change a caller makes to it is seen by every other user.
        /// </summary>
        public static List<LanguageInfo> LanguageInfos
        {
            get
            {
                return languageInfos;
            }
        }

        public static CultureInfo OriginalCultureInfo
        {
            get
            {
                return originalCultureInfo;
            }
        }

        public static LocalizationSource Source
        {
            get
            {
                return source;
            }
        }

        /// <summary>
        /// Same value as InitialCultureInfo, so it is null until CurrentLanguage has been assigned
        /// once.
        /// </summary>
        public static CultureInfo UICulture
        {
            get
            {
                return InitialCultureInfo;
            }
        }

        /// <summary>
        /// Maps a language option to a culture. Empty gives en-US, the listed two-letter codes map
        /// to fixed regions in any letter case, and other names are parsed directly, with a neutral
        /// culture widened to a specific one. Any exception, such as from an unknown name, falls
        /// back to en-US. For example, "de" becomes "DE" and yields de-DE, while "pt-BR" misses
        /// every case and is returned as parsed.
        /// </summary>
        public static CultureInfo CreateCultureInfo(string language)
        {
            CultureInfo culture;
            try
            {
                if (string.IsNullOrEmpty(language))
                {
                    culture = new CultureInfo("en-US");
                }
                else
                {
                    // Only the switch compares the upper-cased code; the default branch parses the
                    // text exactly as given.
                    switch (language.ToUpper())
                    {
                        case "CS":
                            // The true argument lets the user's overrides of this culture's
                            // formats apply.
                            culture = new CultureInfo("cs-CZ", true);
                            break;
                        case "DA":
                            culture = new CultureInfo("da-DK", true);
                            break;
                        case "DE":
                            culture = new CultureInfo("de-DE", true);
                            break;
                        case "ES":
                            culture = new CultureInfo("es-ES", true);
                            break;
                        case "FR":
                            // "FR" maps to Canadian French, not to fr-FR.
                            culture = new CultureInfo("fr-CA", true);
                            break;
                        case "HE":
                            culture = new CultureInfo("he-IL", true);
                            break;
                        case "HI":
                            culture = new CultureInfo("hi-IN", true);
                            break;
                        case "HU":
                            culture = new CultureInfo("hu-HU", true);
                            break;
                        case "IT":
                            culture = new CultureInfo("it-IT", true);
                            break;
                        case "JA":
                            culture = new CultureInfo("ja-JP", true);
                            break;
                        case "NL":
                            culture = new CultureInfo("nl-NL", true);
                            break;
                        case "PL":
                            culture = new CultureInfo("pl-PL", true);
                            break;
                        case "PT":
                            culture = new CultureInfo("pt-PT", true);
                            break;
                        case "RU":
                            culture = new CultureInfo("ru-RU", true);
                            break;
                        case "SV":
                            culture = new CultureInfo("sv-SE", true);
                            break;
                        case "TR":
                            culture = new CultureInfo("tr-TR", true);
                            break;
                        // "ZH" and "ZH-CHS" both give zh-CHS.
                        case "ZH":
                        case "ZH-CHS":
                            culture = new CultureInfo("zh-CHS", true);
                            break;
                        default:
                            CultureInfo c = new CultureInfo(language, true);
                            // A neutral name such as "ko" has no region, so CreateSpecificCulture
                            // turns it into a specific culture derived from that name.
                            if (c.IsNeutralCulture)
                            {
                                culture = System.Globalization.CultureInfo.CreateSpecificCulture(c.Name);
                                break;
                            }
                            culture = c;
                            break;
                    }
                }
            }
            catch
            {
                // Reached for any exception in the block, including names the runtime does not
                // recognize.
                culture = new CultureInfo("en-US", true);
            }

            return culture;
        }

        /// <summary>
        /// The plural label is used only for counts above one, so 0, 1 and negative counts take the
        /// singular label. For example, 3 gives "3 " plus lblEntriesCountLabel.
        /// </summary>
        public static string GetEntryCountLabel(int length)
        {
            if (length > 1)
            {
                return length + " " + UIResources.lblEntriesCountLabel;
            }

            return length + " " + UIResources.lblEntryCountLabel;
        }

        /// <summary>
        /// When count equals total, the single-number form is used, so (4, 4) reads like
        /// GetEntryCountLabel(4). Otherwise lblXofYZ is formatted with count, total and the plural
        /// label, even for (1, 5).
        /// </summary>
        public static string GetEntryCountLabel(int count, int total)
        {
            if (count == total)
            {
                return GetEntryCountLabel(count);
            }
            return string.Format(UIResources.lblXofYZ, count, total, UIResources.lblEntriesCountLabel);
        }

        /// <summary>
        /// Translates an enum value through Source with the key "&lt;type name&gt;_&lt;value
        /// name&gt;", where hyphens in the name become underscores; for example, Color.Red asks for
        /// "Color_Red". A null or empty translation falls back to the raw name. Because the key
        /// passes through ApplicationLocalizationSource, an enum type named Shortcut or
        /// ShortcutBinding gets its key formatted as a key combination instead of looked up.
        /// </summary>
        public static string GetEnumText<T>(T enumValue)
        {
            // A value with several names reads as the first one declared (ToString may give any).
            string name = typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .FirstOrDefault(f => Equals(f.GetValue(null), enumValue))?.Name ?? enumValue.ToString();
            string value = name.Replace("-", "_");
            string text = Source.GetTranslationWithNull(string.Format("{0}_{1}", typeof(T).Name, value));
            if (string.IsNullOrEmpty(text))
            {
                text = name;
            }
            return text;
        }

        /// <summary>
        /// Looks only in UIResources, not the whole source. A missing or empty entry gives null
        /// when allowNull is set and the name itself otherwise, so callers without allowNull get a
        /// non-null string back.
        /// </summary>
        public static string GetUIText(string name, bool allowNull = false)
        {
            var text = UIResources.ResourceManager.GetString(name);
            if (string.IsNullOrEmpty(text))
            {
                if (allowNull)
                {
                    return null;
                }
                return name;
            }
            return text;
        }

        public static string GetYesNo(bool value)
        {
            if (value)
            {
                return UIResources.lblYes;
            }
            else
            {
                return UIResources.lblNo;
            }
        }

        /// <summary>
        /// Makes the shared source the default for LocalizationSource and registers the UI, message
        /// and business resource managers with it; translations through Source rely on this
        /// registration. Touching Source also runs the static constructor, so the language scan has
        /// finished before registration.
        /// </summary>
        public static void Initialize()
        {
            LocalizationSource.Default = Source;
            LocalizationSource.IsDevelopmentComputer = SystemManager.IsDevelopmentComputer;

            Source.RegisterResourceManager(UIResources.ResourceManager);
            Source.RegisterResourceManager(MsgResources.ResourceManager);
            Source.RegisterResourceManager(BusinessResources.ResourceManager);
        }

        /// <summary>
        /// Gives the same result as GetEnumText.
        /// </summary>
        public static string TranslateEnum<T>(T enumValue)
        {
            return GetEnumText(enumValue);
        }

        /// <summary>
        /// Culture for the language currently stored in the options.
        /// </summary>
        private static CultureInfo CreateCurrentCulture()
        {
            return CreateCultureInfo(OptionManager.Options.CurrentLanguage);
        }

        /// <summary>
        /// Returns the keys of a resource set that break the prefix rule, one per line, or an empty
        /// string. With needUIPrefix true, a key must start with one of the control prefixes:
        /// "lblName" passes and "UserName" is listed. With it false, a key must start with none of
        /// them, so "lblName" is listed. The comparison is ordinal-free but culture-aware through
        /// the invariant CompareInfo, with default options, so letter case matters.
        /// </summary>
        private static string FindBadPrefix(System.Resources.ResourceSet resource, CompareInfo cultureCompareInfo, bool needUIPrefix)
        {
            string[] prefixes = { "tp", "but", "lbl", "chk", "mnu", "pnl", "rb", "cb", "gb", "Fre", "Frm", "col", "txt", "out", "pic", "im" };
            StringBuilder badEntries = new StringBuilder();
            foreach (System.Collections.DictionaryEntry entry in resource)
            {
                string key = entry.Key.ToString();
                // The key "GB" is exempt from both checks.
                if (key == "GB")
                {
                    continue;
                }

                bool isPrefixedByType = true;

                foreach (string prefix in prefixes)
                {
                    if (needUIPrefix)
                    {
                        // UI mode stops at the first matching prefix; if none matches,
                        // isPrefixedByType is false after the loop.
                        isPrefixedByType = cultureCompareInfo.IsPrefix(key, prefix);
                        if (!isPrefixedByType)
                        {
                            continue;
                        }
                        break;
                    }
                    else
                    {
                        // Non-UI mode tries every prefix and reports the key on each match. The
                        // exception is a key starting with "Free": once "Fre" matches, it leaves
                        // the loop unreported. For example, "FreeRdp" passes but "FrequencyLabel"
                        // is listed.
                        isPrefixedByType = cultureCompareInfo.IsPrefix(key, prefix);
                        if (isPrefixedByType)
                        {
                            if(key.StartsWith("Free"))
                            {
                                break;
                            }
                            badEntries.AppendLine(entry.Key.ToString());
                        }
                        continue;
                    }
                }

                // The UI-mode report happens once per key, after all prefixes have failed.
                if(needUIPrefix && !isPrefixedByType)
                {
                    badEntries.AppendLine(entry.Key.ToString());
                }
            }

            return badEntries.ToString();
        }

        /// <summary>
        /// Treats each subfolder of the application directory that holds
        /// Daldevel.Resources.resources.dll with a non-empty file version as a language named after
        /// the folder. For example, a folder "de" gives CultureName "de", the display text of
        /// de-DE's English name, and the DLL's version. The stopwatch scope times the scan at the
        /// debug profiling level.
        /// </summary>
        private static void LoadLanguageInfos()
        {
            using (DebugStopwatchManager.Create("LocalizationManager.LoadLanguageInfos", true, ProfilerLevel.Debug))
            {
                foreach (var fi in Directory.GetDirectories(FileManager.ApplicationDirectory))
                {
                    try
                    {
                        string path = fi;
                        if (string.IsNullOrEmpty(path))
                        {
                            continue;
                        }

                        string dll = Path.Combine(path, "Daldevel.Resources.resources.dll");

                        if (!File.Exists(dll))
                        {
                            continue;
                        }

                        string version = FileUtils.GetFileVersion(dll);
                        if (string.IsNullOrEmpty(version))
                        {
                            continue;
                        }

                        string language = Path.GetFileName(path);
                        if (string.IsNullOrEmpty(language))
                        {
                            continue;
                        }

                        // Display text comes from the mapped culture, so a folder name that
                        // CreateCultureInfo cannot parse shows the en-US name while CultureName
                        // keeps the folder name.
                        CultureInfo cultureInfo = LocalizationManager.CreateCultureInfo(language);

                        languageInfos.Add(new LanguageInfo(cultureInfo.EnglishName, language, version));
                    }
                    catch (Exception err)
                    {
                        // A failure inside one folder is logged at debug level and skips only that
                        // folder.
                        LogManager.LogDebug(err);
                    }
                }
            }
        }

        /// <summary>
        /// Checks key naming in the invariant resource sets: business and message keys must not
        /// start with a UI control prefix, and UI keys must start with one. All findings appear
        /// together in one message under three headings. Any exception is swallowed, so the check
        /// cannot stop the static constructor.
        /// </summary>
        private static void VerifyResourcesFile()
        {
            try
            {
                // The two true arguments create the set if it is not loaded yet and allow falling
                // back to parent cultures.
                ResourceSet businessRes = BusinessResources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
                ResourceSet msgRes = MsgResources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
                ResourceSet uiRes = UIResources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
                CompareInfo cultureCompareInfo = CultureInfo.InvariantCulture.CompareInfo;

                string badBusinessEntries = FindBadPrefix(businessRes, cultureCompareInfo, false);
                string badMsgEntries = FindBadPrefix(msgRes, cultureCompareInfo, false);
                string badUIEntries = FindBadPrefix(uiRes, cultureCompareInfo, true);

                if (!string.IsNullOrEmpty(badBusinessEntries) || !string.IsNullOrEmpty(badMsgEntries) || !string.IsNullOrEmpty(badUIEntries))
                {
                    UIService.ShowMessage("BusinessResource:\n" + badBusinessEntries + "\nMsgResources:\n" + badMsgEntries + "\nUIResources:\n" + badUIEntries);
                }
            }
            catch { }
        }

        /// <summary>
        /// Each property returns a compiled resource member when DirectMode is on, which the static
        /// constructor makes the default. Otherwise it resolves a key through Source, so
        /// ForceOverride and the registered managers take part.
        /// </summary>
        public static class Resources
        {
            static Resources()
            {
                DirectMode = true;
            }

            /// <summary>
            /// A single static switch shared by every caller; false routes all properties through
            /// GetString.
            /// </summary>
            public static bool DirectMode { get; set; }

            /// <summary>
            /// Installation path labels read BusinessResources, the message properties (including
            /// the Fre- ones) read MsgResources, and the Frm- and lbl- properties read UIResources.
            /// </summary>
            public static string CiscoVPNInstallationPathLabel
            {
                get
                {
                    return DirectMode ? BusinessResources.CiscoVPNInstallationPathLabel : GetString("CiscoVPNInstallationPathLabel");
                }
            }

            public static string CitrixInstallationPathApplicationName
            {
                get
                {
                    return DirectMode ? BusinessResources.CitrixInstallationPathApplicationName : GetString("CitrixInstallationPathApplicationName");
                }
            }

            public static string CitrixInstallationPathLabel
            {
                get
                {
                    return DirectMode ? BusinessResources.CitrixInstallationPathLabel : GetString("CitrixInstallationPathLabel");
                }
            }

            public static string ClosingCiscoVPNConnection
            {
                get
                {
                    return DirectMode ? MsgResources.ClosingCiscoVPNConnection : GetString("ClosingCiscoVPNConnection");
                }
            }

            public static string ClosingSonicWallVPNConnection
            {
                get
                {
                    return DirectMode ? MsgResources.ClosingSonicWallVPNConnection : GetString("ClosingSonicWallVPNConnection");
                }
            }

            public static string ClosingVPNConnection
            {
                get
                {
                    return DirectMode ? MsgResources.ClosingVPNConnection : GetString("ClosingVPNConnection");
                }
            }

            public static string DoYouWantToQuit
            {
                get
                {
                    return DirectMode ? MsgResources.DoYouWantToQuit : GetString("DoYouWantToQuit");
                }
            }

            /// <summary>
            /// In direct mode this property reads MsgResources.UnableToFindTheApplication, whose
            /// name differs from the property's.
            /// </summary>
            public static string FreInstallationPath_UnableToFindTheApplication
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToFindTheApplication : GetString("FreInstallationPath_UnableToFindTheApplicationWithDefault");
                }
            }

            /// <summary>
            /// In direct mode this property reads
            /// MsgResources.UnableToFindTheApplicationWithDefault, without the Fre prefix.
            /// </summary>
            public static string FreInstallationPath_UnableToFindTheApplicationWithDefault
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToFindTheApplicationWithDefault : GetString("FreInstallationPath_UnableToFindTheApplicationWithDefault");
                }
            }

            public static string FrmSelectRDPDrives_DevicesThatIPlugInLater
            {
                get
                {
                    return DirectMode ? UIResources.FrmSelectRDPDrives_DevicesThatIPlugInLater : GetString("FrmSelectRDPDrives_DevicesThatIPlugInLater");
                }
            }

            public static string FrmSelectRDPDrives_DiskDrives
            {
                get
                {
                    return DirectMode ? UIResources.FrmSelectRDPDrives_DiskDrives : GetString("FrmSelectRDPDrives_DiskDrives");
                }
            }

            public static string FrmSelectRDPDrives_PlugAndPlayDevices
            {
                get
                {
                    return DirectMode ? UIResources.FrmSelectRDPDrives_PlugAndPlayDevices : GetString("FrmSelectRDPDrives_PlugAndPlayDevices");
                }
            }

            public static string HpRGSInstallationPathLabel
            {
                get
                {
                    return DirectMode ? BusinessResources.HpRGSInstallationPathLabel : GetString("HpRGSInstallationPathLabel");
                }
            }

            public static string InstallationPathApplicationsGroup
            {
                get
                {
                    return DirectMode ? BusinessResources.InstallationPathApplicationsGroup : GetString("InstallationPathApplicationsGroup");
                }
            }

            public static string MstscInstallationPathLabel
            {
                get
                {
                    return DirectMode ? BusinessResources.MstscInstallationPathLabel : GetString("MstscInstallationPathLabel");
                }
            }

            public static string NewVersionAvailable
            {
                get
                {
                    return DirectMode ? MsgResources.NewVersionAvailable : GetString("NewVersionAvailable");
                }
            }

            public static string NewVersionAvailableGetInformation
            {
                get
                {
                    return DirectMode ? MsgResources.NewVersionAvailableGetInformation : GetString("NewVersionAvailableGetInformation");
                }
            }

            public static string OpeningCiscoVPNConnection
            {
                get
                {
                    return DirectMode ? MsgResources.OpeningCiscoVPNConnection : GetString("OpeningCiscoVPNConnection");
                }
            }

            public static string OpeningSonicWallVPNConnection
            {
                get
                {
                    return DirectMode ? MsgResources.OpeningSonicWallVPNConnection : GetString("OpeningSonicWallVPNConnection");
                }
            }

            public static string OpeningVPNConnection
            {
                get
                {
                    return DirectMode ? MsgResources.OpeningVPNConnection : GetString("OpeningVPNConnection");
                }
            }


            public static string PingForVPN
            {
                get
                {
                    return DirectMode ? MsgResources.PingForVPN : GetString("PingForVPN");
                }
            }

            public static string RealVNCInstallationPathLabel
            {
                get
                {
                    return DirectMode ? BusinessResources.RealVNCInstallationPathLabel : GetString("RealVNCInstallationPathLabel");
                }
            }

            public static string RealVNCPlusInstallationPathLabel
            {
                get
                {
                    return DirectMode ? BusinessResources.RealVNCPlusInstallationPathLabel : GetString("RealVNCPlusInstallationPathLabel");
                }
            }

            public static string SonicWallVPNInstallationPathLabel
            {
                get
                {
                    return DirectMode ? BusinessResources.SonicWallVPNInstallationPathLabel : GetString("SonicWallVPNInstallationPathLabel");
                }
            }

            public static string TightVNCInstallationPathLabel
            {
                get
                {
                    return DirectMode ? BusinessResources.TightVNCInstallationPathLabel : GetString("TightVNCInstallationPathLabel");
                }
            }

            public static string UltraVNCInstallationPathLabel
            {
                get
                {
                    return DirectMode ? BusinessResources.UltraVNCInstallationPathLabel : GetString("UltraVNCInstallationPathLabel");
                }
            }

            public static string UnableToConnectCiscoVPN
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToConnectCiscoVPN : GetString("UnableToConnectCiscoVPN");
                }
            }

            public static string UnableToConnectCiscoVPNProfileNotSpecified
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToConnectCiscoVPNProfileNotSpecified : GetString("UnableToConnectCiscoVPNProfileNotSpecified");
                }
            }

            public static string UnableToConnectCiscoVPNWithArguments
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToConnectCiscoVPNWithArguments : GetString("UnableToConnectCiscoVPNWithArguments");
                }
            }

            public static string UnableToConnectSonicWallVPN
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToConnectSonicWallVPN : GetString("UnableToConnectSonicWallVPN");
                }
            }

            public static string UnableToConnectSonicWallVPNMissingProfileParameter
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToConnectSonicWallVPNMissingProfileParameter : GetString("UnableToConnectSonicWallVPNMissingProfileParameter");
                }
            }

            public static string UnableToConnectVPNWithParameter
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToConnectVPNWithParameter : GetString("UnableToConnectVPNWithParameter");
                }
            }

            public static string UnableToDisconnectCiscoVPN
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToDisconnectCiscoVPN : GetString("UnableToDisconnectCiscoVPN");
                }
            }

            public static string UnableToDisconnectSonicWallVPN
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToDisconnectSonicWallVPN : GetString("UnableToDisconnectSonicWallVPN");
                }
            }

            public static string UnableToDisconnectVPNWithRasdial
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToDisconnectVPNWithRasdial : GetString("UnableToDisconnectVPNWithRasdial");
                }
            }

            public static string UnableToFindTheDownloadedSetup
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToFindTheDownloadedSetup : GetString("UnableToFindTheDownloadedSetup");
                }
            }

            public static string UnableToFindThePath
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToFindThePath : GetString("UnableToFindThePath");
                }
            }

            public static string UnableToOpenCommunicationSessionContinue
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToOpenCommunicationSessionContinue : GetString("UnableToOpenCommunicationSessionContinue");
                }
            }

            public static string UnableToOpenVPNContinue
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToOpenVPNContinue : GetString("UnableToOpenVPNContinue");
                }
            }

            public static string UnableToUpdateOtherInstanceRunning
            {
                get
                {
                    return DirectMode ? MsgResources.UnableToUpdateOtherInstanceRunning : GetString("UnableToUpdateOtherInstanceRunning");
                }
            }

            public static string VersionIsUpToDate
            {
                get
                {
                    return DirectMode ? MsgResources.VersionIsUpToDate : GetString("VersionIsUpToDate");
                }
            }

            public static string VersionIsUpToDateMoreDownload
            {
                get
                {
                    return DirectMode ? MsgResources.VersionIsUpToDateMoreDownload : GetString("VersionIsUpToDateMoreDownload");
                }
            }

            /// <summary>
            /// In direct mode, the lbl properties read the UIResources member of the same name.
            /// </summary>
            public static string lblApplicationIsReady
            {
                get
                {
                    return DirectMode ? UIResources.lblApplicationIsReady : GetString("lblApplicationIsReady");
                }
            }

            public static string lblDownloadingXKbOfYKb
            {
                get
                {
                    return DirectMode ? UIResources.lblDownloadingXKbOfYKb : GetString("lblDownloadingXKbOfYKb");
                }
            }

            public static string lblPleaseDontSpecifyExecutableName
            {
                get
                {
                    return DirectMode ? UIResources.lblPleaseDontSpecifyExecutableName : GetString("lblPleaseDontSpecifyExecutableName");
                }
            }

            public static string lblUnableToFindApplication
            {
                get
                {
                    return DirectMode ? UIResources.lblUnableToFindApplication : GetString("lblUnableToFindApplication");
                }
            }

            public static string lblUnableToFindApplicationWithDefaultConfiguration
            {
                get
                {
                    return DirectMode ? UIResources.lblUnableToFindApplicationWithDefaultConfiguration : GetString("lblUnableToFindApplicationWithDefaultConfiguration");
                }
            }

            /// <summary>
            /// Both branches return Source.GetTranslation(name). On a development computer, when a
            /// ForceOverride is set and has no entry for the key, a resx data element is also built
            /// from that translation, with ampersands escaped as "&amp;amp;".
            /// </summary>
            private static string GetString(string name)
            {
                if (LocalizationManager.Source.ForceOverride != null && SystemManager.IsDevelopmentComputer && string.IsNullOrEmpty(LocalizationManager.Source.ForceOverride.GetString(name)))
                {
                    string eng = LocalizationManager.Source.GetTranslation(name);
                    string res = string.Format("  <data name=\"{0}\" xml:space=\"preserve\"> <value>{1}</value> </data>",name, eng.Replace("&", "&amp;"));
                    return eng;
                }
                else
                    return LocalizationManager.Source.GetTranslation(name);
            }
        }
    }
}
