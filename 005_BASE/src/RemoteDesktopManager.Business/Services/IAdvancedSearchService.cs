using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using System;

    /// <summary>
    /// The interface of the Advanced Search add on service
    /// </summary>
    public interface IAdvancedSearchService : IService
    {
        /// <summary>
        /// Creates the search parameters.
        /// </summary>
        /// <param name="searchItemParameters">The search item parameters.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        void CreateSearchParameters(SearchItemParameters searchItemParameters, string name, string description);

        /// <summary>
        /// Edits the saved search.
        /// </summary>
        /// <param name="searchItemParameters">The search item parameters.</param>
        /// <param name="newSearchItemParameters">The new search item parameters.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <returns>The SearchItemParameters.</returns>
        SearchItemParameters EditSavedSearch(SearchItemParameters searchItemParameters, SearchItemParameters newSearchItemParameters, string name, string description);

        /// <summary>
        /// Exports the search parameters.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="searchItemParameters">The search item parameters.</param>
        void ExportSearchParameters(string path, SearchItemParameters[] searchItemParameters);

        /// <summary>
        /// Gets the descriptor.
        /// </summary>
        /// <param name="searchItemType">Type of the search item.</param>
        /// <returns>The SearchDescriptor.</returns>
        SearchDescriptor GetDescriptor(SearchItemType searchItemType);

        /// <summary>
        /// Imports the search parameters.
        /// </summary>
        /// <param name="path">The path.</param>
        void ImportSearchParameters(string path);

        /// <summary>
        /// Determines whether [is search parameters exists] [the specified name].
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>True if search parameters exists, else false.</returns>
        bool IsSearchParametersExists(string name);

        /// <summary>
        /// Searches the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The Connection array.</returns>
        Connection[] Search(SearchItemParameters parameters);
    }
}
