/*
 * Lets the user edit the private vault options of a data source through four check boxes. The
 * constructor loads the data source's current settings into the boxes. Save copies the boxes back
 * into a clone of those settings, persists the clone through ConnectionManager and refreshes the
 * main window view. The first box is an allow flag while the stored setting is a disable flag, so
 * its value is inverted on both load and save.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.DataSourceSettings
{
    public class PrivateVaultDataSourceSettingsView : Frame, ISettingPage
    {
        #region UI variables
        [Builder.Object] private readonly CheckButton chkAllowPrivateVault;
        [Builder.Object] private readonly CheckButton chkAllowCredentialRepositoryInPrivateVault;
        [Builder.Object] private readonly CheckButton chkIncludePrivateVaultLogs;
        [Builder.Object] private readonly CheckButton chkAllowMacroScriptToolUsageFromPrivateVault;
        #endregion

        /// <summary>
        /// Kept so that Save can fetch the settings again at save time instead of reusing the
        /// object read in the constructor.
        /// </summary>
        private readonly BaseConnectionDataSource dataSource;

        public PrivateVaultDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Views.DataSourceSettings." + nameof(PrivateVaultDataSourceSettingsView)))
        {
        }

        private PrivateVaultDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetObject(nameof(PrivateVaultDataSourceSettingsView)).Handle)
        {
            builder.Autoconnect(this);

            #region translation
            BuilderHelper.Translate(this);
            #endregion

            this.dataSource = dataSource;

            Daldevel.RemoteDesktopManager.Business.DataSourceSettings settings = dataSource.GetDataSourceSettings();
            // Inverted: a stored DisablePrivateVault of true shows the allow box unchecked, and
            // Save turns an unchecked box back into true.
            chkAllowPrivateVault.Active = !settings.DisablePrivateVault;
            chkAllowCredentialRepositoryInPrivateVault.Active = settings.AllowCredentialRepositoryInPrivateVault;
            chkIncludePrivateVaultLogs.Active = settings.IncludePrivateVaultLogs;
            chkAllowMacroScriptToolUsageFromPrivateVault.Active = settings.AllowMacroScriptToolUsageFromPrivateVault;
        }

        public bool Save()
        {
            // The four values are written onto a clone of the current settings, and that clone is
            // what gets passed to SaveDataSourceSettings.
            Daldevel.RemoteDesktopManager.Business.DataSourceSettings settings = dataSource.GetDataSourceSettings().Clone();
            settings.DisablePrivateVault = !chkAllowPrivateVault.Active;
            settings.AllowCredentialRepositoryInPrivateVault = chkAllowCredentialRepositoryInPrivateVault.Active;
            settings.IncludePrivateVaultLogs = chkIncludePrivateVaultLogs.Active;
            settings.AllowMacroScriptToolUsageFromPrivateVault = chkAllowMacroScriptToolUsageFromPrivateVault.Active;
            ConnectionManager.SaveDataSourceSettings(settings);
            // The main view is refreshed after saving, and true is returned unconditionally
            // because nothing on this page is validated.
            UIManager.FrmMain.RefreshView(true);
            return true;
        }
    }
}
