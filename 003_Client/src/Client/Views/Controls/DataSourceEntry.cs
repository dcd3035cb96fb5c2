/*
 * Shows one data source as a flow-box tile by reusing the builder layout's "MainView" widget. Its
 * image, type name and category labels are filled once from the given source, which stays
 * reachable through DataSource.
 */
using System;

using Client.Helpers;

using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Services;

using Gtk;

namespace Client.Views.Controls
{
    public class DataSourceEntry : FlowBoxChild
    {
        [Builder.Object]
        private readonly Image imgDataSource;

        [Builder.Object]
        private readonly Label lblName;

        [Builder.Object]
        private readonly Label lblCategory;

        public DataSourceEntry(BaseConnectionDataSource ds) : this(ds, BuilderHelper.CreateBuilder("Views.Controls.DataSourceEntry"))
        {
        }

        private DataSourceEntry(BaseConnectionDataSource ds, Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);

            this.DataSource = ds;

            // These values are copied at construction only, so later changes to the data source
            // don't update the tile.
            this.imgDataSource.Pixbuf = this.DataSource.ImageLarge.ToPixbuf();
            this.lblName.Text = this.DataSource.TypeName;
            this.lblCategory.Text = this.DataSource.DataSourceCategory.ToString();
        }

        public BaseConnectionDataSource DataSource { get; }
    }
}
