/*
 * Decides whether each connection passes the navigation filter, and keeps the list of recent
 * filter strings. Include first applies the option-driven exclusions, then admits a connection if
 * a child or its main group passes, and otherwise matches the filter text. The text is read from
 * the main form, normalized, split on "&&" and "||", and each term is tested against the
 * connection's fields by the two-argument IncludeFilter. The split result is cached in static
 * fields shared by all calls. AddFilter keeps the recent list most-recent-first and trimmed to the
 * configured maximum, then raises FilterListChanged and saves the options.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class FilterManager
    {
        public static Connection[] SelectedAtSearch;

        /// <summary>
        /// Terms from the last split of lastRegexFilter. These are valid only while lastRegexFilter
        /// still equals the current normalized filter.
        /// </summary>
        static private string[] filters;
        static string lastRegexFilter;
        static private string[] operators;

        /// <summary>
        /// Matches exactly two ampersands or two pipes. Split yields the terms and Matches yields
        /// the operators in the same order, so operators[i - 1] sits between filters[i - 1] and
        /// filters[i].
        /// </summary>
        static private readonly Regex regex = new Regex("\\&{2}|\\|{2}");

        public static event EventHandler FilterAllVaultsChanged;
        public static event EventHandler FilterListChanged;

        /// <summary>
        /// Returns null when there is no main form, so every caller treats that case as "no
        /// filter". The getter trims, but the setter stores the value as given.
        /// </summary>
        public static string Filter
        {
            get
            {
                if (UIService.FrmMain == null)
                    return null;
                return UIService.FrmMain.Filter?.Trim();
            }
            set
            {
                if (UIService.FrmMain == null)
                    return;
                UIService.FrmMain.Filter = value;
            }
        }

        public static bool IsFiltering { get; set; }

        public static string LastAppliedFilter { get; set; }

        /// <summary>
        /// A null or whitespace-only host is ignored, but a non-blank host is stored untrimmed.
        /// Remove matches the exact string, so "a" and "a " count as different entries.
        /// </summary>
        public static void AddFilter(string host)
        {
            if (string.IsNullOrEmpty(StringUtils.NullToEmpty(host).Trim()))
                return;

            // A maximum below one disables the history. The list is cleared, and saved only if it
            // held items.
            if (OptionManager.Options.FilterMaxItem < 1)
            {
                if (OptionManager.OptionExtension.Filters.Count <= 0)
                    return;
                OptionManager.OptionExtension.Filters.Clear();
            }
            else
            {
                // Moves an existing entry to the front rather than duplicating it, then drops the
                // oldest entries from the end. Example with max 3: [a,b,c] plus "b" gives [b,a,c];
                // then adding "d" gives [d,b,a,c], trimmed to [d,b,a].
                OptionManager.OptionExtension.Filters.Remove(host);
                OptionManager.OptionExtension.Filters.Insert(0, host);
                while (OptionManager.OptionExtension.Filters.Count > OptionManager.Options.FilterMaxItem)
                    OptionManager.OptionExtension.Filters.RemoveAt(OptionManager.OptionExtension.Filters.Count - 1);
            }

            RefreshFilterItems();

            OptionManager.SaveOptions(false);
        }

        /// <summary>
        /// The order of checks matters. With no main form every non-null connection passes. The
        /// sub-connection check runs before the favorite and type exclusions, so a parent of an
        /// excluded type still shows when a descendant passes. Group content is checked only after
        /// the exclusions.
        /// </summary>
        static public bool Include(Connection connection, bool disableCheckSubConnection = false)
        {
            if (connection == null)
                return false;

            if (UIService.FrmMain == null)
                return true;

            if (!disableCheckSubConnection && IncludeSubConnection(connection))
                return true;

            if (OptionManager.Options.IncludeOnlyFavoriteOnlyInFilter && !FavoriteManager.IsFavorite(connection))
                return false;

            if (!OptionManager.Options.IncludeSessionsInFilter && ConnectionDefinitionManager.IsSessionType(connection, false))
                return false;
            if (!OptionManager.Options.IncludeCredentialsInFilter && ConnectionDefinitionManager.IsCredentialType(connection, false))
                return false;
            if (!OptionManager.Options.IncludeVPNInFilter && ConnectionDefinitionManager.IsVPNType(connection, false))
                return false;
            if (!OptionManager.Options.IncludeDataEntryInFilter && ConnectionDefinitionManager.IsDataEntryType(connection, false))
                return false;
            if (!OptionManager.Options.IncludeSessionToolsInFilter && ConnectionDefinitionManager.IsSessionScriptToolType(connection, false))
                return false;
            if (!OptionManager.Options.IncludeDocumentsInFilter && ConnectionDefinitionManager.IsDocumentType(connection, false))
                return false;
            if (!OptionManager.Options.IncludeContactsInFilter && ConnectionDefinitionManager.IsContactType(connection, false))
                return false;
            if (!OptionManager.Options.IncludeSyncInFilter && ConnectionDefinitionManager.IsSyncType(connection, false))
                return false;

            if (IncludeGroupContent(connection))
                return true;

            return IncludeFilter(connection);
        }

        /// <summary>
        /// Expects a term already normalized by ToCaseInsensitiveFilter, because each field is
        /// normalized the same way before the substring test. An empty term matches everything. The
        /// first enabled field that contains the term returns true. Null fields become empty and
        /// never match a non-empty term.
        /// </summary>
        public static bool IncludeFilter(Connection connection, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return true;

            // Shortcuts are dropped when the option is off, except the shortcut root.
            if (!OptionManager.Options.IncludeShortcutsInFilter && connection.IsShortcut && !connection.IsShortcutRoot)
                return false;

            // Strips marks again here, so a term passed in raw still loses its marks. Such a term
            // is not upper-cased here, though.
            if (OptionManager.Options.FilterIgnoreDiacriticalMarks)
                filter = StringUtils.RemoveDiacritics(filter);

            if (ToCaseInsensitiveFilter(connection.NameFormatted).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeTypeInFilter && ToCaseInsensitiveFilter(connection.ConnectionTypeName).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeGroupInFilter && ToCaseInsensitiveFilter(connection.GroupMain).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeHostInFilter && (ToCaseInsensitiveFilter(connection.Host).Contains(filter) || ToCaseInsensitiveFilter(connection.HostExtended).Contains(filter)))
                return true;

            if (OptionManager.Options.IncludeUrlInFilter && ToCaseInsensitiveFilter(connection.HostUrl).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeAlternateHostInFilter && ToCaseInsensitiveFilter(connection.AlternateHosts).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeKeywordInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.Keywords).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeInformationNotesInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.Notes).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeContactReferenceInFilter && ToCaseInsensitiveFilter(connection.ContactReference).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeContactNameInFilter && (ToCaseInsensitiveFilter(connection.MetaInformation.FirstName).Contains(filter) || ToCaseInsensitiveFilter(connection.MetaInformation.LastName).Contains(filter)))
                return true;

            if (OptionManager.Options.IncludeInformationDomainInFilter && (ToCaseInsensitiveFilter(connection.MetaInformation.Domain).Contains(filter) || ToCaseInsensitiveFilter(connection.MetaInformation.Domain).Contains(filter)))
                return true;

            if (OptionManager.Options.IncludeInformationIPInFilter && (ToCaseInsensitiveFilter(connection.MetaInformation.IP).Contains(filter) || ToCaseInsensitiveFilter(connection.MetaInformation.IP).Contains(filter)))
                return true;

            if (OptionManager.Options.IncludeInformationSiteInFilter && (ToCaseInsensitiveFilter(connection.MetaInformation.Site).Contains(filter) || ToCaseInsensitiveFilter(connection.MetaInformation.Site).Contains(filter)))
                return true;

            if (OptionManager.Options.IncludeCustomerNumberInFilter && (ToCaseInsensitiveFilter(connection.MetaInformation.CustomerNumber).Contains(filter) || ToCaseInsensitiveFilter(connection.MetaInformation.CustomerNumber).Contains(filter)))
                return true;

            if (OptionManager.Options.IncludeAddressInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.Address).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeCityInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.City).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeCompanyInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.Company).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeCountryInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.Country).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeEmailInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.Email).Contains(filter))
                return true;

            // For password-list credentials, the User of each non-null item is searched instead of
            // the extracted user name. A null list gives no match and falls through to the later
            // fields.
            if (OptionManager.Options.IncludeUserNameInFilter) {
                if ((connection.ConnectionType == ConnectionType.Credential) && (connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordList)) {
                    if (connection.Credentials.PasswordList != null) {
                        foreach (PasswordListItem item in connection.Credentials.PasswordList) {
                            if ((item != null) && ToCaseInsensitiveFilter(item.User).Contains(filter))
                                return true;
                        }
                    }
                }
                else if (ToCaseInsensitiveFilter(ConnectionManager.ExtractUserName(connection, false)).Contains(filter))
                    return true;
            }

            // Same rule as the user name: password-list credentials search the Domain of each item
            // instead of the extracted domain.
            if (OptionManager.Options.IncludeDomainInFilter) {
                if ((connection.ConnectionType == ConnectionType.Credential) && (connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordList)) {
                    if (connection.Credentials.PasswordList != null) {
                        foreach (PasswordListItem item in connection.Credentials.PasswordList) {
                            if ((item != null) && ToCaseInsensitiveFilter(item.Domain).Contains(filter))
                                return true;
                        }
                    }
                }

                else if (ToCaseInsensitiveFilter(ConnectionManager.ExtractDomain(connection, false)).Contains(filter))
                    return true;
            }

            if (OptionManager.Options.IncludeFaxInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.Fax).Contains(filter))
                return true;

            if (OptionManager.Options.IncludePhoneInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.Phone).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeWorkPhoneInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.WorkPhone).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeCellInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.Cell).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeStateInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.State).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeZipCodeInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.ZipCode).Contains(filter))
                return true;

            if (OptionManager.Options.IncludeSerialInFilter && (ToCaseInsensitiveFilter(connection.MetaInformation.SerialNumber).Contains(filter) || ToCaseInsensitiveFilter(connection.DataEntry.SoftwareSerials).Contains(filter)))
                return true;

            if (OptionManager.Options.IncludeServiceTagInFilter && ToCaseInsensitiveFilter(connection.MetaInformation.ServiceTag).Contains(filter))
                return true;

            // Unlike user and domain, password-list item descriptions are searched in addition to
            // the connection's own plain and RTF description, not instead of it.
            if (OptionManager.Options.IncludeDescriptionInFilter)
            {
                if ((connection.ConnectionType == ConnectionType.Credential) && (connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordList))
                {
                    if (connection.Credentials.PasswordList != null)
                    {
                        foreach (PasswordListItem item in connection.Credentials.PasswordList)
                        {
                            if ((item != null) && ToCaseInsensitiveFilter(item.Description).Contains(filter))
                                return true;
                        }
                    }
                }

                if (ToCaseInsensitiveFilter(connection.Description).Contains(filter) || ToCaseInsensitiveFilter(connection.DescriptionRtf).Contains(filter))
                    return true;
            }
            // Reached only when no enabled field contains the term.
            return false;
        }

        /// <summary>
        /// Raised with a null sender because the class is static. Subscribers are expected to
        /// reload the recent-filter list.
        /// </summary>
        public static void RefreshFilterItems()
        {
            FilterListChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Saves the cleared favorites-only option before refreshing, so the redrawn view uses the
        /// cleared filter and flag.
        /// </summary>
        public static void ResetFilter()
        {
            OptionManager.Options.IncludeOnlyFavoriteOnlyInFilter = false;
            Filter = string.Empty;

            OptionManager.SaveOptions(false);
            UIService.RefreshView();
        }

        /// <summary>
        /// Null or empty input becomes empty, so callers never need a null check before Contains.
        /// ToUpper uses the current culture. Example with marks ignored and the filter
        /// case-insensitive: "Café" becomes "CAFE".
        /// </summary>
        public static string ToCaseInsensitiveFilter(string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return string.Empty;

            if (OptionManager.Options.FilterIgnoreDiacriticalMarks)
                filter = StringUtils.RemoveDiacritics(filter);

            // When CaseSensitiveFilter is on, the text is left as typed and matching is exact in
            // case.
            return OptionManager.Options.CaseSensitiveFilter ? filter : filter.ToUpper();
        }

        /// <summary>
        /// Returns true when the form's filter is empty. Otherwise it normalizes the filter,
        /// collapses repeated whitespace and trims it before applying the filter mode.
        /// </summary>
        static bool IncludeFilter(Connection connection)
        {
            if (string.IsNullOrEmpty(Filter))
                return true;

            string filter = ToCaseInsensitiveFilter(Filter);

            filter = StringUtils.ReduceWhitespace(filter.Trim());
            // In All mode spaces become AND and in Any mode they become OR. Other modes keep the
            // spaces, so the whole phrase is one substring. Example in All mode: "web  prod"
            // becomes "WEB PROD", then "WEB&&PROD".
            switch (OptionManager.Options.FilterMode)
            {
                case NavigationFilterMode.All:
                    // Typed operators survive this step. For example, "a && b" becomes "a&&&&&&b",
                    // which splits into "a", "", "", "b". The empty terms match everything, so the
                    // result equals "a AND b".
                    filter = filter.Replace(" ", "&&");
                    break;
                case NavigationFilterMode.Any:
                    filter = filter.Replace(" ", "||");
                    break;
            }
            // Without an operator, the whole normalized string is a single term.
            if (!filter.Contains("&&") && !filter.Contains("||"))
                return IncludeFilter(connection, filter);

            // Re-splits only when the normalized text changes, so filtering many connections with
            // one filter splits once.
            if (lastRegexFilter != filter)
            {
                lastRegexFilter = filter;
                filters = regex.Split(lastRegexFilter).Select(t => t.Trim()).ToArray();
                operators = regex.Matches(lastRegexFilter).Cast<Match>().Select(t => t.Value.Trim()).ToArray();
            }

            if (filters.Length == 0)
                return false;

            // Evaluates strictly left to right with no precedence: "A||B&&C" computes (A OR B) AND
            // C. The &= and |= operators do not short-circuit, so every term is tested for every
            // connection.
            var include = IncludeFilter(connection, filters[0]);
            for (int i = 1; i < filters.Length; i++)
            {
                // A term without a matching operator is ANDed.
                if (operators.Length < i)
                    include &= IncludeFilter(connection, filters[i]);
                else
                {
                    if (operators[i - 1] == "&&")
                        include &= IncludeFilter(connection, filters[i]);
                    else if (operators[i - 1] == "||")
                        include |= IncludeFilter(connection, filters[i]);
                }
            }

            return include;
        }

        /// <summary>
        /// Lets a non-group connection pass when its main group passes the full Include check,
        /// including that group's own sub-connection check. If no group is found, Include receives
        /// null and returns false.
        /// </summary>
        static bool IncludeGroupContent(Connection connection)
        {
            if (connection == null || !OptionManager.Options.IncludeGroupContentInFilter)
                return false;

            if ((connection.ConnectionType != ConnectionType.Group) && Include(EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(connection.GroupMain, true), false))
                return true;

            return false;
        }

        /// <summary>
        /// A parent passes when any child passes Include. Because Include checks children again,
        /// this reaches every descendant, stopping at the first one that passes.
        /// </summary>
        static bool IncludeSubConnection(Connection connection)
        {
            if (connection == null || !OptionManager.Options.IncludeSubConnectionsInFilter)
                return false;

            foreach (Connection sub in connection.Children)
            {
                if (Include(sub, false))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only raises FilterAllVaultsChanged with a null sender. Nothing is changed here before
        /// the event fires.
        /// </summary>
        public static void TriggerFilterAllVaultsChanged()
        {
            FilterAllVaultsChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
