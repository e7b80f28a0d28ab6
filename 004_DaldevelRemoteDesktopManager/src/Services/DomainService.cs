/*
 * Handles domain and user-name strings by delegating each operation to the static DomainManager.
 * The operations are testing for, adding, extracting, trimming and splitting a domain, and looking
 * up a user's full name from a domain and user name.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DomainService : IDomainService
    {
        public string ServiceName
        {
            get
            {
                return "DomainService";
            }
        }

        public bool ContainsDomain(string username)
        {
            return DomainManager.ContainsDomain(username);
        }

        public string EnsureDomain(string userName, string domain)
        {
            return DomainManager.EnsureDomain(userName, domain);
        }

        public string GetDomain(string userName)
        {
            return DomainManager.GetDomain(userName);
        }

        public string GetUserFullName(string domain, string username)
        {
            return DomainManager.GetUserFullName(domain, username);
        }

        /// <summary>
        /// Returns the manager's bool and passes both out parameters straight through. Their values
        /// on a false result are whatever DomainManager assigns to them.
        /// </summary>
        public bool SplitDomainAndUserName(string userName, out string splitUserName, out string splitDomain)
        {
            return DomainManager.SplitDomainAndUserName(userName, out splitUserName, out splitDomain);
        }

        public string TrimDomain(string userName)
        {
            return DomainManager.TrimDomain(userName);
        }
    }
}
