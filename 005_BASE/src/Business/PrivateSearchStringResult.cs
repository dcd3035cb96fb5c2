/*
 * Holds the connection ids found by a private vault search, each tagged as an exact or similar
 * match, and picks one of them. GetConnectionID prefers exact matches. It may ask the user through
 * the private connection service when there are several, or only similar ones. When nothing
 * applies it returns the empty Guid as text.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PrivateSearchStringResult
    {
        #region Fields
        private List<(string, PrivateSearchStringResultType)> instances;
        #endregion

        #region Constructors and Destructors
        public PrivateSearchStringResult(List<(string, PrivateSearchStringResultType)> instances)
        {
            this.Instances = instances;
        }
        #endregion

        #region Public Properties
        public PrivateSearchStringResultType Type { get; set; }

        public List<(string, PrivateSearchStringResultType)> Instances
        {
            get
            {
                // With no list set, every read sees a new one-element list holding the empty Guid
                // tagged None. Changes made to that returned list are not stored.
                return this.instances ?? new List<(string, PrivateSearchStringResultType)>
                {
                    (Guid.Empty.ToString(), PrivateSearchStringResultType.None)
                };
            }
            set { this.instances = value; }
        }
        #endregion

        #region Methods
        public string GetConnectionID(bool prompt = false)
        {
            // Only an empty, non-null list stops here. For a null list the lifted comparison is
            // false, and the default None entry from Instances, which matches neither filter, goes
            // through the checks below.
            if (this.instances?.Count < 1)
            {
                return Guid.Empty.ToString();
            }

            var exactMatches = this.Instances
                .Where(i => i.Item2 == PrivateSearchStringResultType.Exact)
                .Select(s => s.Item1)
                .ToList();

            if (exactMatches.Count < 1)
            {
                // Without an exact match, similar matches are offered only when the option is on
                // and prompt is true. Otherwise the empty Guid is returned.
                if (!Kernel.OptionService.Options.SearchForSimilarCredentialsOnEmptyPrivateVaultSearchResult || !prompt)
                {
                    return Guid.Empty.ToString();
                }

                var similarMatches = this.Instances
                    .Where(i => i.Item2 == PrivateSearchStringResultType.Similar)
                    .Select(s => s.Item1)
                    .ToList();

                return Kernel.PrivateConnectionService.SelectConnectionFromList(similarMatches);
            }

            // One exact match, or no prompting, returns the first exact id. Example: three exact
            // matches with prompt false return the first in list order.
            if (exactMatches.Count == 1 || !prompt)
            {
                return exactMatches[0];
            }

            return Kernel.PrivateConnectionService.SelectConnectionFromList(exactMatches);
        }
        #endregion
    }
}
