/*
 * Filters the data source's entries against search criteria and keeps named searches in a file of
 * the configuration folder. Each criterion's type picks a descriptor from a fixed table that turns
 * an entry into text to match. Every change to saved searches goes through Update, which reloads
 * the file, applies the change and writes the whole list back under a lock. Names stay unique
 * ignoring case, and no in-memory copy is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The advanced search of the entries of the data source: every criterion of a search must match. Saved searches
    /// are kept in SavedSearches.xml of the configuration folder; they can be exported to and imported from files.
    /// </summary>
    public class AdvancedSearchService : IAdvancedSearchService
    {
        /// <summary>
        /// One descriptor per searchable field; Search ignores a criterion whose type has no entry
        /// here. Dates are compared as invariant yyyy-MM-dd text, and the Filter item joins name,
        /// host, folder, description and keywords with spaces.
        /// </summary>
        private static readonly SearchDescriptor[] Descriptors =
        {
            new SearchDescriptor(SearchItemType.Name, "Name", c => c.Name),
            new SearchDescriptor(SearchItemType.ConnectionType, "Type", c => c.ConnectionType.ToString()),
            new SearchDescriptor(SearchItemType.CreationDate, "Creation date", c => FormatDate(c.CreationDateTime)),
            new SearchDescriptor(SearchItemType.LastUpdateDate, "Last update", c => FormatDate(c.UpdateDateTime)),
            new SearchDescriptor(SearchItemType.Group, "Folder", c => c.Group),
            new SearchDescriptor(SearchItemType.FilterSearchHistoric, "Filter", c => string.Join(" ", c.Name, c.Host, c.Group, c.Description, c.MetaInformation.Keywords)),
        };

        private readonly object sync = new object();

        public string ServiceName => nameof(AdvancedSearchService);

        private static string SavedSearchesFileName => Path.Combine(FileManager.ConfigurationDirectory, "SavedSearches.xml");

        public void CreateSearchParameters(SearchItemParameters searchItemParameters, string name, string description)
        {
            if (searchItemParameters == null || string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            // Cloned so later edits of the caller's object do not change what is saved. A search
            // with the same trimmed name, ignoring case, is replaced, so saving "Servers " over
            // "servers" leaves one entry.
            SearchItemParameters saved = searchItemParameters.Clone();
            saved.Name = name.Trim();
            saved.Description = description ?? string.Empty;
            this.Update(list =>
            {
                list.RemoveAll(s => string.Equals(s.Name, saved.Name, StringComparison.OrdinalIgnoreCase));
                list.Add(saved);
            });
        }

        public SearchItemParameters EditSavedSearch(SearchItemParameters searchItemParameters, SearchItemParameters newSearchItemParameters, string name, string description)
        {
            // The new parameters win when given, and either way a clone is saved. A blank name
            // keeps the clone's own name.
            SearchItemParameters edited = (newSearchItemParameters ?? searchItemParameters)?.Clone();
            if (edited == null)
            {
                return null;
            }

            edited.Name = string.IsNullOrWhiteSpace(name) ? edited.Name : name.Trim();
            edited.Description = description ?? string.Empty;
            string oldName = searchItemParameters?.Name;
            this.Update(list =>
            {
                // Removes both the old and the new name, so renaming onto an existing search
                // replaces it instead of leaving two searches with one name.
                list.RemoveAll(s => string.Equals(s.Name, oldName, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Name, edited.Name, StringComparison.OrdinalIgnoreCase));
                list.Add(edited);
            });

            return edited;
        }

        public void ExportSearchParameters(string path, SearchItemParameters[] searchItemParameters)
        {
            SerializationManager.SaveObjectToFile(path, searchItemParameters ?? new SearchItemParameters[0]);
        }

        public SearchDescriptor GetDescriptor(SearchItemType searchItemType)
        {
            return Descriptors.FirstOrDefault(d => d.SearchItemType == searchItemType);
        }

        /// <summary>Adds the searches of the file to the saved ones (a search of the same name is replaced).</summary>
        public void ImportSearchParameters(string path)
        {
            SearchItemParameters[] imported = File.Exists(path) ? SerializationManager.LoadObjectFromFile<SearchItemParameters[]>(path, true) : null;
            if (imported == null)
            {
                return;
            }

            this.Update(list =>
            {
                // Null and unnamed searches are skipped. When the file holds two searches of one
                // name, the later one stays.
                foreach (SearchItemParameters search in imported.Where(s => s != null && !string.IsNullOrWhiteSpace(s.Name)))
                {
                    list.RemoveAll(s => string.Equals(s.Name, search.Name, StringComparison.OrdinalIgnoreCase));
                    list.Add(search);
                }
            });
        }

        public bool IsSearchParametersExists(string name)
        {
            lock (this.sync)
            {
                // Reads the file again on each call; nothing is cached.
                return this.Load().Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public Connection[] Search(SearchItemParameters parameters)
        {
            Connection[] connections = Kernel.ConnectionService.Connections ?? new Connection[0];
            // No criteria means no filtering: the whole entry array from the connection service is
            // returned.
            if (parameters == null || parameters.Data.Count == 0)
            {
                return connections;
            }

            // Every criterion must match. A criterion with no descriptor counts as matched, and
            // null entries are dropped.
            return connections.Where(c => c != null && parameters.Data.All(item => this.GetDescriptor(item.SearchItemType)?.IsMatch(c, item.Value) ?? true)).ToArray();
        }

        private static string FormatDate(DateTime? date)
        {
            return date.HasValue ? date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty;
        }

        private List<SearchItemParameters> Load()
        {
            // A missing file gives an empty list, and null items read from the file are dropped.
            SearchItemParameters[] saved = File.Exists(SavedSearchesFileName) ? SerializationManager.LoadObjectFromFile<SearchItemParameters[]>(SavedSearchesFileName, true) : null;
            return (saved ?? new SearchItemParameters[0]).Where(s => s != null).ToList();
        }

        private void Update(Action<List<SearchItemParameters>> change)
        {
            lock (this.sync)
            {
                // Load, change and save run under one lock so two updates through this instance
                // cannot interleave and lose one of the changes.
                List<SearchItemParameters> list = this.Load();
                change(list);
                SerializationManager.SaveObjectToFile(SavedSearchesFileName, list.ToArray());
            }
        }
    }
}
