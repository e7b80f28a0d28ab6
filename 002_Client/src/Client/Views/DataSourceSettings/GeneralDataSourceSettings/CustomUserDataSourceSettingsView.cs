/*
 * Edits the password rules for custom users of a data source: the complexity mode, the saved
 * template used, the five minimum character counts and the PasswordPwnedUsage choice. The
 * constructor loads the stored settings into the combo boxes and constraint widgets.
 * SetControlStates then sets visibility and sensitivity and refreshes the counts shown for the
 * chosen mode. OnChanged reruns SetControlStates on each change. Save reads the widgets back
 * through the Current* properties, turns the mode into a template ID plus five counts, and writes
 * them with DataSourceManager.SaveDataSourceSettings.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using static Client.Helpers.BuilderHelper;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.DataSourceSettings.GeneralDataSourceSettings
{
    public class CustomUserDataSourceSettingsView : Frame, ISettingPage
    {
        /// <summary>
        /// Editable only when the mode is AdvancedCustomConstraints; see SetControlStates.
        /// </summary>
        [UI] readonly Grid gridConstraints = default;
        /// <summary>
        /// Each check button gates its matching spin button (length, lowercase, uppercase, numeric,
        /// symbols). Save uses a spin value only while its check is active, and SetControlStates
        /// makes that spin sensitive only then.
        /// </summary>
        [UI] readonly CheckButton chkMinimumLength = default, 
            chkMinimumLowercaseCharacters = default, 
            chkMinimumUppercaseCharacters = default, 
            chkMinimumNumericCharacters = default,
            chkMinimumSymbols = default;

        [UI] readonly SpinButton sbMinimumLength = default, 
            sbMinimumLowercase = default, 
            sbMinimumUppercase = default, 
            sbMinimumNumeric = default, 
            sbMinimumSymbol = default;

        /// <summary>
        /// cbComplexity holds the mode, cbComplexityList holds the templates and
        /// cbCustomUserPasswordPwnedUsage holds the pwned handling. Each value is read from column
        /// COMBOBOX_COLUMN_VALUE of the active row.
        /// </summary>
        [UI] readonly ComboBox cbComplexity = default, 
            cbComplexityList = default, 
            cbCustomUserPasswordPwnedUsage = default;

        private readonly BaseConnectionDataSource dataSource;
        private bool useLegacySecurity;
        /// <summary>
        /// LoadPasswordTemplates appends rows as (Name, config), so column 0 is the display name
        /// and column 1 is the value object.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;

        public CustomUserDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, CreateBuilder())
        {
        }

        /// <summary>
        /// dataSource must be assigned before LoadSettings, which reads it. LoadSettings must fill
        /// the combos before SetControlStates reads the selected mode.
        /// </summary>
        private CustomUserDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();

            this.dataSource = dataSource;
            LoadSettings();
            SetControlStates();
        }

        /// <summary>
        /// Unboxes the enum stored in column 1 of the active row. With no row active it reports
        /// None, so SetControlStates and Save treat an empty selection as no constraints.
        /// </summary>
        private PasswordComplexityTemplateUsage CurrentComplexity
        {
            get
            {
                TreeIter iter;
                
                if (cbComplexity.GetActiveIter(out iter))
                {
                    return (PasswordComplexityTemplateUsage) cbComplexity.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return PasswordComplexityTemplateUsage.None;
            }
        }

        /// <summary>
        /// Uses an as-cast, so an unselected combo, or a row whose value is not a
        /// PasswordConfiguration, yields null.
        /// </summary>
        private PasswordConfiguration CurrentComplexityList
        {
            get
            {
                TreeIter iter;
                
                if (cbComplexityList.GetActiveIter(out iter))
                {
                    return cbComplexityList.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as PasswordConfiguration;
                }

                return null;
            }
        }

        /// <summary>
        /// Falls back to LocalStore when no row is active, and Save then stores that value.
        /// </summary>
        private PasswordPwnedUsage CurrentCustomUserPasswordPwnedUsage
        {
            get
            {
                TreeIter iter;
                
                if (cbCustomUserPasswordPwnedUsage.GetActiveIter(out iter))
                {
                    return (PasswordPwnedUsage) cbCustomUserPasswordPwnedUsage.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return PasswordPwnedUsage.LocalStore;
            }
        }

        public bool Save()
        {
            // Edits are made on the Clone() result, which is then passed to
            // SaveDataSourceSettings; the object from GetDataSourceSettings is not assigned here.
            var settings = dataSource.GetDataSourceSettings().Clone();

            settings.CustomUserPasswordPwnedUsage = CurrentCustomUserPasswordPwnedUsage;
            settings.CustomUserPasswordTemplateUsage = CurrentComplexity;

            // Each of the four cases writes the template ID and all five counts, so no values from
            // a previous mode are kept. Any enum value outside these cases leaves them as cloned.
            switch (CurrentComplexity)
            {
                case PasswordComplexityTemplateUsage.PasswordConfigurationTemplates:
                    // With no template selected the ID becomes an empty string. The counts are
                    // zeroed because the template supplies the rules.
                    settings.CustomUserPasswordTemplateID = CurrentComplexityList?.ID ?? string.Empty;
                    settings.CustomUserPasswordMinimumLength = 0;
                    settings.CustomUserPasswordMinimumLowercase = 0;
                    settings.CustomUserPasswordMinimumUppercase = 0;
                    settings.CustomUserPasswordMinimumNumeric = 0;
                    settings.CustomUserPasswordMinimumSymbols = 0;
                    break;
                case PasswordComplexityTemplateUsage.AdvancedCustomConstraints:
                    settings.CustomUserPasswordTemplateID = string.Empty;
                    // A count is kept only while its check is on, and the int cast truncates the
                    // spin value. Example: length checked at 12 with the rest unchecked saves 12,
                    // 0, 0, 0, 0.
                    settings.CustomUserPasswordMinimumLength = chkMinimumLength.Active ? (int)sbMinimumLength.Value : 0;
                    settings.CustomUserPasswordMinimumLowercase = chkMinimumLowercaseCharacters.Active ? (int)sbMinimumLowercase.Value : 0;
                    settings.CustomUserPasswordMinimumUppercase = chkMinimumUppercaseCharacters.Active ? (int)sbMinimumUppercase.Value : 0;
                    settings.CustomUserPasswordMinimumNumeric = chkMinimumNumericCharacters.Active ? (int)sbMinimumNumeric.Value : 0;
                    settings.CustomUserPasswordMinimumSymbols = chkMinimumSymbols.Active ? (int)sbMinimumSymbol.Value : 0;
                    break;
                case PasswordComplexityTemplateUsage.SystemMinimumComplexity:
                    settings.CustomUserPasswordTemplateID = string.Empty;
                    // Fixed values that match what LoadCustomUserPasswordComplexity shows for this
                    // mode: length 8 and one of each character class.
                    settings.CustomUserPasswordMinimumLength = 8;
                    settings.CustomUserPasswordMinimumLowercase = 1;
                    settings.CustomUserPasswordMinimumUppercase = 1;
                    settings.CustomUserPasswordMinimumNumeric = 1;
                    settings.CustomUserPasswordMinimumSymbols = 1;
                    break;
                case PasswordComplexityTemplateUsage.None:
                    settings.CustomUserPasswordTemplateID = string.Empty;
                    settings.CustomUserPasswordMinimumLength = 0;
                    settings.CustomUserPasswordMinimumLowercase = 0;
                    settings.CustomUserPasswordMinimumUppercase = 0;
                    settings.CustomUserPasswordMinimumNumeric = 0;
                    settings.CustomUserPasswordMinimumSymbols = 0;
                    break;
            }

            DataSourceManager.SaveDataSourceSettings(dataSource, settings);
            // Reports true once the settings are handed to SaveDataSourceSettings.
            return true;
        }

        /// <summary>
        /// Fills the check and spin buttons with the counts the current mode implies, as a preview
        /// inside the insensitive grid. In AdvancedCustomConstraints mode the widgets are left as
        /// they are.
        /// </summary>
        private void LoadCustomUserPasswordComplexity()
        {
            var complexity = CurrentComplexity;

            switch (complexity)
            {
                case PasswordComplexityTemplateUsage.PasswordConfigurationTemplates:
                    var template = CurrentComplexityList;

                    // No template selected: every check is cleared and every spin set to zero, so
                    // no counts from another template remain on screen.
                    if (template == null)
                    {
                        chkMinimumLength.Active = false;
                        chkMinimumLowercaseCharacters.Active = false;
                        chkMinimumUppercaseCharacters.Active = false;
                        chkMinimumNumericCharacters.Active = false;
                        chkMinimumSymbols.Active = false;

                        sbMinimumLength.Value = 0;
                        sbMinimumLowercase.Value = 0;
                        sbMinimumUppercase.Value = 0;
                        sbMinimumNumeric.Value = 0;
                        sbMinimumSymbol.Value = 0;

                        return;
                    }

                    // Length, lowercase, uppercase and digits come straight from the template, but
                    // the symbol count comes from ToComplexity(). Each check is on only when its
                    // count is above zero; for example, LowerCaseMin 2 turns the lowercase check
                    // on with value 2.
                    var namedComplexity = template.ToComplexity();
                    chkMinimumLength.Active = template.Length > 0;
                    sbMinimumLength.Value = template.Length;

                    chkMinimumLowercaseCharacters.Active = template.LowerCaseMin > 0;
                    sbMinimumLowercase.Value = template.LowerCaseMin;

                    chkMinimumUppercaseCharacters.Active = template.UpperCaseMin > 0;
                    sbMinimumUppercase.Value = template.UpperCaseMin;

                    chkMinimumNumericCharacters.Active = template.DigitsMin > 0;
                    sbMinimumNumeric.Value = template.DigitsMin;

                    chkMinimumSymbols.Active = namedComplexity.MinimumSymbolCount > 0;
                    sbMinimumSymbol.Value = namedComplexity.MinimumSymbolCount;
                    break;
                case PasswordComplexityTemplateUsage.SystemMinimumComplexity:
                    chkMinimumLength.Active = true;
                    chkMinimumLowercaseCharacters.Active = true;
                    chkMinimumUppercaseCharacters.Active = true;
                    chkMinimumNumericCharacters.Active = true;
                    chkMinimumSymbols.Active = true;

                    sbMinimumLength.Value = 8;
                    sbMinimumLowercase.Value = 1;
                    sbMinimumUppercase.Value = 1;
                    sbMinimumNumeric.Value = 1;
                    sbMinimumSymbol.Value = 1;
                    break;
                case PasswordComplexityTemplateUsage.None:
                    chkMinimumLength.Active = false;
                    chkMinimumLowercaseCharacters.Active = false;
                    chkMinimumUppercaseCharacters.Active = false;
                    chkMinimumNumericCharacters.Active = false;
                    chkMinimumSymbols.Active = false;

                    sbMinimumLength.Value = 0;
                    sbMinimumLowercase.Value = 0;
                    sbMinimumUppercase.Value = 0;
                    sbMinimumNumeric.Value = 0;
                    sbMinimumSymbol.Value = 0;
                    break;
                // Advanced mode keeps whatever the widgets currently show, so counts the user
                // entered or LoadSettings restored are not overwritten.
                case PasswordComplexityTemplateUsage.AdvancedCustomConstraints:
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the template combo's rows from the settings, sorted by Name. It returns without
        /// change if the combo's model is not a ListStore.
        /// </summary>
        private void LoadPasswordTemplates(Daldevel.RemoteDesktopManager.Business.DataSourceSettings dataSourceSettings)
        {
            var listStore = cbComplexityList.Model as ListStore;
            if (listStore == null)
            {
                return;
            }

            listStore.Clear();

            var configurations = new List<PasswordConfiguration>();
            // AddRange needs PasswordConfigurationTemplates to be non-null.
            configurations.AddRange(dataSourceSettings.PasswordConfigurationTemplates);

            foreach (var config in configurations.OrderBy(o => o.Name))
            {
                // Each row is (display name, object); CurrentComplexityList and LoadSettings read
                // the object back from column COMBOBOX_COLUMN_VALUE.
                listStore.AppendValues(config.Name, config);
            }
        }

        private void LoadSettings()
        {
            var settings = dataSource.GetDataSourceSettings();

            // Templates are loaded first so that the row search in the template case below can
            // find them.
            LoadPasswordTemplates(settings);

            cbComplexity.PopulateLocalized<PasswordComplexityTemplateUsage>(value => value == settings.CustomUserPasswordTemplateUsage, PasswordComplexityTemplateUsage.Default, PasswordComplexityTemplateUsage.Inherited, PasswordComplexityTemplateUsage.Legacy);
            cbCustomUserPasswordPwnedUsage.PopulateLocalized<PasswordPwnedUsage>(value => value == settings.CustomUserPasswordPwnedUsage, 
                PasswordPwnedUsage.None, PasswordPwnedUsage.BlockFormSubmission, PasswordPwnedUsage.Warning);

            switch (settings.CustomUserPasswordTemplateUsage)
            {
                case PasswordComplexityTemplateUsage.PasswordConfigurationTemplates:
                    // If the stored ID matches no template, no row is activated and
                    // CurrentComplexityList stays null, so a later Save writes an empty ID.
                    var selectedTemplate = settings.PasswordConfigurationTemplates.FirstOrDefault(x => x.ID == settings.CustomUserPasswordTemplateID);
                        if (selectedTemplate != null)
                    {
                        // Walks the rows until it finds the matching ID; returning true stops
                        // Foreach at the first match.
                        cbComplexityList.Model.Foreach((model, path, iter) =>
                        {
                            var passwordConfiguration = cbComplexityList.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as PasswordConfiguration;
                            if (selectedTemplate.ID == passwordConfiguration?.ID)
                            {
                                cbComplexityList.SetActiveIter(iter);
                                return true;
                            }

                            return false;
                        });
                    }
                    break;
                case PasswordComplexityTemplateUsage.AdvancedCustomConstraints:
                    // Only this mode restores counts from storage; the other modes get theirs from
                    // LoadCustomUserPasswordComplexity when SetControlStates runs. A stored count
                    // of 0 leaves its check off and its spin at 0.
                    chkMinimumLength.Active = settings.CustomUserPasswordMinimumLength > 0;
                    sbMinimumLength.Value = settings.CustomUserPasswordMinimumLength;

                    chkMinimumLowercaseCharacters.Active = settings.CustomUserPasswordMinimumLowercase > 0;
                    sbMinimumLowercase.Value = settings.CustomUserPasswordMinimumLowercase;

                    chkMinimumUppercaseCharacters.Active = settings.CustomUserPasswordMinimumUppercase > 0;
                    sbMinimumUppercase.Value = settings.CustomUserPasswordMinimumUppercase;

                    chkMinimumSymbols.Active = settings.CustomUserPasswordMinimumSymbols > 0;
                    sbMinimumSymbol.Value = settings.CustomUserPasswordMinimumSymbols;

                    chkMinimumNumericCharacters.Active = settings.CustomUserPasswordMinimumNumeric > 0;
                    sbMinimumNumeric.Value = settings.CustomUserPasswordMinimumNumeric;
                    break;
            }
        }

        /// <summary>
        /// Recomputes widget states from the current selections. The template list is visible only
        /// in template mode, the constraint grid is editable only in advanced mode, and each spin
        /// is editable only while its check is on.
        /// </summary>
        private void SetControlStates()
        {
            var advancedEnabled = CurrentComplexity == PasswordComplexityTemplateUsage.AdvancedCustomConstraints;
            var templateEnabled = CurrentComplexity == PasswordComplexityTemplateUsage.PasswordConfigurationTemplates;

            cbComplexityList.Visible = templateEnabled;
            gridConstraints.Sensitive = advancedEnabled;

            // Sensitivity follows the checks as they are at this point; the
            // LoadCustomUserPasswordComplexity call below may change the checks afterwards.
            sbMinimumLength.Sensitive = chkMinimumLength.Active;
            sbMinimumLowercase.Sensitive = chkMinimumLowercaseCharacters.Active;
            sbMinimumUppercase.Sensitive = chkMinimumUppercaseCharacters.Active;
            sbMinimumNumeric.Sensitive = chkMinimumNumericCharacters.Active;
            sbMinimumSymbol.Sensitive = chkMinimumSymbols.Active;
            
            // Runs last so the counts shown follow the newly selected mode or template.
            LoadCustomUserPasswordComplexity();
        }

        /// <summary>
        /// Change handler that reruns SetControlStates, so visibility, sensitivity and the preview
        /// counts follow each change.
        /// </summary>
        private void OnChanged(object sender, System.EventArgs args)
        {
            SetControlStates();
        }
    }
}
