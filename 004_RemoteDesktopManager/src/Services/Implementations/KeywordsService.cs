/*
 * Passes keyword lookups straight to KeywordsManager and keeps no state of its own.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Keywords (tags) of entries (see <see cref="KeywordsManager"/>).</summary>
    public class KeywordsService : IKeywordsService
    {
        public string ServiceName => nameof(KeywordsService);

        public Keyword[] GetKeywords(string currentKeywords)
        {
            return KeywordsManager.GetKeywords(currentKeywords);
        }

        /// <summary>
        /// Unlike the overload above, this one also takes the entries and gives a sortable list
        /// that a grid can bind to.
        /// </summary>
        public SortableBindingList<Keyword> GetKeywords(string currentKeywords, Connection[] connections)
        {
            return KeywordsManager.GetKeywords(currentKeywords, connections);
        }
    }
}
