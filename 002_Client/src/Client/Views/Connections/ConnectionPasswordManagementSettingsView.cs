/*
 * Shows and edits a connection's password-policy settings: complexity usage, complexity template
 * with custom minimums, the inheritance mode for each, and the pwned-check mode. The constructor
 * binds the builder widgets, then LoadSettings fills the combo stores from connection.Security and
 * hooks the change handlers. Save first copies widget state into connection.Security through
 * CommitSettingsIntoConnection, then checks the resolved password on a clone of the connection
 * against the forbidden list, the complexity rules and the pwned check. It returns false to keep
 * the user editing. The Current* properties read the live widget selection and fall back to the
 * data source settings, so validation reflects what is on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Server.Managers;
using Gtk;
using RemoteDesktopManager.AddOn;
using Client.Helpers;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Client.Views.Connections
{
    public class ConnectionPasswordManagementSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// The connection edited in place. CommitSettingsIntoConnection writes straight into its
        /// Security object, so Save and the inherited-mode handlers change it even when validation
        /// later fails.
        /// </summary>
        private readonly Connection connection;

        /// <summary>
        /// Effective complexity usage is the selected row's value (column 1). If no row is selected
        /// or the row is Default, the data source's PasswordComplexityUsage applies instead. For
        /// example, Default selected with the data source set to None gives None.
        /// </summary>
        private PasswordComplexityUsage CurrentUsage
        {
            get
            {
                if (cbComplexity.GetActiveIter(out var iter) && (PasswordComplexityUsage)storeComplexity.GetValue(iter, 1) != PasswordComplexityUsage.Default)
                {
                    return (PasswordComplexityUsage)storeComplexity.GetValue(iter, 1);
                }

                return ConnectionManager.DataSourceSettings.PasswordComplexityUsage;
            }
        }

        /// <summary>
        /// Only a child connection whose effective usage is InheritFromParentOnly uses the selected
        /// inherited mode. In every other case, and when nothing is selected, it falls back to
        /// FromParentOrDsSettings.
        /// </summary>
        private CredentialInheritedMode CurrentValidationInheritedMode
        {
            get
            {
                if (connection == null || !connection.IsChild || CurrentUsage != PasswordComplexityUsage.InheritFromParentOnly || !cbComplexityInherited.GetActiveIter(out var iter))
                {
                    return CredentialInheritedMode.FromParentOrDsSettings;
                }

                return (CredentialInheritedMode)storeComplexityInherited.GetValue(iter, 1);
            }
        }

        private PasswordPwnedUsage CurrentPwnedUsage
        {
            get
            {
                // NotOverrided, or no selection, means the data source's pwned usage applies. This
                // mirrors how Default is handled in CurrentUsage.
                if (!cbPwnedCheck.GetActiveIter(out var iter) || (PasswordPwnedUsage)storePwnedCheck.GetValue(iter, 1) == PasswordPwnedUsage.NotOverrided)
                {
                    return ConnectionManager.DataSourceSettings.PasswordPwnedUsage;
                }

                return (PasswordPwnedUsage)storePwnedCheck.GetValue(iter, 1);
            }
            set
            {
                // Walks the store and selects the first row holding the assigned value. Returning
                // true from the callback stops the walk, and false moves on to the next row. If no
                // row matches, the selection stays as it was.
                storePwnedCheck.Foreach(delegate (ITreeModel model, TreePath path, TreeIter iter)
                {
                    if ((PasswordPwnedUsage)model.GetValue(iter, 1) != value)
                    {
                        return false;
                    }

                    cbPwnedCheck.SetActiveIter(iter);
                    return true;
                });
            }
        }

        /// <summary>
        /// Returns the selected template, or null when nothing is selected or the row holds no
        /// PasswordComplexity.
        /// </summary>
        private PasswordComplexity CurrentPasswordComplexity
        {
            get
            {
                if (!cbTemplates.GetActiveIter(out var iter))
                {
                    return null;
                }

                if (storeTemplates.GetValue(iter, 1) is not PasswordComplexity passwordComplexity)
                {
                    return null;
                }

                // Cloning keeps the custom minimums written below from changing the object stored
                // in the list row. Without it, each read would alter the combo's data.
                passwordComplexity = passwordComplexity.Clone();

                // Non-custom templates keep their own counts, and the spin buttons are ignored.
                if (!PasswordComplexityManager.IsPasswordComplexityCustom(passwordComplexity.ID))
                {
                    return passwordComplexity;
                }

                // An unchecked box gives 0 whatever the spin shows. For example, chkMinimumLength
                // off with a spin value of 12 stores a minimum length of 0.
                passwordComplexity.MinimumLengthCount = chkMinimumLength.Active ? spinMinimumLength.ValueAsInt : 0;
                passwordComplexity.MinimumLowerCaseCount = chkMinimumLowercase.Active ? spinMinimumLowercase.ValueAsInt : 0;
                passwordComplexity.MinimumUpperCaseCount = chkMinimumUppercase.Active ? spinMinimumUppercase.ValueAsInt : 0;
                passwordComplexity.MinimumNumericCount = chkMinimumNumeric.Active ? spinMinimumNumeric.ValueAsInt : 0;
                passwordComplexity.MinimumSymbolCount = chkMinimumSymbols.Active ? spinMinimumSymbols.ValueAsInt : 0;
                // The custom template's validation level is derived from the effective usage, so
                // Default resolves through the data source setting first.
                passwordComplexity.Validation = PasswordComplexityManager.ToComplexityValidation(CurrentUsage);
                return passwordComplexity;
            }
        }

        /// <summary>
        /// Like CurrentValidationInheritedMode, but the condition is that the selected template is
        /// the inherited entry rather than the usage being inherited.
        /// </summary>
        private CredentialInheritedMode CurrentComplexityInheritedMode
        {
            get
            {
                if (connection == null || !connection.IsChild || !PasswordComplexityManager.IsPasswordComplexityInherited(CurrentPasswordComplexity.ID) || !cbTemplatesInherited.GetActiveIter(out var iter))
                {
                    return CredentialInheritedMode.FromParentOrDsSettings;
                }

                return (CredentialInheritedMode)storeTemplatesInherited.GetValue(iter, 1);
            }
        }

        public ConnectionPasswordManagementSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The base view receives the "MainWidget" object from the builder as its root.
        /// </summary>
        private ConnectionPasswordManagementSettingsView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the [Builder.Object] fields, so it must run before LoadSettings or
            // any Current* property touches a widget.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            // Assigned before LoadSettings, which reads connection.Security to preselect every
            // widget.
            this.connection = connection;

            LoadSettings();
        }

        /// <summary>
        /// The commit comes first so that the clone made in ValidateSettings carries the edited
        /// values. The committed values stay on the connection even when false is returned.
        /// </summary>
        public override bool Save()
        {
            CommitSettingsIntoConnection();

            if (!ValidateSettings())
            {
                return false;
            }

            return true;
        }

        private void CommitSettingsIntoConnection()
        {
            // With no usage row selected, the previously stored override is kept.
            if (cbComplexity.GetActiveIter(out var complexityUsageIter))
            {
                connection.Security.PasswordComplexityUsageOverride = (PasswordComplexityUsage)storeComplexity.GetValue(complexityUsageIter, 1);
            }

            connection.Security.PasswordComplexityUsageInheritedMode = CurrentValidationInheritedMode;

            var complexity = CurrentPasswordComplexity;

            // A missing, empty or blank-ID template clears the stored ID. In that branch
            // ComplexityInheritedMode is left as it was.
            if (complexity == null || complexity.IsEmpty() || complexity.ID == "")
            {
                connection.Security.PasswordComplexityId = string.Empty;
            }
            else
            {
                connection.Security.PasswordComplexityId = complexity.ID;
                connection.Security.ComplexityInheritedMode = CurrentComplexityInheritedMode;
            }

            // The minimums are stored for any selected template. For non-custom templates they are
            // the template's own counts, and they are 0 when there is no template.
            connection.Security.PasswordComplexityCustomMinimumLength = complexity?.MinimumLengthCount ?? 0;
            connection.Security.PasswordComplexityCustomMinimumLowerCase = complexity?.MinimumLowerCaseCount ?? 0;
            connection.Security.PasswordComplexityCustomMinimumUpperCase = complexity?.MinimumUpperCaseCount ?? 0;
            connection.Security.PasswordComplexityCustomMinimumNumeric = complexity?.MinimumNumericCount ?? 0;
            connection.Security.PasswordComplexityCustomMinimumSymbol = complexity?.MinimumSymbolCount ?? 0;

            // With no pwned row selected, the stored PasswordPwnedUsage is kept.
            if (cbPwnedCheck.GetActiveIter(out var pwnedIter))
            {
                connection.Security.PasswordPwnedUsage = (PasswordPwnedUsage)storePwnedCheck.GetValue(pwnedIter, 1);
            }
        }

        /// <summary>
        /// Resolves the password to check and runs the forbidden, complexity and pwned checks in
        /// that order. The first check that fails stops the sequence.
        /// </summary>
        private bool ValidateSettings()
        {
            if (connection == null)
            {
                return false;
            }

            // Resolving credentials works on a clone, so the connection being edited is not
            // changed by validation.
            var clonedConnection = connection.Clone(true, true);

            CredentialInfo credential = null;

            // For data entries, the Website and Credential types resolve the entry's credential.
            // ApplicationSendKey resolves its send-key credential, and because it runs second, it
            // replaces the first result when both types are present.
            if (clonedConnection.ConnectionType == ConnectionType.DataEntry)
            {
                if (clonedConnection.DataEntry.HasType(DataEntryConnectionType.Website) ||
                    clonedConnection.DataEntry.HasType(DataEntryConnectionType.Credential))
                {
                    credential = CredentialTypeManager.GetCredentialResolved(clonedConnection, clonedConnection.DataEntry.CredentialConnectionID,
                        CredentialRepositoryDestination.GlobalConfiguration, CredentialResolveMode.RetrieveCredentialOnly);
                }

                if (clonedConnection.DataEntry.HasType(DataEntryConnectionType.ApplicationSendKey))
                {
                    credential = CredentialTypeManager.GetCredentialResolved(clonedConnection, clonedConnection.DataEntry.SendKeyCredentialConnectionID,
                        CredentialRepositoryDestination.IndependentSendKeyApplication, CredentialResolveMode.RetrieveCredentialOnly);
                }
            }

            // A connection whose credential ID is this fixed identifier skips all validation,
            // including the pwned check.
            if (clonedConnection.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE")
            {
                return true;
            }

            // If no data-entry credential was resolved, the connection-level credential is used.
            if (credential == null)
            {
                credential = CredentialTypeManager.GetCredentialResolved(clonedConnection, clonedConnection.CredentialConnectionID,
                    CredentialRepositoryDestination.Default, CredentialResolveMode.RetrieveCredentialOnly);
            }

            // When no credential resolves, the host password stored on the connection is checked
            // instead.
            string currentPassword = credential != null ? credential.Password : BusinessManager.ConnectionService.GetHostPassword(clonedConnection);
            // The forbidden-password check runs only when data source settings exist,
            // ForbiddenPasswordUsage is not None, and the password is non-empty.
            if (ConnectionManager.DataSourceSettings != null && ConnectionManager.DataSourceSettings.ForbiddenPasswordUsage != ForbiddenPasswordUsage.None &&
                !string.IsNullOrEmpty(currentPassword) && PasswordQualityHelper.IsForbiddenPassword(currentPassword))
            {
                UIService.ShowWarningMessage(MsgResources.ThePasswordIsForbidden);
                return false;
            }

            if (!ValidateComplexity(clonedConnection, currentPassword))
            {
                return false;
            }

            if (!ValidatePwned(clonedConnection, currentPassword))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the password passes, or when the user accepts a warning in Prompt. It
        /// returns false when the user must edit.
        /// </summary>
        private bool ValidateComplexity(Connection clonedConnection, string password)
        {
            // These fixed credential identifiers and prompt-for-credentials hosts are exempt from
            // complexity checks.
            if (clonedConnection.CredentialConnectionID == "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F" ||
                clonedConnection.DataEntry.CredentialConnectionID == "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F" ||
                clonedConnection.HostHasPromptForCredentials)
            {
                return true;
            }

            // A fresh PasswordComplexity stays in use when the usage is neither
            // UseSpecificComplexity nor UseGlobalDataSourceSettings.
            var passwordComplexity = new PasswordComplexity();
            var usageMode = CurrentUsage;

            if (usageMode == PasswordComplexityUsage.InheritFromParentOnly)
            {
                // Inherited usage is resolved from the parent chain using the mode selected in
                // cbComplexityInherited.
                usageMode = PasswordComplexityManager.ResolveInheritedUsage(clonedConnection, CurrentValidationInheritedMode);
            }

            var isPasswordTemplateCheck = false;
            PasswordConfiguration passwordTemplate = null;

            if (usageMode == PasswordComplexityUsage.None)
            {
                return true;
            }

            if (usageMode == PasswordComplexityUsage.UseSpecificComplexity || usageMode == PasswordComplexityUsage.UseGlobalDataSourceSettings)
            {
                passwordComplexity = CurrentPasswordComplexity;
                if (passwordComplexity == null)
                {
                    return true;
                }

                // When the data source has a default template, the Default and list IDs are
                // checked against a PasswordConfiguration instead of minimum counts. Default maps
                // to the data source's default template ID, and a list entry uses its own ID.
                if ((PasswordComplexityManager.IsPasswordComplexityDefault(passwordComplexity.ID) ||
                    PasswordComplexityManager.IsPasswordComplexityList(passwordComplexity.ID)) &&
                    !string.IsNullOrEmpty(ConnectionManager.DataSourceSettings.DefaultPasswordTemplate))
                {
                    var templateId = PasswordComplexityManager.IsPasswordComplexityDefault(passwordComplexity.ID)
                        ? ConnectionManager.DataSourceSettings.DefaultPasswordTemplate
                        : passwordComplexity.ID;
                    // FirstOrDefault leaves passwordTemplate null when no configuration has that
                    // ID.
                    passwordTemplate = ConnectionManager.DataSourceSettings.PasswordConfigurationTemplates.FirstOrDefault(x => x.ID == templateId);
                    isPasswordTemplateCheck = true;
                }
                else
                {
                    // The flag is true for every non-custom template, so inherited and named
                    // templates are resolved through the manager. Custom counts are passed in as
                    // built by CurrentPasswordComplexity.
                    var passwordComplexityFromInheritance = !PasswordComplexityManager.IsPasswordComplexityCustom(passwordComplexity.ID);
                    passwordComplexity = PasswordComplexityManager.ResolvePasswordComplexity(clonedConnection, passwordComplexity, CurrentComplexityInheritedMode, passwordComplexityFromInheritance);
                }
            }

            // For this fixed credential identifier, the personal connection ID is found by
            // searching private credentials with the vault search string after variable
            // substitution.
            if (clonedConnection.CredentialConnectionID == "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC")
            {
                PrivateSearchStringResult search = PrivateConnectionManager.FindConnectionIDByName(VariableManager.ReplaceVariables(clonedConnection.CredentialPrivateVaultSearchString, clonedConnection, 0, true), ConnectionType.PrivateCredential);
                clonedConnection.PersonalConnectionID = search.GetConnectionID();
            }

            // Each data-entry type present is checked with the same password and rules. The
            // localized labels of the failing types are collected for the Prompt message.
            var connectionNamesToValidate = new List<string>();

            if (clonedConnection.ConnectionType == ConnectionType.DataEntry)
            {
                if (clonedConnection.DataEntry.HasType(DataEntryConnectionType.Website))
                {
                    if (!ComplexityValidation(clonedConnection, password, passwordComplexity, isPasswordTemplateCheck, passwordTemplate))
                    {
                        connectionNamesToValidate.Add(UIResources.butDataEntryWeb);
                    }
                }

                if (clonedConnection.DataEntry.HasType(DataEntryConnectionType.Credential))
                {
                    if (!ComplexityValidation(clonedConnection, password, passwordComplexity, isPasswordTemplateCheck, passwordTemplate))
                    {
                        connectionNamesToValidate.Add(BusinessResources.DataEntryConnectionType_Credential);
                    }
                }

                if (clonedConnection.DataEntry.HasType(DataEntryConnectionType.ApplicationSendKey))
                {
                    if (!ComplexityValidation(clonedConnection, password, passwordComplexity, isPasswordTemplateCheck, passwordTemplate))
                    {
                        connectionNamesToValidate.Add(BusinessResources.DataEntryConnectionType_ApplicationSendKey);
                    }
                }

                // Data entries whose types all pass return here, and the general check below is
                // skipped.
                if (connectionNamesToValidate.Any() == false)
                {
                    return true;
                }
            }

            // Non-data-entry connections reach Prompt with an empty name list, which selects the
            // generic session message.
            if (ComplexityValidation(clonedConnection, password, passwordComplexity, isPasswordTemplateCheck, passwordTemplate))
            {
                return true;
            }

            return Prompt(passwordComplexity, clonedConnection, connectionNamesToValidate.ToArray(), isPasswordTemplateCheck, passwordTemplate);
        }

        /// <summary>
        /// The pwned check is skipped when the user option disables it on a non-advanced data
        /// source, or when there is no password. Advanced data sources ignore the option.
        /// </summary>
        private bool ValidatePwned(Connection clonedConnection, string password)
        {
            if (OptionManager.Options.DisablePwnedCheck && !DataSourceManager.DataSource.IsAdvancedDataSource)
            {
                return true;
            }

            if (string.IsNullOrEmpty(password))
            {
                return true;
            }

            return CheckPwnedValidation(clonedConnection, password);
        }

        /// <summary>
        /// Resolution order: the selected value (which is already the data source value when
        /// NotOverrided), then the parents for InheritFromParentOnly, then the data source again if
        /// still NotOverrided. A remaining NotOverrided is treated like None.
        /// </summary>
        private bool CheckPwnedValidation(Connection clonedConnection, string password)
        {
            var usageMode = CurrentPwnedUsage;

            if (usageMode == PasswordPwnedUsage.InheritFromParentOnly)
            {
                usageMode = PasswordComplexityManager.ResolveInheritedPwnedUsage(clonedConnection);
            }

            if (usageMode == PasswordPwnedUsage.NotOverrided)
            {
                usageMode = ConnectionManager.DataSourceSettings.PasswordPwnedUsage;
            }

            switch (usageMode)
            {
                case PasswordPwnedUsage.NotOverrided:
                case PasswordPwnedUsage.None:
                    return true;
                case PasswordPwnedUsage.AskToUser:
                    // Only a NotPwned result passes silently. Pwned gets one message, and any
                    // other result (error or timeout) gets the other.
                    var result = PwnedManager.IsPasswordPwned(password);
                    if (result == PasswordPwnedResult.NotPwned)
                    {
                        return true;
                    }

                    var message = result == PasswordPwnedResult.Pwned
                        ? UIResources.lblPasswordPwnedFound
                        : UIResources.lblPasswordPwnedTimeoutOrError;

                    // The buttons Ignore, Change and Always ignore map to Yes, No and Cancel in
                    // that order.
                    switch (UIService.ShowYesNoCancelMessage(null, message, UIResources.butIgnore, UIResources.butChange, UIResources.butAlwaysIgnore))
                    {
                        case DialogResult.Yes:
                            return true;
                        case DialogResult.No:
                            return false;
                        case DialogResult.Cancel:
                            // Always ignore switches the combo to None, which also raises its
                            // Changed event and so refreshes lblPwnedCheck.
                            CurrentPwnedUsage = PasswordPwnedUsage.None;
                            return true;
                    }
                    // Any other dialog result falls through to the final return true.
                    break;
                case PasswordPwnedUsage.Prevent:
                    // Prevent blocks only a confirmed Pwned result. An error or timeout is logged,
                    // and the password is accepted.
                    result = PwnedManager.IsPasswordPwned(password);
                    if (result == PasswordPwnedResult.Pwned)
                    {
                        UIService.ShowErrorMessage(MsgResources.ThisPasswordHasBeenPwnedPleaseChooseADifferentPassword);
                        return false;
                    }

                    if (result == PasswordPwnedResult.Error || result == PasswordPwnedResult.TimedOut)
                    {
                        LogManager.LogPwnedCheckFailed(clonedConnection);
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// Validation level comes from CurrentUsage resolved against the connection's inheritance,
        /// not from the usageMode computed by the caller.
        /// </summary>
        private bool ComplexityValidation(Connection clonedConnection, string password, PasswordComplexity passwordComplexity, bool isPasswordTemplateCheck,
            PasswordConfiguration passwordTemplate)
        {
            switch (PasswordComplexityManager.ResolveInheritedValidation(clonedConnection, CurrentUsage))
            {
                case PasswordComplexityValidation.Warning:
                case PasswordComplexityValidation.Force:
                    // Template checks use the PasswordConfiguration, and the other checks use
                    // minimum counts. Incomplete always fails, and any other level passes.
                    if (!isPasswordTemplateCheck)
                    {
                        return PasswordComplexityManager.CheckPasswordComplexity(password, passwordComplexity);
                    }

                    return PasswordComplexityManager.CheckPasswordComplexityFromTemplate(password, passwordTemplate);
                case PasswordComplexityValidation.Incomplete:
                    return false;
            }

            return true;
        }

        private void LoadSettings()
        {
            // Each inherited-mode combo is filled with the localized enum values, and the row
            // equal to the stored mode is preselected.
            EnumHelper.PopulateLocalized<CredentialInheritedMode>(cbComplexityInherited, value => value == connection.Security.PasswordComplexityUsageInheritedMode);
            EnumHelper.PopulateLocalized<CredentialInheritedMode>(cbTemplatesInherited, value => value == connection.Security.ComplexityInheritedMode);

            // Fixed template entries in order: Default, None, Inherited (omitted for the root
            // connection) and Custom.
            var values = new List<PasswordComplexity>();
            values.Add(new PasswordComplexity
            {
                ID = "",
                Name = BusinessResources.PasswordComplexityTemplateUsage_Default,
            });
            values.Add(new PasswordComplexity
            {
                ID = "<<None>>",
                Name = BusinessResources.PasswordComplexityTemplateUsage_None
            });
            if (connection.ID != RootConnectionManager.RootConnection.ID)
            {
                values.Add(new PasswordComplexity
                {
                    ID = "<<Inherited>>",
                    Name = BusinessResources.PasswordComplexityTemplateUsage_Inherited
                });
            }
            values.Add(new PasswordComplexity
            {
                ID = "<<Custom>>",
                Name = BusinessResources.PasswordComplexityTemplateUsage_Custom
            });

            values.ForEach(value =>
            {
                var iter = storeTemplates.AppendValues(value.Name, value);
                // A later match overrides an earlier one. For a child connection the Inherited row
                // is always selected, which replaces Default or None, but a stored Custom ID still
                // wins because Custom comes last. For example, a child with "<<None>>" stored
                // shows Inherited.
                if (connection.Security.PasswordComplexityId == value.ID || (value.ID == "<<Inherited>>" && (connection?.IsChild ?? false)))
                {
                    cbTemplates.SetActiveIter(iter);
                }
            });

            EnumHelper.PopulateLocalized<PasswordComplexityUsage>(cbComplexity, value => value == connection.Security.PasswordComplexityUsageOverride);
            // Uses the same condition under which ValidatePwned skips the check, so a disabled
            // combo matches an unchecked password.
            cbPwnedCheck.Sensitive = DataSourceManager.DataSource.IsAdvancedDataSource || !OptionManager.Options.DisablePwnedCheck;

            // Prevent is passed as the third argument when the data source lacks support for
            // required pwned usage, and an empty array is passed otherwise.
            EnumHelper.PopulateLocalized(cbPwnedCheck, value => value == connection.Security.PasswordPwnedUsage,
                ConnectionManager.DataSource.Security.IsPasswordPwnedUsageRequiredSupported ? new PasswordPwnedUsage[] { } : new[] { PasswordPwnedUsage.Prevent });

            // A box starts checked only for a positive stored minimum. The spin is loaded with the
            // stored value even when it is 0.
            chkMinimumLength.Active = connection.Security.PasswordComplexityCustomMinimumLength > 0;
            chkMinimumLowercase.Active = connection.Security.PasswordComplexityCustomMinimumLowerCase > 0;
            chkMinimumUppercase.Active = connection.Security.PasswordComplexityCustomMinimumUpperCase > 0;
            chkMinimumNumeric.Active = connection.Security.PasswordComplexityCustomMinimumNumeric > 0;
            chkMinimumSymbols.Active = connection.Security.PasswordComplexityCustomMinimumSymbol > 0;

            spinMinimumLength.Value = connection.Security.PasswordComplexityCustomMinimumLength;
            spinMinimumLowercase.Value = connection.Security.PasswordComplexityCustomMinimumLowerCase;
            spinMinimumUppercase.Value = connection.Security.PasswordComplexityCustomMinimumUpperCase;
            spinMinimumNumeric.Value = connection.Security.PasswordComplexityCustomMinimumNumeric;
            spinMinimumSymbols.Value = connection.Security.PasswordComplexityCustomMinimumSymbol;

            // The handlers are attached only after the stores are filled, so population does not
            // run them. Each is then called once to set its label and visibility for the loaded
            // values.
            cbTemplates.Changed += OnTemplateChange;
            cbComplexity.Changed += OnComplexityChange;
            cbPwnedCheck.Changed += OnPwnedCheckChange;

            OnTemplateChange(null, EventArgs.Empty);
            OnComplexityChange(null, EventArgs.Empty);
            OnPwnedCheckChange(null, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the failure according to the resolved validation level and returns whether saving
        /// may continue.
        /// </summary>
        private bool Prompt(PasswordComplexity passwordComplexity, Connection clonedConnection, string[] connectionNamesToValidate, bool isPasswordTemplateCheck,
            PasswordConfiguration passwordTemplate)
        {
            var connectionNamesToValidateString = string.Empty;

            // Joins the type names with ", ". For example, ["Web", "Credential"] becomes "Web,
            // Credential", and an empty array stays empty.
            foreach (var connectionName in connectionNamesToValidate)
            {
                connectionNamesToValidateString += ((!string.IsNullOrEmpty(connectionNamesToValidateString)) ? ", " : string.Empty) + connectionName;
            }

            var validation = PasswordComplexityManager.ResolveInheritedValidation(clonedConnection, CurrentUsage);

            string warningDetails;
            // The details are built from the clone's HostPassword rather than the password
            // argument that was checked.
            warningDetails = isPasswordTemplateCheck
                ? PasswordValidationManager.GetWarningDetails(clonedConnection.HostPassword, passwordTemplate)
                : PasswordValidationManager.GetWarningDetails(clonedConnection.HostPassword, passwordComplexity);

            switch (validation)
            {
                case PasswordComplexityValidation.Force:
                    UIManager.ShowErrorMessage(!string.IsNullOrEmpty(connectionNamesToValidateString)
                        ? string.Format(MsgResources.ThePasswordsForTheFollowingTypesDoNotComplyWithThePasswordSecuritySettingsX, connectionNamesToValidateString)
                        : MsgResources.TheSessionsPasswordDoesNotComplyWithThePasswordSecuritySettings, warningDetails);
                    return false;

                case PasswordComplexityValidation.Warning:
                    var toConfirmMessage = !string.IsNullOrEmpty(connectionNamesToValidateString)
                        ? string.Format(MsgResources.ThePasswordsForTheFollowingTypesDoNotComplyWithThePasswordSecuritySettingsX, connectionNamesToValidateString)
                        : MsgResources.TheSessionsPasswordDoesNotComplyWithThePasswordSecuritySettingsWhatWillYouDo;

                    // Index 1 is the Continue button and accepts the password. Edit, or closing
                    // the dialog, returns false.
                    if (UIManager.ShowActionsMessage(ImageResources.ApplicationLarge, toConfirmMessage + "\n\n" + warningDetails,
                            new[] { UIResources.butEdit, UIResources.butContinue }) == 1)
                    {
                        return true;
                    }

                    return false;

                case PasswordComplexityValidation.Incomplete:
                    UIService.ShowErrorMessage(MsgResources.TheParentYoureTryingToInheritFromHasInvalidSecuritySettings);
                    return false;

                // Levels that need no enforcement let the save proceed.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Updates the template summary label and enables the custom grid or the inherited combo to
        /// match the selected entry.
        /// </summary>
        private void OnTemplateChange(object sender, EventArgs args)
        {
            if (!cbTemplates.GetActiveIter(out var iter))
            {
                return;
            }

            var value = (PasswordComplexity)storeTemplates.GetValue(iter, 1);

            // A missing template or blank name shows "None" and leaves the grid and inherited
            // combo as they were.
            if (value == null || string.IsNullOrWhiteSpace(value.Name))
            {
                lblTemplates.Text = UIResources.lblNone;
                return;
            }

            // Reset first, so only the selected case below re-enables its controls.
            cbTemplatesInherited.Visible = false;
            gridTemplateCustom.Sensitive = false;

            switch (value.ID)
            {
                case "<<None>>":
                    lblTemplates.Text = UIResources.lblNone;
                    break;
                case "<<Custom>>":
                    lblTemplates.Text = UIResources.lblCustom;
                    gridTemplateCustom.Sensitive = true;
                    break;
                case "<<Inherited>>":
                    lblTemplates.Text = UIResources.lblInherited;
                    // The inherited-mode combo is shown only for child connections.
                    cbTemplatesInherited.Visible = connection?.IsChild ?? false;
                    break;
                default:
                    lblTemplates.Text = value.Name;
                    break;
            }
        }

        /// <summary>
        /// Updates the label that explains what the selected complexity usage resolves to.
        /// </summary>
        private void OnComplexityChange(object sender, EventArgs args)
        {
            if (!cbComplexity.GetActiveIter(out var iter))
            {
                return;
            }

            var value = (PasswordComplexityUsage)storeComplexity.GetValue(iter, 1);
            cbComplexityInherited.Visible = false;
            switch (value)
            {
                case PasswordComplexityUsage.Default:
                    lblComplexity.Text = LocalizationManager.GetEnumText(ConnectionManager.DataSourceSettings.PasswordComplexityUsage);
                    break;

                case PasswordComplexityUsage.InheritFromParentOnly:
                    // Commits the widget state first so ResolveInheritedUsage sees the current
                    // selection. This writes into the connection before Save.
                    CommitSettingsIntoConnection();
                    lblComplexity.Text = LocalizationManager.GetEnumText(PasswordComplexityManager.ResolveInheritedUsage(connection, CurrentValidationInheritedMode));
                    cbComplexityInherited.Visible = connection?.IsChild ?? false;
                    break;

                default:
                    lblComplexity.Text = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Updates the label that explains what the selected pwned usage resolves to.
        /// </summary>
        private void OnPwnedCheckChange(object sender, EventArgs args)
        {
            if (!cbPwnedCheck.GetActiveIter(out var iter))
            {
                return;
            }

            var value = (PasswordPwnedUsage)storePwnedCheck.GetValue(iter, 1);

            switch (value)
            {
                case PasswordPwnedUsage.NotOverrided:
                    var usage = ConnectionManager.DataSourceSettings.PasswordPwnedUsage;

                    // A data source that is itself not overridden is shown as None, matching how
                    // CheckPwnedValidation treats it.
                    if (usage == PasswordPwnedUsage.NotOverrided)
                    {
                        usage = PasswordPwnedUsage.None;
                    }

                    lblPwnedCheck.Text = LocalizationManager.GetEnumText(usage);
                    break;

                case PasswordPwnedUsage.InheritFromParentOnly:
                    // Commits first so the inherited resolution sees the current selection. This
                    // also writes into the connection before Save.
                    CommitSettingsIntoConnection();

                    lblPwnedCheck.Text = LocalizationManager.GetEnumText(PasswordComplexityManager.ResolveInheritedPwnedUsage(connection));
                    break;

                default:
                    lblPwnedCheck.Text = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Each spin is editable only while its box is checked. CurrentPasswordComplexity reads an
        /// unchecked minimum as 0 anyway.
        /// </summary>
        private void OnMinimumLengthToggle(object sender, EventArgs args)
        {
            spinMinimumLength.Sensitive = chkMinimumLength.Active;
        }

        private void OnMinimumLowercaseToggle(object sender, EventArgs args)
        {
            spinMinimumLowercase.Sensitive = chkMinimumLowercase.Active;
        }

        private void OnMinimumUppercaseToggle(object sender, EventArgs args)
        {
            spinMinimumUppercase.Sensitive = chkMinimumUppercase.Active;
        }

        private void OnMinimumNumericToggle(object sender, EventArgs args)
        {
            spinMinimumNumeric.Sensitive = chkMinimumNumeric.Active;
        }

        private void OnMinimumSymbolToggle(object sender, EventArgs args)
        {
            spinMinimumSymbols.Sensitive = chkMinimumSymbols.Active;
        }

        /// <summary>
        /// Filled by builder.Autoconnect. Every store's column 1 holds the typed value read back by
        /// this class, and storeTemplates keeps the display name in column 0.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbTemplates;
        [Builder.Object] private readonly ListStore storeTemplates;
        [Builder.Object] private readonly ComboBox cbTemplatesInherited;
        [Builder.Object] private readonly ListStore storeTemplatesInherited;
        [Builder.Object] private readonly Label lblTemplates;
        [Builder.Object] private readonly Grid gridTemplateCustom;
        [Builder.Object] private readonly CheckButton chkMinimumLength;
        [Builder.Object] private readonly CheckButton chkMinimumLowercase;
        [Builder.Object] private readonly CheckButton chkMinimumUppercase;
        [Builder.Object] private readonly CheckButton chkMinimumNumeric;
        [Builder.Object] private readonly CheckButton chkMinimumSymbols;
        [Builder.Object] private readonly SpinButton spinMinimumLength;
        [Builder.Object] private readonly SpinButton spinMinimumLowercase;
        [Builder.Object] private readonly SpinButton spinMinimumUppercase;
        [Builder.Object] private readonly SpinButton spinMinimumNumeric;
        [Builder.Object] private readonly SpinButton spinMinimumSymbols;
        [Builder.Object] private readonly ComboBox cbComplexity;
        [Builder.Object] private readonly ListStore storeComplexity;
        [Builder.Object] private readonly ComboBox cbComplexityInherited;
        [Builder.Object] private readonly ListStore storeComplexityInherited;
        [Builder.Object] private readonly Label lblComplexity;
        [Builder.Object] private readonly ComboBox cbPwnedCheck;
        [Builder.Object] private readonly ListStore storePwnedCheck;
        [Builder.Object] private readonly Label lblPwnedCheck;
    }
}
