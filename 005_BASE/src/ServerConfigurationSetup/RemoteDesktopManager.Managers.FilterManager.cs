/*
 * Decides whether each connection stays visible while the navigation filter text is set, and keeps
 * the list of recent filter strings. Include first applies the category and favourite options, the
 * sub-connection and group-content rules, then hands the text test to the private IncludeFilter.
 * That method splits the text into terms joined by && or || and checks each term against many
 * connection fields through the public IncludeFilter overload. Both the filter text and the field
 * values pass through ToCaseInsensitiveFilter so they compare alike. The parsed terms are cached
 * in static fields keyed on the last normalized filter text.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class FilterManager
    {
        /// <summary>
        /// Terms produced by splitting lastRegexFilter on the operators, each trimmed; reused until
        /// the normalized filter text changes.
        /// </summary>
        private static string[] filters;
        /// <summary>
        /// Normalized filter text that filters and operators were built from; null until the first
        /// filter containing an operator is evaluated.
        /// </summary>
        private static string lastRegexFilter;
        /// <summary>
        /// The &amp;&amp; and || tokens in the order they appear, so operators[i - 1] is the one
        /// between filters[i - 1] and filters[i].
        /// </summary>
        private static string[] operators;
        /// <summary>
        /// Matches exactly two ampersands or two pipes; a single &amp; or | is not an operator and
        /// stays inside a term.
        /// </summary>
        private static readonly Regex regex = new Regex("\\&{2}|\\|{2}");

        /// <summary>
        /// Raised by RefreshFilterItems with a null sender whenever the recent-filter list is
        /// changed by AddFilter.
        /// </summary>
        public static event EventHandler FilterListChanged;

        /// <summary>
        /// Reads the main form's filter box and trims it; returns null when no main form exists,
        /// and the setter does nothing in that case.
        /// </summary>
        public static string Filter
        {
            get
            {
                if (UIService.FrmMain == null)
                {
                    return null;
                }
                string str = UIService.FrmMain.Filter;
                if (str != null)
                {
                    str = str.Trim();
                }
                return str;
            }
            set
            {
                if (UIService.FrmMain == null)
                {
                    return;
                }
                UIService.FrmMain.Filter = value;
            }
        }

        public static bool IsFiltering { get; set; }

        public static string LastAppliedFilter { get; set; }

        /// <summary>
        /// Moves host to the front of the recent-filter history, keeping at most FilterMaxItem
        /// entries. Blank or whitespace-only input is ignored, but a non-blank host is stored
        /// untrimmed. Removing before inserting means a repeated string is moved rather than
        /// duplicated. Example with max 3: [a, b, c] plus b gives [b, a, c]; then adding d gives
        /// [d, b, a, c], and the loop drops c.
        /// </summary>
        public static void AddFilter(string host)
        {
            if (string.IsNullOrEmpty(StringUtils.NullToEmpty(host).Trim()))
            {
                return;
            }
            // A maximum below one disables the history: the list is cleared, or nothing happens at
            // all if it is already empty.
            if (OptionService.Options.FilterMaxItem < 1)
            {
                if (OptionService.OptionExtension.Filters.Count <= 0)
                {
                    return;
                }
                OptionService.OptionExtension.Filters.Clear();
            }
            else
            {
                OptionService.OptionExtension.Filters.Remove(host);
                OptionService.OptionExtension.Filters.Insert(0, host);
                while (OptionService.OptionExtension.Filters.Count > OptionService.Options.FilterMaxItem)
                {
                    OptionService.OptionExtension.Filters.RemoveAt(OptionService.OptionExtension.Filters.Count - 1);
                }
            }
            // Listeners are notified before the options are saved, in both the clearing and the
            // inserting paths.
            RefreshFilterItems();
            OptionService.SaveOptions(false);
        }

        /// <summary>
        /// Full visibility test for one connection, checked in this order: null is hidden; without
        /// a main form everything is shown; a parent with a matching child is shown; excluded
        /// categories are hidden; a connection whose group passes is shown; otherwise the text
        /// filter decides. Because the child test comes first, a parent is kept even when its own
        /// type is excluded or it is not a favourite.
        /// </summary>
        public static bool Include(Business.Connection connection, bool disableCheckSubConnection = false)
        {
            if (connection == null)
            {
                return false;
            }
            if (UIService.FrmMain == null)
            {
                return true;
            }
            // Callers can pass true to skip the child search; the recursive calls in this class
            // always pass false, so the search covers every level of children.
            if (!disableCheckSubConnection && FilterManager.IncludeSubConnection(connection))
            {
                return true;
            }
            if (OptionService.Options.IncludeOnlyFavoriteOnlyInFilter && !FavoriteManager.IsFavorite(connection, FavoriteView.All))
            {
                return false;
            }
            if (!OptionService.Options.IncludeSessionsInFilter && ConnectionDefinitionManager.IsSessionType(connection, false))
            {
                return false;
            }
            if (!OptionService.Options.IncludeCredentialsInFilter && ConnectionDefinitionManager.IsCredentialType(connection, false))
            {
                return false;
            }
            if (!OptionService.Options.IncludeVPNInFilter && ConnectionDefinitionManager.IsVPNType(connection, false))
            {
                return false;
            }
            if (!OptionService.Options.IncludeDataEntryInFilter && ConnectionDefinitionManager.IsDataEntryType(connection, false))
            {
                return false;
            }
            if (!OptionService.Options.IncludeSessionToolsInFilter && ConnectionDefinitionManager.IsSessionScriptToolType(connection, false))
            {
                return false;
            }
            if (!OptionService.Options.IncludeDocumentsInFilter && ConnectionDefinitionManager.IsDocumentType(connection, false))
            {
                return false;
            }
            if (!OptionService.Options.IncludeContactsInFilter && ConnectionDefinitionManager.IsContactType(connection, false))
            {
                return false;
            }
            if (!OptionService.Options.IncludeSyncInFilter && ConnectionDefinitionManager.IsSyncType(connection, false))
            {
                return false;
            }
            // Runs after the category exclusions, so an excluded type stays hidden even when its
            // group passes.
            if (FilterManager.IncludeGroupContent(connection))
            {
                return true;
            }
            return FilterManager.IncludeFilter(connection);
        }

        /// <summary>
        /// Tests one term against the connection's fields by substring and returns at the first
        /// hit; an empty term matches everything. The term must already be normalized by
        /// ToCaseInsensitiveFilter: only the field values are normalized here, so with
        /// case-insensitive filtering a lowercase term never matches. Example: term "SRV" against
        /// the name "web-srv01", which becomes "WEB-SRV01", returns true.
        /// </summary>
        public static bool IncludeFilter(Business.Connection connection, string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return true;
            }
            // Shortcuts are rejected before any field is tested, but the shortcut root is still
            // tested normally.
            if (!OptionService.Options.IncludeShortcutsInFilter && connection.IsShortcut && !connection.IsShortcutRoot)
            {
                return false;
            }
            if (OptionService.Options.FilterIgnoreDiacriticalMarks)
            {
                filter = StringUtils.RemoveDiacritics(filter);
            }
            // The formatted name is tested whatever the options say; every later field is tested
            // only when its option is on.
            if (FilterManager.ToCaseInsensitiveFilter(connection.NameFormatted).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeTypeInFilter && FilterManager.ToCaseInsensitiveFilter(connection.ConnectionTypeName).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeGroupInFilter && FilterManager.ToCaseInsensitiveFilter(connection.GroupMain).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeHostInFilter && (FilterManager.ToCaseInsensitiveFilter(connection.Host).Contains(filter) || FilterManager.ToCaseInsensitiveFilter(connection.HostExtended).Contains(filter)))
            {
                return true;
            }
            if (OptionService.Options.IncludeUrlInFilter && FilterManager.ToCaseInsensitiveFilter(connection.HostUrl).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeAlternateHostInFilter && FilterManager.ToCaseInsensitiveFilter(connection.AlternateHosts).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeKeywordInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Keywords).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeInformationNotesInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Notes).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeContactReferenceInFilter && FilterManager.ToCaseInsensitiveFilter(connection.ContactReference).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeContactNameInFilter && (FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.FirstName).Contains(filter) || FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.LastName).Contains(filter)))
            {
                return true;
            }
            if (OptionService.Options.IncludeInformationDomainInFilter && (FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Domain).Contains(filter) || FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Domain).Contains(filter)))
            {
                return true;
            }
            if (OptionService.Options.IncludeInformationIPInFilter && (FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.IP).Contains(filter) || FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.IP).Contains(filter)))
            {
                return true;
            }
            if (OptionService.Options.IncludeInformationSiteInFilter && (FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Site).Contains(filter) || FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Site).Contains(filter)))
            {
                return true;
            }
            if (OptionService.Options.IncludeCustomerNumberInFilter && (FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.CustomerNumber).Contains(filter) || FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.CustomerNumber).Contains(filter)))
            {
                return true;
            }
            if (OptionService.Options.IncludeAddressInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Address).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeCityInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.City).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeCompanyInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Company).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeCountryInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Country).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeEmailInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Email).Contains(filter))
            {
                return true;
            }
            // For a multi-credential credential entry, each non-null item of the password list is
            // tested by its user instead of a single extracted user name; a null list tests
            // nothing.
            if (OptionService.Options.IncludeUserNameInFilter)
            {
                if (connection.ConnectionType != ConnectionType.Credential || connection.Credentials.CredentialType != CredentialResolverConnectionType.MultiCredentials)
                {
                    if (FilterManager.ToCaseInsensitiveFilter(ConnectionService.ExtractUserName(connection, false)).Contains(filter))
                    {
                        return true;
                    }
                }
                else if (connection.Credentials.PasswordList != null)
                {
                    foreach (Business.PasswordListItem passwordList in connection.Credentials.PasswordList)
                    {
                        if (passwordList == null || !FilterManager.ToCaseInsensitiveFilter(passwordList.User).Contains(filter))
                        {
                            continue;
                        }
                        return true;
                    }
                }
            }
            // Same split as for user names, using each password list item's domain.
            if (OptionService.Options.IncludeDomainInFilter)
            {
                if (connection.ConnectionType != ConnectionType.Credential || connection.Credentials.CredentialType != CredentialResolverConnectionType.MultiCredentials)
                {
                    if (FilterManager.ToCaseInsensitiveFilter(ConnectionService.ExtractDomain(connection, false)).Contains(filter))
                    {
                        return true;
                    }
                }
                else if (connection.Credentials.PasswordList != null)
                {
                    foreach (Business.PasswordListItem passwordList1 in connection.Credentials.PasswordList)
                    {
                        if (passwordList1 == null || !FilterManager.ToCaseInsensitiveFilter(passwordList1.Domain).Contains(filter))
                        {
                            continue;
                        }
                        return true;
                    }
                }
            }
            if (OptionService.Options.IncludeFaxInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Fax).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludePhoneInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Phone).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeWorkPhoneInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.WorkPhone).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeCellInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.Cell).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeStateInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.State).Contains(filter))
            {
                return true;
            }
            if (OptionService.Options.IncludeZipCodeInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.ZipCode).Contains(filter))
            {
                return true;
            }
            // One option covers both the serial number in the meta information and the data
            // entry's software serials.
            if (OptionService.Options.IncludeSerialInFilter && (FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.SerialNumber).Contains(filter) || FilterManager.ToCaseInsensitiveFilter(connection.DataEntry.SoftwareSerials).Contains(filter)))
            {
                return true;
            }
            if (OptionService.Options.IncludeServiceTagInFilter && FilterManager.ToCaseInsensitiveFilter(connection.MetaInformation.ServiceTag).Contains(filter))
            {
                return true;
            }
            // For multi-credential entries the item descriptions are tried first; the connection's
            // own plain and rich-text descriptions are then tested for every connection type.
            if (OptionService.Options.IncludeDescriptionInFilter)
            {
                if (connection.ConnectionType == ConnectionType.Credential && connection.Credentials.CredentialType == CredentialResolverConnectionType.MultiCredentials && connection.Credentials.PasswordList != null)
                {
                    foreach (Business.PasswordListItem passwordList2 in connection.Credentials.PasswordList)
                    {
                        if (passwordList2 == null || !FilterManager.ToCaseInsensitiveFilter(passwordList2.Description).Contains(filter))
                        {
                            continue;
                        }
                        return true;
                    }
                }
                if (FilterManager.ToCaseInsensitiveFilter(connection.Description).Contains(filter) || FilterManager.ToCaseInsensitiveFilter(connection.DescriptionRtf).Contains(filter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public static void RefreshFilterItems()
        {
            if (FilterManager.FilterListChanged != null)
            {
                FilterManager.FilterListChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears the favourites-only option and the filter text, saves the options and redraws the
        /// view. The options are saved even when there is no main form to take the empty text.
        /// </summary>
        public static void ResetFilter()
        {
            OptionService.Options.IncludeOnlyFavoriteOnlyInFilter = false;
            FilterManager.Filter = string.Empty;
            OptionService.SaveOptions(false);
            UIService.RefreshView();
        }

        /// <summary>
        /// Normalization shared by filter terms and field values: null or empty gives an empty
        /// string, diacritics are removed if that option is on, and the text is uppercased unless
        /// the filter is case sensitive. Example with both options on: "Café" becomes "CAFE".
        /// </summary>
        public static string ToCaseInsensitiveFilter(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return string.Empty;
            }
            if (OptionService.Options.FilterIgnoreDiacriticalMarks)
            {
                filter = StringUtils.RemoveDiacritics(filter);
            }
            if (OptionService.Options.CaseSensitiveFilter)
            {
                return filter;
            }
            return filter.ToUpper();
        }

        /// <summary>
        /// Evaluates the whole filter text for a connection: normalize, turn spaces into operators
        /// according to FilterMode, split into terms, then combine the per-term results.
        /// </summary>
        private static bool IncludeFilter(Business.Connection connection)
        {
            if (string.IsNullOrEmpty(FilterManager.Filter))
            {
                return true;
            }
            string caseInsensitiveFilter = FilterManager.ToCaseInsensitiveFilter(FilterManager.Filter);
            // Trimmed and passed through ReduceWhitespace before the spaces are replaced, so the
            // spaces that remain are the ones turned into operators.
            caseInsensitiveFilter = StringUtils.ReduceWhitespace(caseInsensitiveFilter.Trim());
            // In And or Or mode each space becomes an operator, so "web db" in And mode becomes
            // "WEB&&DB". In any other mode spaces are kept, and "web db" is searched as one term
            // containing a space.
            switch (OptionService.Options.FilterMode)
            {
                case NavigationFilterMode.And:
                    {
                        caseInsensitiveFilter = caseInsensitiveFilter.Replace(" ", "&&");
                        break;
                    }
                case NavigationFilterMode.Or:
                    {
                        caseInsensitiveFilter = caseInsensitiveFilter.Replace(" ", "||");
                        break;
                    }
            }
            // Without any operator the whole text is one term and skips the parsing and cache.
            if (!caseInsensitiveFilter.Contains("&&") && !caseInsensitiveFilter.Contains("||"))
            {
                return FilterManager.IncludeFilter(connection, caseInsensitiveFilter);
            }
            // Parsing runs again only when the normalized text differs from the previous one;
            // these static fields are shared by every call.
            if (FilterManager.lastRegexFilter != caseInsensitiveFilter)
            {
                FilterManager.lastRegexFilter = caseInsensitiveFilter;
                FilterManager.filters = FilterManager.regex.Split(FilterManager.lastRegexFilter).Select<string, string>(new Func<string, string>((string t) => t.Trim())).ToArray<string>();
                FilterManager.operators = FilterManager.regex.Matches(FilterManager.lastRegexFilter).Cast<Match>().Select<Match, string>(new Func<Match, string>((Match t) => t.Value.Trim())).ToArray<string>();
            }
            if (FilterManager.filters.Length == 0)
            {
                return false;
            }
            // Terms are combined strictly left to right with no precedence, so "A||B&&C" means
            // (A||B)&&C. A false result skips the term after &&, and a true result skips the term
            // after ||. Example: terms [WEB, DB, PROD] with [||, &&]: a match on WEB keeps true
            // through ||, then PROD alone decides.
            bool flag = FilterManager.IncludeFilter(connection, FilterManager.filters[0]);
            for (int i = 1; i < FilterManager.filters.Length; i++)
            {
                // A term with no operator before it is combined with AND. An empty term, as in
                // "A&&" splitting into "A" and "", matches everything, so a trailing && leaves the
                // result unchanged.
                if (FilterManager.operators.Length < i)
                {
                    flag = (!flag ? false : FilterManager.IncludeFilter(connection, FilterManager.filters[i]));
                }
                else if (FilterManager.operators[i - 1] == "&&")
                {
                    flag = (!flag ? false : FilterManager.IncludeFilter(connection, FilterManager.filters[i]));
                }
                else if (FilterManager.operators[i - 1] == "||")
                {
                    flag = (flag ? true : FilterManager.IncludeFilter(connection, FilterManager.filters[i]));
                }
            }
            return flag;
        }

        /// <summary>
        /// Shows a non-group connection when its main group, found by name, passes the full Include
        /// test with the child search enabled. Group connections never pass this way. If no group
        /// is found, Include receives null and returns false.
        /// </summary>
        private static bool IncludeGroupContent(Business.Connection connection)
        {
            if (connection == null || !OptionService.Options.IncludeGroupContentInFilter)
            {
                return false;
            }
            return connection.ConnectionType != ConnectionType.Group && FilterManager.Include(ConnectionService.FindConnectionGroup(connection.GroupMain, true), false);
        }

        /// <summary>
        /// Returns true at the first direct child that passes Include. Include checks that child's
        /// own children in turn, so a match at any depth keeps every ancestor visible.
        /// </summary>
        private static bool IncludeSubConnection(Business.Connection connection)
        {
            if (connection == null || !OptionService.Options.IncludeSubConnectionsInFilter)
            {
                return false;
            }
            foreach (Business.Connection child in connection.Children)
            {
                if (!FilterManager.Include(child, false))
                {
                    continue;
                }
                return true;
            }
            return false;
        }
    }
}
