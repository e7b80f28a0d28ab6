using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.Passwords
{
    /// <summary>
    /// Rates passwords on the scale the strength indicators read: 2 forbidden, 1 popular, then up
    /// to 10 very weak, 30 weak, 50 good, 70 strong, below 100 very strong and 100 perfect.
    /// </summary>
    public static class PasswordStrengthCalculator
    {
        private const int Forbidden = 2;
        private const int Popular = 1;

        /// <summary>
        /// The Google meter: length and the kinds of characters used. Fewer than 8 characters is
        /// very weak; each kind beyond the first and each extra 4 characters add strength.
        /// </summary>
        public static int GetPasswordStrengthScoreBasedOnGoogle(string password, ForbiddenPasswordOptions options)
        {
            if (IsForbiddenPassword(password, options))
            {
                return Forbidden;
            }

            if (string.IsNullOrEmpty(password) || password.Length < 8)
            {
                return 5;
            }

            var kinds = 0;
            kinds += password.Any(char.IsLower) ? 1 : 0;
            kinds += password.Any(char.IsUpper) ? 1 : 0;
            kinds += password.Any(char.IsDigit) ? 1 : 0;
            kinds += password.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0;

            var score = 10 + (kinds - 1) * 20 + (password.Length - 8) / 4 * 10;
            return Math.Min(score, 100);
        }

        /// <summary>
        /// The zxcvbn estimate (score 0 to 4) on the same scale; a password the estimator finds in
        /// its dictionaries with score 0 reads as popular.
        /// </summary>
        public static int GetPasswordStrengthScoreBasedOnZxcvbn(string password, ForbiddenPasswordOptions options)
        {
            if (IsForbiddenPassword(password, options))
            {
                return Forbidden;
            }

            if (string.IsNullOrEmpty(password))
            {
                return 0;
            }

            var result = Zxcvbn.Zxcvbn.MatchPassword(password, new string[0]);
            switch (result.Score)
            {
                case 0:
                    return result.MatchSequence.Any(m => m.Pattern == "dictionary") ? Popular : 5;
                case 1:
                    return 20;
                case 2:
                    return 40;
                case 3:
                    return 60;
                default:
                    return result.Entropy >= 128 ? 100 : 90;
            }
        }

        public static bool IsForbiddenPassword(string password, ForbiddenPasswordOptions options)
        {
            if (password == null || options?.ForbiddenPasswords == null)
            {
                return false;
            }

            var comparison = options.IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var contains = string.Equals(options.VerificationMode, "Contains", StringComparison.OrdinalIgnoreCase);
            return options.ForbiddenPasswords.Any(forbidden => !string.IsNullOrEmpty(forbidden)
                && (contains ? password.IndexOf(forbidden, comparison) >= 0 : string.Equals(password, forbidden, comparison)));
        }
    }
}
