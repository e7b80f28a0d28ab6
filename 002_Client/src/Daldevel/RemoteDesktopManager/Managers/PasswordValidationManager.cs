using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Tells which rules of a password complexity or template a password misses, one line each,
    /// for the message that asks the user to fix it (the check itself is PasswordComplexityManager's).
    /// </summary>
    public static class PasswordValidationManager
    {
        public static string GetWarningDetails(string password, PasswordComplexity complexity)
        {
            var details = new List<string>();
            AddComplexityDetails(details, password ?? string.Empty, complexity);

            return string.Join("\n", details);
        }

        public static string GetWarningDetails(string password, PasswordConfiguration template)
        {
            var details = new List<string>();

            if (template != null)
            {
                password = password ?? string.Empty;
                AddDetail(details, password.Length, template.Length, string.Empty);

                if (template.IncludeLowerCase) AddDetail(details, password.Count(char.IsLower), template.LowerCaseMin, " (a-z)");
                if (template.IncludeUpperCase) AddDetail(details, password.Count(char.IsUpper), template.UpperCaseMin, " (A-Z)");
                if (template.IncludeDigits) AddDetail(details, password.Count(char.IsDigit), template.DigitsMin, " (0-9)");
                if (template.IncludeSpecialChar) AddDetail(details, password.Count(IsSymbol), template.SpecialCharMin, " (!@#$...)");

                AddComplexityDetails(details, password, template.Complexity);
            }

            return string.Join("\n", details.Distinct());
        }

        private static void AddComplexityDetails(List<string> details, string password, PasswordComplexity complexity)
        {
            if (complexity == null)
            {
                return;
            }

            AddDetail(details, password.Length, complexity.MinimumLengthCount, string.Empty);
            AddDetail(details, password.Count(char.IsLower), complexity.MinimumLowerCaseCount, " (a-z)");
            AddDetail(details, password.Count(char.IsUpper), complexity.MinimumUpperCaseCount, " (A-Z)");
            AddDetail(details, password.Count(char.IsDigit), complexity.MinimumNumericCount, " (0-9)");
            AddDetail(details, password.Count(IsSymbol), complexity.MinimumSymbolCount, " (!@#$...)");
        }

        /// <summary>
        /// "The password must have at least N characters", followed by the kind of characters.
        /// </summary>
        private static void AddDetail(List<string> details, int count, int minimum, string kind)
        {
            if (count < minimum)
            {
                details.Add(string.Format(MsgResources.TheXMustHaveAtLeastYCharacters, UIResources.lblPassword.TrimEnd(':', ' ').ToLowerInvariant(), minimum) + kind);
            }
        }

        private static bool IsSymbol(char c)
        {
            return !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c);
        }
    }
}
