/*
 * Shows language, theme and password-mask preferences. The constructor fills the language and
 * theme stores and preselects the current entries. It then runs both change handlers so the notice
 * labels match the initial selection. Each notice appears when the selection differs from what was
 * in effect when the page opened. Save writes the selected culture name, theme and mask state.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Client.Interfaces;
using Gtk;

namespace Client.Views.Preferences.UserInterfacePreferences
{
    public class UserInterfaceUserInterfacePreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly Label txtThemeChanges;
        [Builder.Object] private readonly Label txtLanguageChanges;
        [Builder.Object] private readonly ComboBox cbLanguages;
        [Builder.Object] private readonly ComboBox cbTheme;
        [Builder.Object] private readonly CheckButton chkMaskThePassword;
        [Builder.Object] private readonly ListStore languageStore;
        [Builder.Object] private readonly ListStore themeStore;
        
        /// <summary>
        /// Theme at load time; if no theme matches the stored option it keeps the enum's default
        /// value.
        /// </summary>
        private LinuxUITheme initialLinuxTheme;
        
        public UserInterfaceUserInterfacePreferencesView() 
            : this(BuilderHelper.CreateBuilder())
        { }
        
        private UserInterfaceUserInterfacePreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(UserInterfaceUserInterfacePreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "userInterface";
            Title = UIResources.butUserInterface;

            foreach (var languageInfo in LocalizationManager.LanguageInfos)
            {
                // Column 0 holds the display text and column 1 the LanguageInfo; without a store
                // the iter falls back to TreeIter.Zero.
                var iter = languageStore?.AppendValues(languageInfo.ToString(), languageInfo) ?? TreeIter.Zero;
                if (languageInfo.CultureName == LocalizationManager.CurrentLanguage)
                    cbLanguages.SetActiveIter(iter);
            }
            
            // Each theme is appended with its localized text in column 0 and its enum value in
            // column 1, and the stored theme becomes the active row.
            EnumHelper.EachLocalizedValue<LinuxUITheme>((theme, value) =>
            {
                var iter = themeStore.AppendValues(value, theme);

                if (theme != OptionManager.Options.LinuxTheme)
                    return;
                
                cbTheme.SetActiveIter(iter);
                initialLinuxTheme = OptionManager.Options.LinuxTheme;
            });

            // Called with null arguments because neither handler reads sender or args; this sets
            // the notice labels for the initial selection.
            OnLanguageChange(null, null);
            OnThemeChange(null, null);

            chkMaskThePassword.Active = OptionManager.Options.SaveViewPasswordMaskPasswordState;
        }

        public bool Save()
        {
            if (cbLanguages.GetActiveIter(out var iter))
            {
                // Only the culture name of the chosen LanguageInfo is stored.
                var languageInfo = (LocalizationManager.LanguageInfo) languageStore.GetValue(iter, 1);
                OptionManager.Options.CurrentLanguage = languageInfo.CultureName;
            }

            if (cbTheme.GetActiveIter(out var iterTheme))
            {
                OptionManager.Options.LinuxTheme = (LinuxUITheme) themeStore.GetValue(iterTheme, 1);
            }

            OptionManager.Options.SaveViewPasswordMaskPasswordState = chkMaskThePassword.Active;

            return true;
        }

        private void OnThemeChange(object sender, EventArgs args)
        {
            if (cbTheme.GetActiveIter(out var iter))
            {
                // The theme notice shows only when the selected theme differs from the one
                // captured at load.
                txtThemeChanges.Visible = initialLinuxTheme != (LinuxUITheme) themeStore.GetValue(iter, 1); 
            }
        }

        private void OnLanguageChange(object sender, EventArgs args)
        {
            if (cbLanguages.GetActiveIter(out var iter))
            {
                var languageInfo = (LocalizationManager.LanguageInfo) languageStore.GetValue(iter, 1);
                
                // Both sides are compared as CultureInfo names, so the notice depends on the
                // culture in effect at startup rather than on the stored language option.
                txtLanguageChanges.Visible = LocalizationManager.CreateCultureInfo(
                    languageInfo.CultureName).Name != LocalizationManager.InitialCultureInfo.Name;
            }
        }
    }
}
