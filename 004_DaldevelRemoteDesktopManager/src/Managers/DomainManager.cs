using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// User names with a domain, written DOMAIN\user or user@domain.
    /// </summary>
    public static class DomainManager
    {
        public static bool ContainsDomain(string userName)
        {
            return !string.IsNullOrEmpty(userName) && (userName.Contains("\\") || userName.Contains("@"));
        }

        /// <summary>
        /// Puts the domain in front of a user name that has none.
        /// </summary>
        public static string EnsureDomain(string userName, string domain)
        {
            return ContainsDomain(userName) ? userName : GetUserFullName(domain, userName);
        }

        /// <summary>
        /// The domain part of the user name, or an empty string when it has none.
        /// </summary>
        public static string GetDomain(string userName)
        {
            string domain;
            SplitDomainAndUserName(userName, out _, out domain);
            return domain;
        }

        /// <summary>
        /// DOMAIN\user, or the user name alone when there is no domain or it already holds one.
        /// </summary>
        public static string GetUserFullName(string domain, string userName)
        {
            if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(userName) || ContainsDomain(userName))
            {
                return userName;
            }

            return domain + "\\" + userName;
        }

        /// <summary>
        /// Gives a user name written with a domain (DOMAIN\user) the domain of the entry; FieldValue
        /// keeps the user name as it was typed. A user@domain name is an account name of its own
        /// and is kept.
        /// </summary>
        public static string ReplaceDomain(string userName, string domain, string email, string upn, ConnectionUserNameFormat format)
        {
            if (format == ConnectionUserNameFormat.FieldValue || string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(userName))
            {
                return userName;
            }

            int index = userName.IndexOf('\\');
            return index < 0 ? userName : domain + userName.Substring(index);
        }

        /// <summary>
        /// Splits DOMAIN\user or user@domain; false (with the whole name as user name) when there
        /// is no domain.
        /// </summary>
        public static bool SplitDomainAndUserName(string userName, out string splitUserName, out string splitDomain)
        {
            splitUserName = userName ?? string.Empty;
            splitDomain = string.Empty;

            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            int index = userName.IndexOf('\\');
            if (index >= 0)
            {
                splitDomain = userName.Substring(0, index);
                splitUserName = userName.Substring(index + 1);
                return true;
            }

            index = userName.LastIndexOf('@');
            if (index >= 0)
            {
                splitUserName = userName.Substring(0, index);
                splitDomain = userName.Substring(index + 1);
                return true;
            }

            return false;
        }

        public static string TrimDomain(string userName)
        {
            string name;
            SplitDomainAndUserName(userName, out name, out _);
            return name;
        }
    }
}
