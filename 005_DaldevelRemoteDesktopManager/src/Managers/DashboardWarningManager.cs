/*
 * Tracks which dashboard warnings the user has dismissed, in two stores: a process-lifetime list
 * for temporary dismissals and the persisted option list for permanent ones. WarningIsHidden
 * consults both. RestoreWarning clears entries by id prefix from both, so the Prefix constants
 * group related warning ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers {
    public class DashboardWarningManager {
        public const string Prefix_Http_Warning = "HttpWarning";
        public const string Prefix_License_Warning = "LicensesWarning";
        public const string Prefix_Licenses_Expired = "LicensesExpired";
        public const string Prefix_Licenses_Expiring = "LicensesExpiring";
        public const string Prefix_Network_Drive_Warning = "NetworkDriveWarning";

        private static List<string> hiddenWarnings;

        /// <summary>
        /// Exposes a copy of the temporary list only, or an empty array before anything has been
        /// added.
        /// </summary>
        public static string[] HiddenWarnigns { get => hiddenWarnings?.ToArray() ?? new string[] { }; }

        public static void AddHiddenWarning(string warningId) {
            if (string.IsNullOrWhiteSpace(warningId))
                return;

            OptionManager.OptionExtension.AddHiddenWarning(warningId);
        }

        /// <summary>
        /// The list is created on first call even when the id is blank and nothing is added.
        /// </summary>
        public static void AddTemporaryHiddenWarning(string warningId) {
            if (hiddenWarnings == null)
                hiddenWarnings = new List<string>();

            if (string.IsNullOrWhiteSpace(warningId))
                return;

            hiddenWarnings.Add(warningId);
        }

        public static void RestoreWarning(string idPrefix) {
            if (string.IsNullOrWhiteSpace(idPrefix))
                return;

            // Matching is by prefix. RestoreWarning("LicensesExpired") removes ids beginning with
            // that text but leaves ones beginning with "LicensesExpiring".
            hiddenWarnings?.RemoveAll(x => x.StartsWith(idPrefix));
            foreach (var prev in OptionManager.OptionExtension.HiddenWarnings.Where(x => x.StartsWith(idPrefix))) {
                OptionManager.OptionExtension.RemoveHiddenWarning(prev);
            }
        }

        public static bool WarningIsHidden(string warningId) {
            if (string.IsNullOrWhiteSpace(warningId))
                return false;

            return (hiddenWarnings?.Contains(warningId) ?? false) || OptionManager.OptionExtension.HiddenWarnings.Contains(warningId);
        }
    }
}
