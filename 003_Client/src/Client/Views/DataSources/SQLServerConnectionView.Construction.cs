/*
 * Builds the SQL Server data source view from a builder layout, adds the private vault page and
 * fills the pages from the data source.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Gtk;

namespace Client.Views.DataSources
{
    // The construction of the SQL Server data source view: the layout's widgets, the private vault page, the values.
    public partial class SQLServerConnectionView
    {
        private SQLServerConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            this.dataSource = dataSource as SQLServerConnectionDataSource;
            // Any other kind of data source leaves the view untranslated, without the vault page
            // and without values.
            if (this.dataSource == null)
            {
                return;
            }

            this.privateVaultView = new PrivateVaultDataSourceView(this.dataSource);
            // Inserted at page index 2, before Translate and SetReadOnly run over the view.
            this.notebook.InsertPage(this.privateVaultView, new Label { Text = "[Private Vault]", Name = "gbPrivateVault" }, 2);

            BuilderHelper.Translate(this);
            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            this.LoadGeneral();
            this.LoadSettings();
            this.LoadAdvanced();
        }
    }
}
