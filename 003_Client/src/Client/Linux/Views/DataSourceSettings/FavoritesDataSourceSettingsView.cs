/*
 * Builds a GTK settings page for an RDMS data source from a named builder resource, wires its
 * handlers and translates its labels; Save stores nothing and returns false.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Gtk;

namespace Client.Views.DataSourceSettings
{
    public class FavoritesDataSourceSettingsView : Box, ISettingPage
    {

        public FavoritesDataSourceSettingsView(RDMSConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Views.DataSourceSettings." + nameof(FavoritesDataSourceSettingsView)))
        {
        }

        /// <summary>
        /// Wraps the native handle of the builder object named FavoritesSystemSettingsView, so the
        /// page's whole layout comes from that resource.
        /// </summary>
        private FavoritesDataSourceSettingsView(RDMSConnectionDataSource dataSource, Builder builder) : base(builder.GetObject("FavoritesSystemSettingsView").Handle)
        {
            builder.Autoconnect(this);

            #region translation
            BuilderHelper.Translate(this);
            #endregion
        }

        public bool Save()
        {
            return false;
        }
    }
}
