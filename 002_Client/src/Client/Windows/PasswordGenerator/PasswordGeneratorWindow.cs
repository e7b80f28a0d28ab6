/*
 * A modal GTK dialog for generating passwords. The user picks a generator mode or a saved
 * template, previews up to 30 generated passwords, and sees the phonetic form and strength of the
 * highlighted one. Templates can be created and stored either in local options or in the data
 * source settings, and can be deleted. The window keeps one PasswordConfiguration per mode in
 * memory, and the template combobox's row 0 stands for that per-mode default. When the mode or
 * template changes, the on-screen controls are first saved into the previous mode's configuration,
 * and then the mode-specific view in boxGeneratorModeView is rebuilt. Generation reads the
 * controls into a temporary configuration, and the Select button responds Accept so that
 * SelectedPassword can be read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using Client.Controls;
using Client.Helpers;
using Client.Views.Controls;
using Client.Views.PasswordGenerator;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using GUI = Daldevel.RemoteDesktopManager.Properties.UIResources;
using BusinessResources = Daldevel.RemoteDesktopManager.Properties.BusinessResources;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using Extensions = Daldevel.RemoteDesktopManager.Extensions;

namespace Client.Windows.PasswordGenerator
{
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor", Justification = "Disabled to avoid an explosion of warning messages.")]
    public class PasswordGeneratorWindow : BaseModalDialog
    {
        #region Variables

        /// <summary>
        /// Number of generation attempts per preview; empty or forbidden results are dropped
        /// without a retry, so the list can show fewer rows.
        /// </summary>
        private const int MAX_PREVIEW_PASSWORDS = 30;

#pragma warning disable 649
        [Builder.Object] private readonly Box boxGeneratorModeView;
        [Builder.Object] private readonly Button butAddTemplate;
        [Builder.Object] private readonly Button butRemoveTemplate;
        [Builder.Object] private readonly Button butSelect;
        [Builder.Object] private readonly ComboBox cbMode;
        [Builder.Object] private readonly ComboBox cbTemplate;
        [Builder.Object] private readonly Image imgPasswordGen;
        [Builder.Object] private readonly Image imgAddTemplate;
        [Builder.Object] private readonly Image imgRemoveTemplate;
        /// <summary>
        /// Column 0 holds the localized label and column 1 the PasswordGeneratorMode value, which
        /// SelectedPasswordGeneratorMode and SavePreviousDefaultPasswordConfiguration read back.
        /// </summary>
        [Builder.Object] private readonly TreeStore modeStore;
        [Builder.Object] private readonly TreeStore passwordStore;
        [Builder.Object] private readonly TreeView passwordTreeView;
        /// <summary>
        /// Column 0 holds the display name and column 1 the PasswordConfiguration; FillTemplateList
        /// always appends the default entry first, so index 0 means "Default".
        /// </summary>
        [Builder.Object] private readonly TreeStore templateStore;
        [Builder.Object] private readonly TextView txtViewKeyWords;
#pragma warning restore 649

        /// <summary>
        /// Computed once when the window is built. It offers the shared/local choice in
        /// OnAddTemplate, enables Add together with CanEditLocal, and allows removal of shared
        /// templates.
        /// </summary>
        private readonly bool hasDataSourceAccess = 
            (DataSourceService.DataSource != null) && (DataSourceService.DataSource.Security != null) && DataSourceService.DataSource.Security.IsSupported && !OfflineManager.IsOffline
            && DataSourceService.DataSource.IsDataSourceSettingsSupported
            && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.AccessDataSourceSettings);

        /// <summary>
        /// Complexity supplied by the caller; when it is non-null, FillTemplateList adds a
        /// "Password Complexity" template at index 1 built from it.
        /// </summary>
        private readonly PasswordComplexity complexity;
        /// <summary>
        /// One configuration per mode, all created empty in the constructor and kept in memory for
        /// the life of the window; row 0 of the template list resolves to the entry for the active
        /// mode.
        /// </summary>
        private readonly Dictionary<PasswordGeneratorMode, PasswordConfiguration> defaultPasswordConfigurations;
        private readonly PasswordStrengthEntry passwordStrengthEntry;
        private readonly bool isPasswordComplexityFromConnection;
        /// <summary>
        /// The mode-specific widget currently inside boxGeneratorModeView; it is null for modes
        /// without a view (such as ServerPasswordChange), in which case saving writes only the
        /// Mode.
        /// </summary>
        private PasswordGeneratorModeView currentModeView;
        /// <summary>
        /// The mode whose controls are on screen before a change;
        /// SavePreviousDefaultPasswordConfiguration saves into its configuration and then moves it
        /// to the newly selected mode.
        /// </summary>
        private PasswordGeneratorMode previousPasswordGeneratorMode;
        /// <summary>
        /// True while a non-default template row is active; it stops per-mode defaults from being
        /// overwritten and disables mode editing.
        /// </summary>
        private bool isTemplate;

        #endregion

        public PasswordGeneratorWindow(bool withSelectButton, PasswordComplexity complexity) : this(withSelectButton, complexity, BuilderHelper.CreateBuilder())
        {
        }

        private PasswordGeneratorWindow(bool withSelectButton, PasswordComplexity complexity, Builder builder) : base(builder.GetRawOwnedObject(nameof(PasswordGeneratorWindow)))
        {
            // Must run before any field is touched, since every Builder.Object field is null until
            // Autoconnect binds it.
            builder.Autoconnect(this);
            this.Translate();

            this.passwordStrengthEntry = new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"));
            this.complexity = complexity;
            // Remembered separately so later checks do not depend on the complexity object itself.
            this.isPasswordComplexityFromConnection = complexity != null;
            this.imgPasswordGen.Pixbuf = (Pixbuf)ImageResources.RibbonPasswordGeneratorLarge;
            this.imgAddTemplate.Pixbuf = (Pixbuf)ImageResources.RibbonAddSmall;
            this.imgRemoveTemplate.Pixbuf = (Pixbuf)ImageResources.RibbonTrashSmall;
            this.butSelect.Visible = withSelectButton;
            this.previousPasswordGeneratorMode = PasswordGeneratorMode.Default;
            this.isTemplate = false;
            
            this.defaultPasswordConfigurations = new Dictionary<PasswordGeneratorMode, PasswordConfiguration>();
            // Each localized enum value gets a combobox row and a fresh configuration; only the
            // Default row is made active.
            EnumHelper.EachLocalizedValue<PasswordGeneratorMode>((mode, value) =>
            {
                this.defaultPasswordConfigurations.Add(mode, new PasswordConfiguration());
                TreeIter iter = this.modeStore.AppendValues(value, mode);

                if (mode == PasswordGeneratorMode.Default)
                {
                    this.cbMode.SetActiveIter(iter);
                }
            });

            // Runs after the dictionary is filled because row 0 stores
            // SelectedDefaultPasswordConfiguration, which looks up the active mode in it.
            this.FillTemplateList();
            
            // 0 is the default template.
            // If the default password template is mandated in our settings, we attempt to display the
            // "Password Complexity" template, which should have the settings enforced by the password policy.
            this.cbTemplate.Active = isPasswordComplexityFromConnection ? 1 : 0;
            // Order matters: ForceDefaultPasswordTemplate inspects the template chosen on the
            // previous line, so the combobox is locked only when that row is the enforced data
            // source default.
            this.cbTemplate.Sensitive = !ForceDefaultPasswordTemplate;
        }

        #region Properties

        /// <summary>
        /// Returns the text in column 0 of the highlighted preview row, or null when no row is
        /// selected.
        /// </summary>
        public string SelectedPassword
        {
            get
            {
                if (this.passwordTreeView.Selection.GetSelected(out var model, out var iter))
                {
                    return model.GetValue(iter, 0).ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// The getter falls back to the enum's default value when no row is active. The setter
        /// scans the rows in order and activates the first match, leaving the selection unchanged
        /// if none matches.
        /// </summary>
        private PasswordGeneratorMode SelectedPasswordGeneratorMode
        {
            get
            {
                if (this.cbMode.GetActiveIter(out var iter))
                {
                    return (PasswordGeneratorMode)this.modeStore.GetValue(iter, 1);
                }

                return default;
            }
            set
            {
                if (this.modeStore.GetIterFirst(out TreeIter iter))
                {
                    do
                    {
                        if ((PasswordGeneratorMode)this.modeStore.GetValue(iter, 1) == value)
                        {
                            this.cbMode.SetActiveIter(iter);
                            return;
                        }

                    }
                    while (this.modeStore.IterNext(ref iter));
                }
            }
        }

        /// <summary>
        /// Per-mode configuration for the active mode; null only if that mode has no dictionary
        /// entry.
        /// </summary>
        private PasswordConfiguration SelectedDefaultPasswordConfiguration
        {
            get
            {
                if (this.defaultPasswordConfigurations.TryGetValue(this.SelectedPasswordGeneratorMode, out PasswordConfiguration currentConfiguration))
                {
                    return currentConfiguration;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns null for row 0 on purpose, so that the default entry is resolved through the
        /// dictionary rather than from the object stored in the row.
        /// </summary>
        private PasswordConfiguration SelectedTemplatePasswordConfiguration
        {
            get
            {
                if (this.cbTemplate.GetActiveIter(out var iter) && this.cbTemplate.Active != 0)
                {
                    return (PasswordConfiguration)this.templateStore.GetValue(iter, 1);
                }
                
                return null;
            }
        }

        /// <summary>
        /// An active template takes precedence; otherwise the per-mode default for the current mode
        /// is used.
        /// </summary>
        private PasswordConfiguration SelectedPasswordConfiguration => this.SelectedTemplatePasswordConfiguration ?? this.SelectedDefaultPasswordConfiguration;

        /// <summary>
        /// True only when all four conditions hold: the policy flag is set, the policy's default
        /// template ID exists among the data source templates, the active template is that one, and
        /// the complexity came from the connection. Without a connection complexity, the result is
        /// always false.
        /// </summary>
        private bool ForceDefaultPasswordTemplate
        {
            get
            {
                DataSourceSettings settings = EngineCurrencyManager.CurrentUIEngine.DataSourceSettings;
                bool defaultTemplateAsTemplate = settings.PasswordConfigurationTemplates.Any(t => t.ID == settings.DefaultPasswordTemplate);
                bool selectedPasswordConfiguration = this.SelectedTemplatePasswordConfiguration != null && settings.DefaultPasswordTemplate == this.SelectedTemplatePasswordConfiguration.ID;

                return settings.ForceDefaultPasswordTemplate && defaultTemplateAsTemplate && selectedPasswordConfiguration && this.isPasswordComplexityFromConnection;
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Validates against the per-mode default, chooses a storage location, asks for a name and
        /// stores a new configuration built from the controls. The name check compares only local
        /// option templates.
        /// </summary>
        private void OnAddTemplate(object sender, EventArgs args)
        {
            this.SavePasswordConfigurationFromControls(this.SelectedDefaultPasswordConfiguration);

            // The required-characters rule is enforced here only in PasswordGenerator mode; for
            // example, RequiredChars 5 with Length 4 is rejected.
            if (this.SelectedDefaultPasswordConfiguration.RequiredChars > this.SelectedDefaultPasswordConfiguration.Length && this.SelectedDefaultPasswordConfiguration.Mode == PasswordGeneratorMode.PasswordGenerator)
            {
                UIManager.ShowErrorMessage(MsgResources.PasswordLengthMustBeEqualOrGreaterThanTheAmountOfRequiredCharacters);
                return;
            }

            // Outside the enterprise edition, or without data source access, a new template is
            // always saved locally.
            var isLocalSource = true;

            //go with default behavior, user can pick source when creating connections
            if (RegistrationService.IsEnterpriseEdition && this.hasDataSourceAccess)
            {
                if (PasswordTemplateManager.CanEditLocal)
                {
                    // Yes maps to a local template, No to a shared one, and Cancel aborts before
                    // the name prompt.
                    var answer = UIManager.ShowYesNoCancelMessage(null, MsgResources.DoYouWantToCreateASharedOrLocalTemplate,
                        MsgResources.CreateALocalTemplate,
                        MsgResources.CreateASharedTemplate,
                        GUI.butCancel);

                    if (answer == System.Windows.Forms.DialogResult.Cancel) return;

                    isLocalSource = answer == System.Windows.Forms.DialogResult.Yes;
                }
                else
                {
                    // When local editing is not allowed, the template can only be shared.
                    isLocalSource = false;
                }
            }

            PasswordGeneratorSaveTemplateWindow templateWindow = new PasswordGeneratorSaveTemplateWindow();

            if (templateWindow.Run() == (int)ResponseType.Ok)
            {
                // Verify that there is no configuration set with the same name
                if (OptionManager.Options.PasswordConfigurationTemplates.Any(passwordConfigurationTemplate => passwordConfigurationTemplate.Name == templateWindow.Value))
                {
                    UIManager.ShowErrorMessage(MsgResources.DuplicateTemplateName);
                    return;
                }

                // A new object is used so the saved template is not the same instance as the
                // per-mode default that row 0 points to.
                var configuration = new PasswordConfiguration();
                this.SavePasswordConfigurationFromControls(configuration);
                configuration.Name = templateWindow.Value;

                if (isLocalSource)
                {
                    OptionManager.Options.PasswordConfigurationTemplates.Add(configuration);
                    OptionManager.SaveOptions(false);
                }
                else
                {
                    var currentSettings = ConnectionManager.DataSourceSettings;

                    // Marks the template as shared; SetButRemoveTemplateSensitivity later requires
                    // data source access to delete it.
                    configuration.IsShared = true;
                    currentSettings.PasswordConfigurationTemplates.Add(configuration);

                    DataSourceManager.SaveDataSourceSettings(ConnectionManager.DataSource, currentSettings);
                }
            }

            // Reached after a cancelled prompt or a successful save; rebuilding the list also
            // resets the selection to row 0.
            templateWindow.Destroy();
            this.FillTemplateList();
        }

        private void OnRemoveTemplate(object sender, EventArgs args)
        {
            if (UIManager.ShowYesNoQuestionMessage(MsgResources.DoYouReallyWantToDeleteThisTemplate) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            // Iterates backwards so that RemoveAt does not shift entries not yet visited; matches
            // are compared by reference against the active configuration.
            for (var i = OptionManager.Options.PasswordConfigurationTemplates.Count - 1; i >= 0; i--)
            {
                if (OptionManager.Options.PasswordConfigurationTemplates[i] == this.SelectedPasswordConfiguration)
                {
                    OptionManager.Options.PasswordConfigurationTemplates.RemoveAt(i);
                    OptionManager.SaveOptions(false);
                }
            }

            // The same configuration is also passed to the data source deletion before the list is
            // rebuilt.
            ConnectionManager.DataSource.DeletePasswordTemplate(this.SelectedPasswordConfiguration);
            this.FillTemplateList();
        }

        private void OnGenerate(object sender, EventArgs args)
        {
            // Only the default row copies the controls into the per-mode configuration; template
            // controls are disabled, and generation reads the controls separately anyway.
            if (this.cbTemplate.Active == 0)
            {
                this.SavePasswordConfigurationFromControls(this.SelectedDefaultPasswordConfiguration);
            }

            this.GeneratePreviewPassword();
        }

        private void OnCopyClipboard(object sender, EventArgs args)
        {
            if (this.SelectedPassword != null)
            {
                ClipboardManager.SetText(this.SelectedPassword);
            }
        }

        private void OnForbiddenPassword(object sender, EventArgs args)
        {
            PasswordGeneratorForbiddenWindow forbiddenWindow = new PasswordGeneratorForbiddenWindow();
            forbiddenWindow.Run();
            forbiddenWindow.Destroy();
        }

        private void OnClose(object sender, EventArgs args)
        {
            // Writes the controls into whichever configuration is active, which is a template
            // object when a template row is selected.
            this.SavePasswordConfigurationFromControls(this.SelectedPasswordConfiguration);
            this.SaveDefaultPasswordConfigurationsToApplication();
            this.Respond(ResponseType.Close);
            this.Hide();
        }

        private void OnSelect(object sender, EventArgs args)
        {
            this.SaveDefaultPasswordConfigurationsToApplication();
            // Accept lets the caller read SelectedPassword from the hidden dialog.
            this.Respond(ResponseType.Accept);
            this.Hide();
        }

        private void OnTemplateChange(object sender, EventArgs args)
        {
            // Saving must come first, while isTemplate and the previous mode still describe the
            // controls on screen.
            this.SavePreviousDefaultPasswordConfiguration();

            if (this.cbTemplate.Active == 0) // 0 represents the "Default" template
            {
                this.isTemplate = false;
                this.cbMode.Sensitive = true;
                this.boxGeneratorModeView.Sensitive = true;
                this.butAddTemplate.Sensitive = this.hasDataSourceAccess || PasswordTemplateManager.CanEditLocal;
                this.butRemoveTemplate.Sensitive = false;
                // Selects the first mode row, which the constructor's enum iteration fills before
                // the other modes.
                this.cbMode.Active = 0; // Changing the combobox from template to preset will switch the password generator mode to "Default".
            }
            else // Template Unsaved, Template, Template Complexity
            {
                this.isTemplate = true;
                this.cbMode.Sensitive = false;
                this.boxGeneratorModeView.Sensitive = false;
                this.butAddTemplate.Sensitive = false;
                // Removal is decided separately, because not every non-default row may be deleted.
                this.SetButRemoveTemplateSensitivity();
            }
            // Applies the configuration's Mode to cbMode before loading the values into the
            // current view.
            this.SetControlsFromPasswordConfiguration(this.SelectedPasswordConfiguration);
        }

        private void OnModeChange(object sender, EventArgs args)
        {
            // Saves the outgoing mode's controls before the view that holds them is cleared.
            this.SavePreviousDefaultPasswordConfiguration();

            boxGeneratorModeView.ClearWidgets();

            switch (this.SelectedPasswordGeneratorMode)
            {
                case PasswordGeneratorMode.Default:
                    // Each view is built from the configuration now in effect, which is a
                    // template's configuration when isTemplate is true.
                    this.currentModeView = new PasswordGeneratorDefaultView(this.SelectedPasswordConfiguration);
                    this.boxGeneratorModeView.Add(this.currentModeView);
                    break;

                case PasswordGeneratorMode.Pattern:
                    this.currentModeView = new PasswordGeneratorPatternView(this.SelectedPasswordConfiguration);
                    this.boxGeneratorModeView.Add(this.currentModeView);
                    break;

                case PasswordGeneratorMode.Pronounceable:
                    this.currentModeView = new PasswordGeneratorPronounceableView(this.SelectedPasswordConfiguration);
                    this.boxGeneratorModeView.Add(this.currentModeView);
                    break;

                case PasswordGeneratorMode.Readable:
                    this.currentModeView = new PasswordGeneratorReadableView(this.SelectedPasswordConfiguration);
                    this.boxGeneratorModeView.Add(this.currentModeView);
                    break;

                case PasswordGeneratorMode.PasswordGenerator:
                    this.currentModeView = new PasswordGeneratorAdvancedSettingsView(this.SelectedPasswordConfiguration);
                    this.boxGeneratorModeView.Add(this.currentModeView);
                    break;

                default:
                    this.currentModeView = null;
                    break;
            }

            // The null-conditional skips modes that have no view.
            this.currentModeView?.LoadPasswordConfigurationIntoView(this.SelectedPasswordConfiguration);

            // Add is disabled while a template is active and in ServerPasswordChange mode, and
            // otherwise follows the same access rule as in OnTemplateChange.
            this.butAddTemplate.Sensitive = !
                                            this.isTemplate && 
                                            this.SelectedPasswordGeneratorMode != PasswordGeneratorMode.ServerPasswordChange &&
                                            (this.hasDataSourceAccess || PasswordTemplateManager.CanEditLocal);
        }

        private void OnPasswordClick(object sender, EventArgs args)
        {
            if (this.SelectedPassword == null)
            {
                return;
            }

            // Shows the phonetic text when the helper reports success, and otherwise a fixed
            // message.
            if(PasswordGeneratorHelper.GetPhoneticRepresentationOfString(this.SelectedPassword, out var representation))
            {
                this.txtViewKeyWords.Buffer.Text = representation;
            }
            else
            {
                this.txtViewKeyWords.Buffer.Text = GUI.lblThePhoneticRepresentationCannotBeGenerated;
            }

            this.passwordStrengthEntry.SetPasswordStrength(this.SelectedPassword);
        }

        private void OnPasswordSelected(object sender, RowActivatedArgs args)
        {
            // Activating a row acts as Select only when the dialog was opened with the Select
            // button.
            if (this.butSelect.Visible)
            {
                this.butSelect.Click();
            }
        }
        #endregion

        #region FormControl

        /// <summary>
        /// Rows are added in this order: Default, the optional complexity template, local
        /// templates, then shared data source templates. The constructor relies on indices 0 and 1.
        /// </summary>
        private void FillTemplateList()
        {
            this.templateStore.Clear();
            this.templateStore.AppendValues(BusinessResources.Template_Default, this.SelectedDefaultPasswordConfiguration);
            
            if (this.isPasswordComplexityFromConnection)
            {
                var configuration = new PasswordConfiguration { Name = BusinessResources.Template_PasswordComplexity };
                
                PasswordGeneratorHelper.SetSpecifiedSettings(this.complexity, configuration);
                // Mode is forced to Default after the complexity settings are applied, so this
                // template always opens the Default view.
                configuration.Mode = PasswordGeneratorMode.Default;
                this.templateStore.AppendValues(configuration.Name, configuration);
            }
            
            foreach (PasswordConfiguration configuration in OptionManager.Options.PasswordConfigurationTemplates)
            {
                this.templateStore.AppendValues(configuration.Name, configuration);
            }

            foreach (PasswordConfiguration configuration in ConnectionManager.DataSourceSettings.PasswordConfigurationTemplates)
            {
                this.templateStore.AppendValues(configuration.Name, configuration);
            }

            this.cbTemplate.Active = 0; // Default option is selected
        }

        private void GeneratePreviewPassword()
        {
            var passwords = new List<string>();

            // add to Pattern MRU
            if (this.SelectedPasswordGeneratorMode == PasswordGeneratorMode.Pattern && !string.IsNullOrEmpty(this.SelectedPasswordConfiguration.Pattern))
            {
                OptionManager.Options.PasswordGenerator.AddMRUPattern(this.SelectedPasswordConfiguration.Pattern);
                ((PasswordGeneratorPatternView)this.currentModeView).LoadMruPatterns();
            }

            // A temporary copy keeps preview generation from changing stored templates or
            // defaults.
            var tempPasswordConfiguration = new PasswordConfiguration();
            this.SavePasswordConfigurationFromControls(tempPasswordConfiguration);

            // Unlike in OnAddTemplate, this length check applies in every mode.
            if (tempPasswordConfiguration.RequiredChars > tempPasswordConfiguration.Length)
            {
                UIManager.ShowErrorMessage(MsgResources.PasswordLengthMustBeEqualOrGreaterThanTheAmountOfRequiredCharacters);
                return;
            }

            this.passwordStore.Clear();
            this.passwordStrengthEntry.SetPasswordStrength(string.Empty);
            this.txtViewKeyWords.Buffer.Clear();

            for (var i = 0; i < MAX_PREVIEW_PASSWORDS; i++)
            {
                string pass;
                int score = 0;
                int retry = 0;

                // Only ServerPasswordChange is scored; other modes set the score to 60, so they
                // make a single pass. For ServerPasswordChange, retry runs from 1 to 6 before the
                // condition retry <= 5 fails, giving at most six attempts, and the last result is
                // kept even if it scores below 60.
                do
                {
                    retry++;

                    pass = PasswordGeneratorHelper.Generate(tempPasswordConfiguration);

                    if (tempPasswordConfiguration.Mode == PasswordGeneratorMode.ServerPasswordChange)
                    {
                        score = PasswordQualityHelper.EstimatePasswordWithGoogleMethod(pass);
                    }
                    else
                    {
                        score = 60;
                    }

                } while (score < 60 && retry <= 5);


                // Empty results and exact matches in the forbidden list are dropped.
                if (!string.IsNullOrEmpty(pass) && !PasswordQualityHelper.GetForbiddenPasswords().Any(forbiddenPassword => pass == forbiddenPassword))
                {
                    passwords.Add(pass);
                }

            }

            foreach (string pass in passwords)
            {
                this.passwordStore.AppendValues(pass);
            }
        }

        /// <summary>
        /// With no mode view, only Mode is written and the other settings of the target
        /// configuration stay unchanged.
        /// </summary>
        private void SavePasswordConfigurationFromControls(PasswordConfiguration passwordConfiguration)
        {
            if (this.currentModeView != null)
            {
                this.currentModeView.SaveToPasswordConfiguration(passwordConfiguration);
            }
            else
            {
                passwordConfiguration.Mode = this.SelectedPasswordGeneratorMode;
            }
        }

        private void SetControlsFromPasswordConfiguration(PasswordConfiguration passwordConfiguration)
        {
            // Setting the mode first lets the combobox switch the view before the values are
            // loaded.
            this.SelectedPasswordGeneratorMode = passwordConfiguration.Mode;
            this.currentModeView?.LoadPasswordConfigurationIntoView(passwordConfiguration);
        }

        private void SavePreviousDefaultPasswordConfiguration()
        {
            // Skipped while a template is active, so template values never overwrite a per-mode
            // default. The loop only confirms that the previous mode still has a combobox row.
            if (this.modeStore.GetIterFirst(out TreeIter iter) && !this.isTemplate)
            {
                do
                {
                    if ((PasswordGeneratorMode)this.modeStore.GetValue(iter, 1) == this.previousPasswordGeneratorMode)
                    {
                        if (!this.defaultPasswordConfigurations.TryGetValue(this.previousPasswordGeneratorMode, out PasswordConfiguration previousConfiguration))
                        {
                            break;
                        }

                        this.SavePasswordConfigurationFromControls(previousConfiguration);
                        break;
                    }
                }
                while (this.modeStore.IterNext(ref iter));
            }

            // Updated on every call, even while a template is active, so the next save targets the
            // mode now shown.
            this.previousPasswordGeneratorMode = this.SelectedPasswordGeneratorMode;
        }

        private void SetButRemoveTemplateSensitivity()
        {
            // Remove is enabled only for saved templates that are not the complexity row and not
            // the enforced default; shared templates also require data source access.
            this.butRemoveTemplate.Sensitive = this.isTemplate 
                                               && this.SelectedTemplatePasswordConfiguration != null
                                               && this.SelectedTemplatePasswordConfiguration.Name != BusinessResources.Template_PasswordComplexity
                                               && !this.ForceDefaultPasswordTemplate
                                               && (!this.SelectedTemplatePasswordConfiguration.IsShared || this.hasDataSourceAccess);
        }

        #endregion

        private void SaveDefaultPasswordConfigurationsToApplication()
        {
            //we no longer store default password modes
        }
    }
}
