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
    public class GeneralDataSourceSettingsView : Box, ISettingPage
    {
        public GeneralDataSourceSettingsView(RDMSConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Views.DataSourceSettings." + nameof(GeneralDataSourceSettingsView)))
        {
        }

        /// <summary>
        /// Wraps the native handle of the builder object named GeneralSystemSettingsView, so the
        /// page's whole layout comes from that resource.
        /// </summary>
        private GeneralDataSourceSettingsView(RDMSConnectionDataSource dataSource, Builder builder) : base(builder.GetObject("GeneralSystemSettingsView").Handle)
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
