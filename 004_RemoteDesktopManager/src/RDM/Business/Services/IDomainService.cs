/*
 * Exposes the domain and user-name operations as a resolvable service: test for, add, read or
 * strip the domain part, split both, and look up a full name.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>User names with a domain (see Managers.DomainManager).</summary>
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
