/*
 * Looks up keywords for a keyword string, as an array, or as a SortableBindingList when
 * connections are also passed.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IKeywordsService : IService
    {
        Keyword[] GetKeywords(string currentKeywords);
        SortableBindingList<Keyword> GetKeywords(string currentKeywords, Connection[] connections);
    }
}
