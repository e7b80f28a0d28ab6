/*
 * Maps the column headers of a password CSV export onto this program's standard import fields by
 * comparing lowercased header text against keyword tables. Each field has an exact-match table and
 * a shorter substring table. MapNameToStandardField tries every exact table in a fixed order. Only
 * when fuzzy matching is allowed does it fall back to MapNameSubstringToStandardField, which tests
 * substrings in its own, different order. GetNewHeader and GetMapping both build on that
 * single-header lookup, and GetMapping also lets exact matches outrank fuzzy ones. GenerateMapping
 * does a separate exact-only pass that produces CsvImportManager mappings, and all tables are
 * static and read-only, so none of these methods keeps state between calls.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    /// <summary>
    /// Supplies the column mapping for its CsvPasswordImporter base through GetMapping; the public
    /// static helpers need no instance.
    /// </summary>
    public class GenericLoginCsvImporter : CsvPasswordImporter
    {
        /// <summary>
        /// Exact header names, all lowercase, for the password column; a header matches only when
        /// its lowercased text equals one of them.
        /// </summary>
        private static readonly string[] Passwords = new[]
        {
            "password",
            "pass word",
            "passphrase",
            "pass phrase",
            "pass",
            "code word",
            "codeword",
            "secret",
            "secret word",
            "key",
            "keyword",
            "key word",
            "keyphrase",
            "key phrase",
            "form_pw",
            "wppassword",
            "pin",
            "pwd",
            "pw",
            "pword",
            "serial",
            "serial#",
            "webpassword",
            "credentialpassword"
        };

        /// <summary>
        /// Tried only in fuzzy mode: a header whose lowercased text contains one of these maps to
        /// Password, e.g. "Admin Password" through "pass", unless a table earlier in the substring
        /// order matched first.
        /// </summary>
        private static readonly string[] SubstrPasswords = new[] { "pass", "code", "secret", "key", "pw", "pin" };

        /// <summary>
        /// Exact host names; GenerateMapping merges them with Urls so a host header feeds its Url
        /// mapping, while MapNameToStandardField returns HostField for them.
        /// </summary>
        private static readonly string[] Hosts = new[] { "host", "machine name", "machinename", "computer", "server" };

        /// <summary>
        /// Tested next to last in the substring search, after the Url table, so a host-like header
        /// that also contains a URL word is treated as a Url.
        /// </summary>
        private static readonly string[] SubstrHosts = new[] { "host", "computer", "server", "machine" };

        /// <summary>
        /// Includes mail and login forms, so an "E-Mail" column is treated as the user name.
        /// </summary>
        private static readonly string[] UserNames = new[]
        {
            "user",
            "user name",
            "username",
            "email",
            "e-mail",
            "userid",
            "user id",
            "login",
            "logon",
            "form_loginname",
            "wpname",
            "mail",
            "loginid",
            "login id",
            "nom",
            "webusername",
            "credentialusername"
        };

        private static readonly string[] SubstrUserNames = new[] { "user", "login", "mail" };

        private static readonly string[] Groups = new[] { "group", "grp", "section" };

        /// <summary>
        /// Groups come first in both search orders, so any header containing "group", "grp" or
        /// "section" is a group even in fuzzy mode.
        /// </summary>
        private static readonly string[] SubstrGroups = new[] { "group", "grp", "section" };

        /// <summary>
        /// Domains are checked last in both search orders, and GenerateMapping does not consult
        /// them at all.
        /// </summary>
        private static readonly string[] Domains = new[] { "domain", "webdomain", "credentialdomain" };

        private static readonly string[] SubstrDomains = new[] { "domain" };

        /// <summary>
        /// Contains the bare "name", so an exact "Name" header becomes the name field; "user name"
        /// sits in UserNames instead.
        /// </summary>
        private static readonly string[] Names = new[]
        {
            "title",
            "system",
            "account",
            "entry",
            "item",
            "itemname",
            "item name",
            "subject",
            "service",
            "servicename",
            "service name",
            "head",
            "heading",
            "card",
            "product",
            "provider",
            "bank",
            "seite",
            "name",
            "display name",
            "displayname"
        };

        /// <summary>
        /// Tried second in fuzzy mode, before passwords and user names, so "Account Key" maps to
        /// Name through "account" rather than to Password through "key".
        /// </summary>
        private static readonly string[] SubstrNames = new[]
        {
            "title",
            "system",
            "account",
            "entry",
            "item",
            "subject",
            "service",
            "head"
        };

        private static readonly string[] Urls = new[]
        {
            "url",
            "hyper link",
            "hyperlink",
            "link",
            "address",
            "hyper ref",
            "href",
            "web",
            "website",
            "web site",
            "site",
            "ort"
        };

        /// <summary>
        /// Checked before descriptions, hosts and domains in the substring search.
        /// </summary>
        private static readonly string[] SubstrUrls = new[] { "url", "link", "address", "hyper ref", "href", "web", "site" };

        private static readonly string[] Descriptions = new[]
        {
            "note",
            "notes",
            "comment",
            "comments",
            "memo",
            "description",
            "free form",
            "freeform",
            "free text",
            "freetext",
            "free"
        };

        private static readonly string[] SubstrDescriptions = new[] { "note", "comment", "memo", "description", "free" };
        /// <summary>
        /// Exact-only names for the entry type and subtype columns; only GenerateMapping reads
        /// these two tables and the EntrySubTypes one below.
        /// </summary>
        private static readonly string[] EntryTypes = new[] { "entrytype", "connectiontype", "sessiontype" };
        private static readonly string[] EntrySubTypes = new[] { "entrysubtype", "connectionsubtype", "sessionsubtype" };

        /// <summary>
        /// Standard field names returned by the mapping methods and used as default column names
        /// when no header matches; the switch in GetMapping compares against these constants.
        /// </summary>
        public const string ConnectionSubTypeField = "ConnectionSubType";
        public const string ConnectionTypeNameField = "ConnectionType";
        public const string DescriptionField = "Description";
        public const string DomainField = "Domain";
        public const string GroupField = "Group";
        public const string HostField = "Host";
        public const string NameField = "Name";
        public const string PasswordField = "Password";
        public const string PortField = "Port";
        public const string SubModeField = "SubMode";
        public const string TemplateField = "Template";
        public const string UrlField = "Url";
        public const string UserNameField = "UserName";


        /// <summary>
        /// Generate a CSV import mapping using fuzzy mapping based on the header. Standard import returned
        /// </summary>
        /// <param name="headers"></param>
        /// <returns></returns>
        public static CsvImportManager.CsvImportMapping[] GenerateMapping(string[] headers)
        {
            // Every field starts at its default column name, so a CSV without any recognizable
            // header still gets a full mapping.
            List<CsvImportManager.CsvImportMapping> ret = new List<CsvImportManager.CsvImportMapping>();
            var description = DescriptionField;
            var group = GroupField;
            var name = NameField;
            // The default for the user name here is the literal "Username", not UserNameField.
            var userName = "Username";
            var password = PasswordField;
            var url = UrlField;
            var entryType = "EntryType";
            var entrySubType = "EntrySubType";

            // Hosts and Urls are concatenated so a header from either table sets the single Url
            // mapping; for headers ["Server","Website"] the later "Website" wins.
            var hostsAndUrls = new string[Hosts.Length + Urls.Length];
            Array.Copy(Hosts, hostsAndUrls, Hosts.Length);
            Array.Copy(Urls, 0, hostsAndUrls, Hosts.Length, Urls.Length);

            foreach (var strHeader in headers)
            {
                // The lookup uses the lowercased text, but the original header text is what gets
                // stored, so the mapping keeps the column's own spelling.
                var strFind = strHeader.ToLower();
                // The test asks whether a known keyword equals the lowercased header, so "user"
                // matches the "user" entry, but a header like "user login" matches nothing. Each
                // later matching header overwrites the earlier one, so the last match wins.
                description = Descriptions.Any(x => x == strFind) ? strHeader : description;
                group = Groups.Any(x => x == strFind) ? strHeader : group;
                name = Names.Any(x => x == strFind) ? strHeader : name;
                userName = UserNames.Any(x => x == strFind) ? strHeader : userName;
                password = Passwords.Any(x => x == strFind) ? strHeader : password;
                url = hostsAndUrls.Any(x => x == strFind) ? strHeader : url;
                entryType = EntryTypes.Any(x => x == strFind) ? strHeader : entryType;
                entrySubType = EntrySubTypes.Any(x => x == strFind) ? strHeader : entrySubType;

            }

            // Eight mappings are emitted in a fixed order, one per ImportProperty, with no Domain
            // or Host entry. With headers ["Title","Pwd"] the result names "Title" for Title and
            // "Pwd" for Password, and every other property keeps its default.
            ret.Add(new CsvImportManager.CsvImportMapping() { ImportProperty = ImportProperty.Description, MappingField = description });
            ret.Add(new CsvImportManager.CsvImportMapping() { ImportProperty = ImportProperty.Group, MappingField = group });
            ret.Add(new CsvImportManager.CsvImportMapping() { ImportProperty = ImportProperty.Title, MappingField = name });
            ret.Add(new CsvImportManager.CsvImportMapping() { ImportProperty = ImportProperty.Password, MappingField = password });
            ret.Add(new CsvImportManager.CsvImportMapping() { ImportProperty = ImportProperty.Username, MappingField = userName });
            ret.Add(new CsvImportManager.CsvImportMapping() { ImportProperty = ImportProperty.Url, MappingField = url });
            ret.Add(new CsvImportManager.CsvImportMapping() { ImportProperty = ImportProperty.EntryType, MappingField = entryType });
            ret.Add(new CsvImportManager.CsvImportMapping() { ImportProperty = ImportProperty.EntrySubType, MappingField = entrySubType });

            return ret.ToArray();
        }


        /// <summary>
        /// Uses fuzzy maps to determine the likely names of each header.
        /// E.g. "user", "username", and "email" all point to username.
        /// </summary>
        /// <param name="csvHeader"></param>
        /// <param name="allowFuzzy"></param>
        /// <returns></returns>
        public static string[] GetNewHeader(string[] csvHeader, bool allowFuzzy)
        {
            // Rewrites the caller's array in place and returns that same array; a header with no
            // match keeps its text. For example ["E-Mail","Pwd","Misc"] becomes
            // ["UserName","Password","Misc"] whether or not fuzzy matching is on.
            for (var i = 0; i < csvHeader.Length; i++)
            {
                // The fuzzy flag is discarded here, so exact and substring matches rename a column
                // alike.
                var strName = MapNameToStandardField(csvHeader[i], allowFuzzy, out _);
                if (!string.IsNullOrEmpty(strName))
                {
                    csvHeader[i] = strName;
                }
            }

            return csvHeader;
        }



        /// <summary>
        /// Returns a normalized name for a CSV header name so  we can migrate data from various applications
        /// </summary>
        /// <param name="strName">The name to normalize</param>
        public static string MapNameToStandardField(string strName, bool allowFuzzy, out bool isFuzzyMatch)
        {
            // Assigned first so every return path, including the empty-input one, reports a
            // non-fuzzy result.
            isFuzzyMatch = false;
            if (string.IsNullOrEmpty(strName))
                return string.Empty;

            var strValue = strName.ToLower();

            // Exact tables are tried in this order and the first hit returns, so a header listed
            // in two tables would go to the earlier one.
            if (Array.IndexOf(Groups, strValue) >= 0)
            {
                return GroupField;
            }

            if (Array.IndexOf(Names, strValue) >= 0)
            {
                return NameField;
            }

            if (Array.IndexOf(UserNames, strValue) >= 0)
            {
                return UserNameField;
            }

            if (Array.IndexOf(Passwords, strValue) >= 0)
            {
                return PasswordField;
            }

            if (Array.IndexOf(Urls, strValue) >= 0)
            {
                return UrlField;
            }

            if (Array.IndexOf(Descriptions, strValue) >= 0)
            {
                return DescriptionField;
            }

            // Hosts are tested after Urls and Descriptions; HostField has no case in GetMapping,
            // so there a host header maps to nothing.
            if (Array.IndexOf(Hosts, strValue) >= 0)
            {
                return HostField;
            }

            if (Array.IndexOf(Domains, strValue) >= 0)
            {
                return DomainField;
            }

            //Try for a fuzzy match.
            if (allowFuzzy)
            {
                // Reached only when no exact table matched; the substring search receives the
                // original string and lowercases it itself.
                var strFuzzyMatch = MapNameSubstringToStandardField(strName);
                if (!string.IsNullOrEmpty(strFuzzyMatch))
                {
                    isFuzzyMatch = true;
                    return strFuzzyMatch;
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// Return import mapping based on header names
        /// </summary>
        /// <param name="csvHeader"></param>
        /// <returns></returns>
        protected override CsvPasswordImporter.CsvImportMapping GetMapping(string[] csvHeader)
        {
            // Each field starts empty so AssignHeaderIfNotFuzzyOrByFuzzyIfEmpty can tell whether a
            // fuzzy match may still claim it.
            var strGroupField = string.Empty;
            var strNameField = string.Empty;
            var strUrlField = string.Empty;
            var strUserNameField = string.Empty;
            var strDomainField = string.Empty;
            var strPasswordField = string.Empty;
            var strDescriptionField = string.Empty;

            foreach (var strName in csvHeader)
            {
                // Fuzzy matching is always enabled here; the returned flag decides precedence in
                // the switch below.
                var strNewName = MapNameToStandardField(strName, true, out var isFuzzyMatch);

                if (string.IsNullOrEmpty(strNewName))
                {
                    continue;
                }

                // For ["Login Name","Username"] the fuzzy "Login Name" fills the user name first,
                // then the exact "Username" replaces it; in the reverse order the exact match
                // stays.
                switch (strNewName)
                {
                    case GroupField:
                        strGroupField = AssignHeaderIfNotFuzzyOrByFuzzyIfEmpty(strGroupField, strName, isFuzzyMatch);
                        break;
                    case NameField:
                        strNameField = AssignHeaderIfNotFuzzyOrByFuzzyIfEmpty(strNameField, strName, isFuzzyMatch);
                        break;
                    case UrlField:
                        strUrlField = AssignHeaderIfNotFuzzyOrByFuzzyIfEmpty(strUrlField, strName, isFuzzyMatch);
                        break;
                    case UserNameField:
                        strUserNameField = AssignHeaderIfNotFuzzyOrByFuzzyIfEmpty(strUserNameField, strName, isFuzzyMatch);
                        break;
                    case DomainField:
                        strDomainField = AssignHeaderIfNotFuzzyOrByFuzzyIfEmpty(strDomainField, strName, isFuzzyMatch);
                        break;
                    case PasswordField:
                        strPasswordField = AssignHeaderIfNotFuzzyOrByFuzzyIfEmpty(strPasswordField, strName, isFuzzyMatch);
                        break;
                    case DescriptionField:
                        strDescriptionField = AssignHeaderIfNotFuzzyOrByFuzzyIfEmpty(strDescriptionField, strName, isFuzzyMatch);
                        break;
                }
            }

            // Fields no header claimed fall back to the standard column name, e.g. "Group", so
            // none of the seven values passed on is empty.
            if (string.IsNullOrEmpty(strGroupField))
                strGroupField = GroupField;
            if (string.IsNullOrEmpty(strNameField))
                strNameField = NameField;
            if (string.IsNullOrEmpty(strUrlField))
                strUrlField = UrlField;
            if (string.IsNullOrEmpty(strUserNameField))
                strUserNameField = UserNameField;
            if (string.IsNullOrEmpty(strDomainField))
                strDomainField = DomainField;
            if (string.IsNullOrEmpty(strPasswordField))
                strPasswordField = PasswordField;
            if (string.IsNullOrEmpty(strDescriptionField))
                strDescriptionField = DescriptionField;

            // The values passed are original header strings, not normalized names, in the order
            // group, name, url, user name, domain, password, description.
            return new CsvPasswordImporter.CsvImportMapping(strGroupField, strNameField, strUrlField, strUserNameField, strDomainField, strPasswordField, strDescriptionField);
        }

        /// <summary>
        /// An exact match always takes the header; a fuzzy match only takes it when no header was assigned yet
        /// </summary>
        /// <param name="groupField"></param>
        /// <param name="header"></param>
        /// <param name="isFuzzyMatch"></param>
        private static string AssignHeaderIfNotFuzzyOrByFuzzyIfEmpty(string groupField, string header, bool isFuzzyMatch)
        {
            // Among exact matches the last one wins, among fuzzy matches the first one wins, and a
            // fuzzy match never displaces an exact one. The parameter named groupField holds the
            // current value of whichever field is being set.
            if (!isFuzzyMatch)
            {
                return header;
            }

            return string.IsNullOrEmpty(groupField) ? header : groupField;
        }

        private static string MapNameSubstringToStandardField(string strName)
        {
            // Null yields the same empty string as a failed search.
            if (strName == null)
                return string.Empty;
            var strValue = strName.ToLower();

            // This order differs from the exact search: names precede passwords and passwords
            // precede user names, so "UserPassword" maps to Password rather than UserName.
            foreach (var str in SubstrGroups)
            {
                if (strValue.Contains(str))
                    return GroupField;
            }
            foreach (var str in SubstrNames)
            {
                if (strValue.Contains(str))
                    return NameField;
            }
            foreach (var str in SubstrPasswords)
            {
                if (strValue.Contains(str))
                    return PasswordField;
            }
            foreach (var str in SubstrUserNames)
            {
                if (strValue.Contains(str))
                    return UserNameField;
            }
            // Urls precede hosts, so "Server Address" maps to Url through "address" before
            // "server" is tried.
            foreach (var str in SubstrUrls)
            {
                if (strValue.Contains(str))
                    return UrlField;
            }
            foreach (var str in SubstrDescriptions)
            {
                if (strValue.Contains(str))
                    return DescriptionField;
            }
            foreach (var str in SubstrHosts)
            {
                if (strValue.Contains(str))
                    return HostField;
            }
            foreach (var str in SubstrDomains)
            {
                if (strValue.Contains(str))
                    return DomainField;
            }

            // An empty result is what MapNameToStandardField treats as no match.
            return string.Empty;
        }
    }
}
