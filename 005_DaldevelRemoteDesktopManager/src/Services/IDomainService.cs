/*
 * String helpers for user names that carry a domain: testing for, extracting, adding and trimming
 * the domain, and splitting it off with a bool result and out parameters.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDomainService : IService
    {
        bool ContainsDomain(string username);
        string EnsureDomain(string userName, string domain);
        string GetDomain(string userName);
        string GetUserFullName(string domain, string username);
        bool SplitDomainAndUserName(string userName, out string splitUserName, out string splitDomain);
        string TrimDomain(string userName);
    }
}
