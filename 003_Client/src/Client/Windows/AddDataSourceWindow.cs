/*
 * Presents a modal picker of data-source types. A tree of three categories filters a flow box that
 * holds one DataSourceEntry per type, sorted by type name. Choosing a tree row stores the category
 * in currentCategory and re-runs FilterDataSources. Toggling the deprecated check box saves that
 * option and re-filters. Selecting a child enables OK, and OK or activating a child answers Accept
 * while Cancel answers Cancel, after which SelectedDataSource yields the chosen type.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.Utils;
using GLib;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using Window = Gtk.Window;

namespace Client.Windows
{
    public class AddDataSourceWindow : BaseModalDialog
    {
        /// <summary>
        /// These category codes are stored in the third column of the tree model and read back by
        /// GetSelectedCategory; FilterDataSources maps them to DataSourceCategory values.
        /// </summary>
        private const int CategoryAll = 0;
        private const int CategoryIndividual = 1;
        private const int CategoryTeam = 2;

        /// <summary>
        /// Starts at CategoryAll (0), so before any row is picked every type that passes the
        /// internal and deprecated checks is shown.
        /// </summary>
        private int currentCategory;
        private readonly BaseConnectionDataSource[] dataSources;

        [Builder.Object("butOk")]
        private readonly Button butOk;

        [Builder.Object("tvSources")]
        private readonly TreeView tvSources;

        [Builder.Object("fbDataSources")]
        private readonly FlowBox fbDataSources;


        /// <summary>
        /// Passes an empty array, which the private constructor replaces with every registered
        /// data-source type.
        /// </summary>
        public AddDataSourceWindow() : this(new BaseConnectionDataSource[] { }, BuilderHelper.CreateBuilder("Windows.AddDataSourceWindow"))
        {
        }

        public AddDataSourceWindow(BaseConnectionDataSource[] supportedDataSources) : this(supportedDataSources, BuilderHelper.CreateBuilder("Windows.AddDataSourceWindow"))
        {
        }

        private AddDataSourceWindow(BaseConnectionDataSource[] supportedDataSources, Builder builder) : base(builder.GetObject("AddDataSourceWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // An empty list means no restriction: the parameterless constructor, for example, ends
            // up listing all of DataSourceTypeManager.DataSourceTypes.
            dataSources = supportedDataSources.IsEmpty() ? DataSourceTypeManager.DataSourceTypes : supportedDataSources;

            var treeStore = this.tvSources.Model as TreeStore;
            // All is the parent row, and Individual and Team are its children. If the model is not
            // a TreeStore, nothing is appended and TreeIter.Zero is used instead.
            var treeIter = treeStore?.AppendValues(ImageResources.NavAllSmall.ToPixbuf(), UIResources.lblAll, CategoryAll) ?? TreeIter.Zero;
            treeStore?.AppendValues(treeIter, ImageResources.NavDocumentSmall.ToPixbuf(), UIResources.lblIndividual, CategoryIndividual);
            treeStore?.AppendValues(treeIter, ImageResources.NavDataSourcesSmall.ToPixbuf(), UIResources.lblTeam, CategoryTeam);
            // Expanding the All row makes both child categories visible at once.
            this.tvSources.ExpandRow(this.tvSources.Model.GetPath(treeIter), false);

            // The hooks are installed before the entries are added, and InvalidateSort afterwards
            // re-runs SortDataSources over the complete set.
            this.fbDataSources.FilterFunc = this.FilterDataSources;
            this.fbDataSources.SortFunc = this.SortDataSources;
            foreach (var dataSource in this.dataSources)
            {
                var entry = new DataSourceEntry(dataSource);
                this.fbDataSources.Add(entry);
            }

            this.fbDataSources.InvalidateSort();
        }

        public BaseConnectionDataSource SelectedDataSource
        {
            // Returns the first selected entry's data source, or null when nothing or a non-entry
            // is selected. Reading it while a valid entry is selected also makes OK sensitive.
            get
            {
                var entries = this.fbDataSources.SelectedChildren;
                if (entries.Count == 0)
                {
                    return null;
                }

                if (entries[0] is DataSourceEntry entry)
                {
                    this.butOk.Sensitive = true;
                    return entry.DataSource;
                }
                return null;
            }
        }

        /// <summary>
        /// Internal types are always hidden, and deprecated ones stay hidden unless the saved
        /// option allows them. The rest are matched by category: with currentCategory 1 only
        /// Document types remain, and any other non-zero value, Team included, keeps only Server
        /// types.
        /// </summary>
        private bool FilterDataSources(FlowBoxChild child)
        {
            if (!(child is DataSourceEntry entry))
            {
                return false;
            }

            var dataSource = entry.DataSource;
            if (dataSource.IsInternal)
            {
                return false;
            }
            if (dataSource.IsDeprecated && !OptionManager.Options.ShowDeprecatedDataSource)
            {
                return false;
            }
            return this.currentCategory switch
            {
                CategoryAll => true,
                CategoryIndividual => dataSource.DataSourceCategory == DataSourceCategory.Document,
                _ => dataSource.DataSourceCategory == DataSourceCategory.Server
            };
        }

        private int GetSelectedCategory()
        {
            // ReSharper disable once InlineOutVariableDeclaration
            ITreeModel model;
            var treeIter = new TreeIter();
            // Column 2 is the integer category appended in the constructor; with no row selected
            // the result falls back to CategoryAll.
            return this.tvSources.Selection.GetSelected(out model, out treeIter) ? (int) model.GetValue(treeIter, 2) : CategoryAll;
        }

        private void OnCancel(object sender, EventArgs args)
        {
            // Answers Cancel and then hides the window.
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnCategoryChanged(object sender, EventArgs args)
        {
            this.currentCategory = this.GetSelectedCategory();
            // Re-filtering is what makes the new category take effect; storing the value alone
            // changes nothing on screen.
            this.fbDataSources.InvalidateFilter();
        }

        private void OnChildActivated(object sender, ChildActivatedArgs args)
        {
            // Activating a child acts like pressing OK and answers Accept.
            OnOK(this, EventArgs.Empty);
        }

        private void OnDataSourceChanged(object sender, EventArgs args)
        {
            // OK stays insensitive unless the first selected child is a DataSourceEntry, which is
            // then selected again on the sending flow box.
            var entries = this.fbDataSources.SelectedChildren;
            if (entries.Count == 0)
            {
                this.butOk.Sensitive = false;
                return;
            }

            if (!(entries[0] is DataSourceEntry entry))
            {
                this.butOk.Sensitive = false;
                return;
            }

            ((FlowBox) sender).SelectChild(entry);
            this.butOk.Sensitive = true;
        }

        private void OnOK(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Accept);
            this.Hide();
        }

        private void OnShowDepricatedToggled(object sender, EventArgs args)
        {
            if (!(sender is CheckButton checkButton))
            {
                return;
            }

            // The choice is saved to the options at once, so it outlasts this dialog, and
            // InvalidateFilter applies it to the visible list.
            OptionManager.Options.ShowDeprecatedDataSource = checkButton.Active;
            OptionManager.SaveOptions(false);
            this.fbDataSources.InvalidateFilter();
        }

        /// <summary>
        /// Non-entries sort after entries. Entries compare by TypeName ordinally, so uppercase
        /// letters come before lowercase, for example "Zeta" before "alpha".
        /// </summary>
        private int SortDataSources(FlowBoxChild child1, FlowBoxChild child2)
        {
            var datasource1 = child1 as DataSourceEntry;
            var datasource2 = child2 as DataSourceEntry;
            if (datasource1 == null)
            {
                return 1;
            }

            if (datasource2 == null)
            {
                return -1;
            }

            return String.Compare(datasource1.DataSource.TypeName, datasource2.DataSource.TypeName, StringComparison.Ordinal);
        }
    }
}
