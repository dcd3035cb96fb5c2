/*
 * Modal dialog for picking keywords from a checklist. The constructor fills a two-column list
 * store (selected flag, keyword) from three sources: the given keyword string, the data source
 * default tags and, unless isDataSource is set, every connection's keywords. AddToTagsList parses
 * each source and IsKeywordPresent drops duplicates. A filter model over the store shows only rows
 * whose keyword contains the search text, and it is rerun on each search change or added keyword.
 * SelectedKeywords reads the checked rows back once the dialog is done.
 */
using System;
using Client.Helpers;
using Gtk;
using System.Text.RegularExpressions;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Client.Views;

namespace Client.Windows
{
    public class AddKeywordWindow : BaseModalDialog
    {
        /// <summary>
        /// Matches either a double-quoted run with at least one character between the quotes (lazy,
        /// so it stops at the next quote) or a run of non-space characters, so a quoted keyword may
        /// contain spaces.
        /// </summary>
        private const string REGEX = "[\\\"].+?[\\\"]|[^ ]+";
        private const int MODEL_COLUMN_SELECTED = 0;
        private const int MODEL_COLUMN_KEYWORD = 1;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeKeywords;
        [Builder.Object] private readonly ListStore storeKeywords;
        [Builder.Object] private readonly TreeModelFilter filterKeywords;
        [Builder.Object] private readonly Entry txtKeyword;

        public AddKeywordWindow(string keywords, bool isDataSource = false) : this(keywords, isDataSource, BuilderHelper.CreateBuilder("Windows.AddKeywordWindow"))
        {

        }

        private AddKeywordWindow(string keywords, bool isDataSource, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtSearch.PlaceholderText = UIResources.mnuSearch;
            this.treeKeywords.Columns[0].Title = UIResources.gbKeyword;
            // Case-insensitive substring match on column 1, the keyword; a row with a null keyword
            // is hidden, and an empty search text shows every non-null keyword.
            this.filterKeywords.VisibleFunc = ((model, iter) =>
            {
                return ((String) model.GetValue(iter, 1))?.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ?? false;
            });

            // Sources are added in this order and duplicates are skipped, so the first spelling
            // seen wins; every added row starts checked.
            AddToTagsList(keywords);
            AddToTagsList(DataSourceManager.DataSourceSettings.DefaultTags);

            if (isDataSource)
            {
                return;
            }

            ConnectionManager.Connections.ForEach((c) => { AddToTagsList(c.MetaInformation.Keywords); });
        }

        public System.Collections.Generic.List<string> SelectedKeywords
        {
            get
            {
                var keywords = new System.Collections.Generic.List<string>();

                // Walks the underlying store rather than the filter, so checked rows hidden by the
                // current search are still returned; returning false keeps the walk going.
                storeKeywords.Foreach((model, path, iter) =>
                {
                    if ((Boolean) model.GetValue(iter, MODEL_COLUMN_SELECTED))
                    {
                        keywords.Add((String) model.GetValue(iter, MODEL_COLUMN_KEYWORD));
                    }
                    return false;
                });

                return keywords;
            }
        }

        private void AddToTagsList(string rawKeywords)
        {
            // Example: a "b c" d yields the matches a, "b c" and d, and stripping quotes gives a,
            // b c and d. An input of "" falls to the non-space branch, becomes empty and is
            // dropped below.
            var tags = Regex.Matches(rawKeywords, REGEX).Cast<Match>()
                .Select(m => m.Value)
                .Select(keyword => keyword.Replace("\"", String.Empty)).ToArray();

            foreach (var tag in tags)
            {
                if (IsKeywordPresent(tag))
                {
                    continue;
                }

                if (String.IsNullOrWhiteSpace(tag))
                {
                    continue;
                }

                storeKeywords.AppendValues(true, tag);
            }
        }

        /// <summary>
        /// The Foreach stops at the first row whose keyword equals the argument (ordinal,
        /// case-sensitive), leaving exists true; with no match the last comparison leaves it false,
        /// and an empty store leaves it false too.
        /// </summary>
        private bool IsKeywordPresent(string keyword)
        {
            bool exists = false;

            storeKeywords.Foreach((model, path, iter) =>
            {
                return exists = (String)model.GetValue(iter, 1) == keyword;
            });

            return exists;
        }

        private void OnAddKeyword(object sender, EventArgs args)
        {
            if (string.IsNullOrWhiteSpace(txtKeyword.Text))
            {
                return;
            }

            // Quotes group keywords in REGEX and are stripped by AddToTagsList, so a keyword
            // containing one is rejected here.
            if (txtKeyword.Text.Contains("\""))
            {
                UIManager.ShowErrorMessage(String.Format(MsgResources.TheXCharacterIsNotSupported, "\""));
                return;
            }

            if (IsKeywordPresent(txtKeyword.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheKeywordIsAlreadyPresentInTheList);
                return;
            }

            // Appended checked; the entry is then cleared and the filter rerun so the new row
            // appears if it matches the current search.
            this.storeKeywords.AppendValues(true, txtKeyword.Text);
            this.txtKeyword.Text = string.Empty;
            this.filterKeywords.Refilter();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            this.filterKeywords.Refilter();
        }

        private void OnToggle(object sender, ToggledArgs args)
        {
            // The path string from the toggled cell is resolved on the store; a path that cannot
            // be resolved changes nothing.
            if (!this.storeKeywords.GetIterFromString(out var iter, args.Path))
            {
                return;
            }

            this.storeKeywords.SetValue(iter, MODEL_COLUMN_SELECTED, !(Boolean)this.storeKeywords.GetValue(iter, MODEL_COLUMN_SELECTED));
        }
    }
}
