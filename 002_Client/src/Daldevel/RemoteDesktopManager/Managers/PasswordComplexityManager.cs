using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The password complexity an entry asks for: its template ("" the default, "&lt;&lt;None&gt;&gt;",
    /// "&lt;&lt;Inherited&gt;&gt;", "&lt;&lt;Custom&gt;&gt;" or the ID of a data source template), what is
    /// inherited from its parents (sub entry parent, then the folders of its group) and from the
    /// data source settings, and the check of a password against it.
    /// </summary>
    public static class PasswordComplexityManager
    {
        private const string CUSTOM_ID = "<<Custom>>";
        private const string INHERITED_ID = "<<Inherited>>";
        private const string NONE_ID = "<<None>>";

        /// <summary>
        /// Each minimum of the complexity is reached (a count of 0 asks for nothing).
        /// </summary>
        public static bool CheckPasswordComplexity(string password, PasswordComplexity complexity)
        {
            if (complexity == null)
            {
                return true;
            }

            password = password ?? string.Empty;
            return password.Length >= complexity.MinimumLengthCount
                && password.Count(char.IsLower) >= complexity.MinimumLowerCaseCount
                && password.Count(char.IsUpper) >= complexity.MinimumUpperCaseCount
                && password.Count(char.IsDigit) >= complexity.MinimumNumericCount
                && password.Count(IsSymbol) >= complexity.MinimumSymbolCount;
        }

        /// <summary>
        /// The template's length and the minimums of the kinds of characters it includes; its
        /// own complexity too when it has one.
        /// </summary>
        public static bool CheckPasswordComplexityFromTemplate(string password, PasswordConfiguration template)
        {
            if (template == null)
            {
                return true;
            }

            password = password ?? string.Empty;
            return password.Length >= template.Length
                && (!template.IncludeLowerCase || password.Count(char.IsLower) >= template.LowerCaseMin)
                && (!template.IncludeUpperCase || password.Count(char.IsUpper) >= template.UpperCaseMin)
                && (!template.IncludeDigits || password.Count(char.IsDigit) >= template.DigitsMin)
                && (!template.IncludeSpecialChar || password.Count(IsSymbol) >= template.SpecialCharMin)
                && CheckPasswordComplexity(password, template.Complexity);
        }

        public static bool IsPasswordComplexityCustom(string id)
        {
            return id == CUSTOM_ID;
        }

        public static bool IsPasswordComplexityDefault(string id)
        {
            return string.IsNullOrEmpty(id);
        }

        public static bool IsPasswordComplexityInherited(string id)
        {
            return id == INHERITED_ID;
        }

        /// <summary>
        /// A template of the data source's list.
        /// </summary>
        public static bool IsPasswordComplexityList(string id)
        {
            return !IsPasswordComplexityDefault(id) && id != NONE_ID && !IsPasswordComplexityInherited(id) && !IsPasswordComplexityCustom(id);
        }

        /// <summary>
        /// The first parent that does not inherit decides; with none, the data source settings.
        /// </summary>
        public static PasswordPwnedUsage ResolveInheritedPwnedUsage(Connection connection)
        {
            for (var parent = GetParent(connection); parent != null; parent = GetParent(parent))
            {
                var usage = parent.Security.PasswordPwnedUsage;
                if (usage != PasswordPwnedUsage.InheritFromParentOnly && usage != PasswordPwnedUsage.NotOverrided)
                {
                    return usage;
                }
            }

            return ConnectionManager.DataSourceSettings?.PasswordPwnedUsage ?? PasswordPwnedUsage.NotOverrided;
        }

        /// <summary>
        /// Parent (ParentOnly) stops at the parents, else the data source settings answer last.
        /// </summary>
        public static PasswordComplexityUsage ResolveInheritedUsage(Connection connection, CredentialInheritedMode mode)
        {
            for (var parent = GetParent(connection); parent != null; parent = GetParent(parent))
            {
                var usage = parent.Security.PasswordComplexityUsageOverride;
                if (usage != PasswordComplexityUsage.InheritFromParentOnly && usage != PasswordComplexityUsage.Default)
                {
                    return usage;
                }
            }

            if (mode == CredentialInheritedMode.ParentOnly || mode == CredentialInheritedMode.Parent)
            {
                return PasswordComplexityUsage.None;
            }

            return ConnectionManager.DataSourceSettings?.PasswordComplexityUsage ?? PasswordComplexityUsage.None;
        }

        public static PasswordComplexityValidation ResolveInheritedValidation(Connection connection, PasswordComplexityUsage usage)
        {
            if (usage == PasswordComplexityUsage.InheritFromParentOnly)
            {
                usage = ResolveInheritedUsage(connection, connection.Security.PasswordComplexityUsageInheritedMode);
            }

            return ToComplexityValidation(usage);
        }

        /// <summary>
        /// The complexity the template stands for: a custom one as it is, none empty, a template
        /// of the list its own, the default the data source's default template, and an inherited
        /// one that of the first parent with another template.
        /// </summary>
        public static PasswordComplexity ResolvePasswordComplexity(Connection connection, PasswordComplexity complexity, CredentialInheritedMode mode, bool fromInheritance)
        {
            if (complexity == null || IsPasswordComplexityCustom(complexity.ID))
            {
                return complexity;
            }

            if (IsPasswordComplexityInherited(complexity.ID))
            {
                for (var parent = GetParent(connection); parent != null; parent = GetParent(parent))
                {
                    var id = parent.Security.PasswordComplexityId;
                    if (!IsPasswordComplexityInherited(id))
                    {
                        return ResolvePasswordComplexity(parent, FromConnection(parent, complexity.Validation), mode, true);
                    }
                }

                if (mode == CredentialInheritedMode.ParentOnly || mode == CredentialInheritedMode.Parent)
                {
                    return new PasswordComplexity { ID = NONE_ID, Validation = complexity.Validation };
                }

                return FromTemplate(string.Empty, complexity.Validation);
            }

            return FromTemplate(complexity.ID, complexity.Validation);
        }

        /// <summary>
        /// No usage counts as a warning: nothing blocks the password. Inheritance left
        /// unresolved is incomplete.
        /// </summary>
        public static PasswordComplexityValidation ToComplexityValidation(PasswordComplexityUsage usage)
        {
            switch (usage)
            {
                case PasswordComplexityUsage.PasswordValidationAndTemplateUsage:
                case PasswordComplexityUsage.UseSpecificComplexity:
                    return PasswordComplexityValidation.Force;

                case PasswordComplexityUsage.InheritFromParentOnly:
                    return PasswordComplexityValidation.Incomplete;

                case PasswordComplexityUsage.Default:
                case PasswordComplexityUsage.UseGlobalDataSourceSettings:
                    var dataSourceUsage = ConnectionManager.DataSourceSettings?.PasswordComplexityUsage ?? PasswordComplexityUsage.None;
                    return dataSourceUsage == PasswordComplexityUsage.Default || dataSourceUsage == PasswordComplexityUsage.UseGlobalDataSourceSettings
                        ? PasswordComplexityValidation.Warning
                        : ToComplexityValidation(dataSourceUsage);

                default:
                    return PasswordComplexityValidation.Warning;
            }
        }

        private static PasswordComplexity FromConnection(Connection connection, PasswordComplexityValidation validation)
        {
            return new PasswordComplexity
            {
                ID = connection.Security.PasswordComplexityId,
                MinimumLengthCount = connection.Security.PasswordComplexityCustomMinimumLength,
                MinimumLowerCaseCount = connection.Security.PasswordComplexityCustomMinimumLowerCase,
                MinimumUpperCaseCount = connection.Security.PasswordComplexityCustomMinimumUpperCase,
                MinimumNumericCount = connection.Security.PasswordComplexityCustomMinimumNumeric,
                MinimumSymbolCount = connection.Security.PasswordComplexityCustomMinimumSymbol,
                Validation = validation
            };
        }

        /// <summary>
        /// "" names the data source's default template; none or an unknown template asks for
        /// nothing.
        /// </summary>
        private static PasswordComplexity FromTemplate(string id, PasswordComplexityValidation validation)
        {
            var settings = ConnectionManager.DataSourceSettings;
            if (IsPasswordComplexityDefault(id))
            {
                id = settings?.DefaultPasswordTemplate;
            }

            var template = settings?.PasswordConfigurationTemplates?.FirstOrDefault(t => t.ID == id);
            var complexity = template?.Complexity?.Clone() ?? new PasswordComplexity { MinimumLengthCount = template?.Length ?? 0 };
            complexity.ID = id ?? NONE_ID;
            complexity.Validation = validation;
            return complexity;
        }

        /// <summary>
        /// The parent entry of a sub entry, else the folder entry of the group above.
        /// </summary>
        private static Connection GetParent(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.IsChild)
            {
                return connection.Parent;
            }

            var group = connection.ConnectionType == ConnectionType.Group ? GroupConnectionTypeManager.GetParentGroup(connection.Group) : connection.Group;
            if (string.IsNullOrEmpty(group) || EngineCurrencyManager.DataSourceEngine == null)
            {
                return null;
            }

            return EngineCurrencyManager.DataSourceEngine.GroupsCached.TryGetValue(group, out var folder) ? folder : null;
        }

        private static bool IsSymbol(char c)
        {
            return !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c);
        }
    }
}
