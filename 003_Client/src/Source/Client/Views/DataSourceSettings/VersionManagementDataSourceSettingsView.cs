/*
 * Edits per-platform version and update settings of a data source on a settings page. The
 * constructor reads the data source's settings once and copies 23 values into check boxes and
 * entries for Linux, Windows and Mac, plus access check boxes for Android and iOS. Save reads the
 * settings again, writes every control's state onto the result of Clone and hands it to
 * ConnectionManager.SaveDataSourceSettings. The toggle handlers keep each version entry, and for
 * Linux its button, enabled only while its check box is active. Two handlers fill the Linux
 * version entries with SystemService.AssemblyVersion.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.DataSourceSettings
{
    public class VersionManagementDataSourceSettingsView : ScrolledWindow, ISettingPage
    {

        /// <summary>
        /// Linux group: the only one with Buttons beside its version entries, and the Linux toggle
        /// handlers make their sensitivity follow the matching check box.
        /// </summary>
        [Builder.Object] private readonly CheckButton chkDisableAutoUpdateLinux;
        [Builder.Object] private readonly CheckButton chkCheckMinimalVersionLinux;
        [Builder.Object] private readonly CheckButton chkCheckMaximalVersionLinux;
        [Builder.Object] private readonly CheckButton chkAllowAccessFromRDMLinux;
        [Builder.Object] private readonly Entry txtDownloadUrlLinux;
        [Builder.Object] private readonly Entry txtMinimalVersionLinux;
        [Builder.Object] private readonly Entry txtMaximalVersionLinux;
        [Builder.Object] private readonly Button butMinimalVersionLinux;
        [Builder.Object] private readonly Button butMaximalVersionLinux;

        /// <summary>
        /// Windows controls map to the unsuffixed settings properties, such as DisableAutoUpdate,
        /// CheckMinimalVersion and RDMInstallerPath, not to names ending in Windows.
        /// </summary>
        [Builder.Object] private readonly CheckButton chkDisableAutoUpdateWindows;
        [Builder.Object] private readonly CheckButton chkCheckMinimalVersionWindows;
        [Builder.Object] private readonly CheckButton chkCheckMaximalVersionWindows;
        [Builder.Object] private readonly CheckButton chkAllowAccessFromRDMWindows;
        [Builder.Object] private readonly Entry txtDownloadUrlWindows;
        [Builder.Object] private readonly Entry txtMinimalVersionWindows;
        [Builder.Object] private readonly Entry txtMaximalVersionWindows;

        [Builder.Object] private readonly CheckButton chkDisableAutoUpdateMac;
        [Builder.Object] private readonly CheckButton chkCheckMinimalVersionMac;
        [Builder.Object] private readonly CheckButton chkCheckMaximalVersionMac;
        [Builder.Object] private readonly CheckButton chkAllowAccessFromRDMMac;
        [Builder.Object] private readonly Entry txtDownloadUrlMac;
        [Builder.Object] private readonly Entry txtMinimalVersionMac;
        [Builder.Object] private readonly Entry txtMaximalVersionMac;

        /// <summary>
        /// Android and iOS have only an access check box, with no version or update controls.
        /// </summary>
        [Builder.Object] private readonly CheckButton chkAllowAccessFromRDMAndroid;
        [Builder.Object] private readonly CheckButton chkAllowAccessFromRDMIOS;

        /// <summary>
        /// Kept so Save can call GetDataSourceSettings again at save time instead of reusing the
        /// object read in the constructor.
        /// </summary>
        private readonly BaseConnectionDataSource dataSource;

        #region Constructors

        public VersionManagementDataSourceSettingsView(BaseConnectionDataSource dataSource)
            : this(dataSource, BuilderHelper.CreateBuilder("Views.DataSourceSettings.VersionManagementDataSourceSettingsView"))
        {
        }

        /// <summary>
        /// The private constructor receives the builder so the base call can wrap its
        /// VersionManagementSystemSettingsView object, whose name differs from this class name.
        /// </summary>
        private VersionManagementDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder)
            : base(builder.GetObject("VersionManagementSystemSettingsView").Handle)
        {
            // Autoconnect binds the [Builder.Object] fields by name, and every assignment below
            // dereferences those fields, so it has to come first.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataSource = dataSource;

            // Read once; each control below is initialized from this single object, and nothing
            // here reloads it afterwards.
            var vaultExtendedProperties = dataSource.GetDataSourceSettings();

            chkDisableAutoUpdateLinux.Active = vaultExtendedProperties.DisableAutoUpdateLinux;
            chkCheckMinimalVersionLinux.Active = vaultExtendedProperties.CheckMinimalVersionLinux;
            txtMinimalVersionLinux.Text = vaultExtendedProperties.RDMMinimalVersionLinux;
            chkCheckMaximalVersionLinux.Active = vaultExtendedProperties.CheckMaximalVersionLinux;
            txtMaximalVersionLinux.Text = vaultExtendedProperties.RDMMaximalVersionLinux;
            // The download-URL entry maps to RDMInstallerPathLinux; the Windows and Mac entries
            // likewise map to RDMInstallerPath and RDMInstallerPathMac.
            txtDownloadUrlLinux.Text = vaultExtendedProperties.RDMInstallerPathLinux;
            chkAllowAccessFromRDMLinux.Active = vaultExtendedProperties.AllowAccessLinuxRDM;

            chkDisableAutoUpdateWindows.Active = vaultExtendedProperties.DisableAutoUpdate;
            chkCheckMinimalVersionWindows.Active = vaultExtendedProperties.CheckMinimalVersion;
            txtMinimalVersionWindows.Text = vaultExtendedProperties.RDMMinimalVersion;
            chkCheckMaximalVersionWindows.Active = vaultExtendedProperties.CheckMaximalVersion;
            txtMaximalVersionWindows.Text = vaultExtendedProperties.RDMMaximalVersion;
            txtDownloadUrlWindows.Text = vaultExtendedProperties.RDMInstallerPath;
            chkAllowAccessFromRDMWindows.Active = vaultExtendedProperties.AllowAccessWindowsRDM;

            chkDisableAutoUpdateMac.Active = vaultExtendedProperties.DisableAutoUpdateMac;
            chkCheckMinimalVersionMac.Active = vaultExtendedProperties.CheckMinimalVersionMac;
            txtMinimalVersionMac.Text = vaultExtendedProperties.RDMMinimalVersionMac;
            chkCheckMaximalVersionMac.Active = vaultExtendedProperties.CheckMaximalVersionMac;
            txtMaximalVersionMac.Text = vaultExtendedProperties.RDMMaximalVersionMac;
            txtDownloadUrlMac.Text = vaultExtendedProperties.RDMInstallerPathMac;
            chkAllowAccessFromRDMMac.Active = vaultExtendedProperties.AllowAccessMacRDM;

            chkAllowAccessFromRDMAndroid.Active = vaultExtendedProperties.AllowAccessAndroidRDM;
            chkAllowAccessFromRDMIOS.Active = vaultExtendedProperties.AllowAccessIOSRDM;

        }

        #endregion

        #region Methods



        /// <summary>
        /// Returns true unconditionally once SaveDataSourceSettings returns; if that call throws,
        /// the exception propagates out of Save.
        /// </summary>
        public bool Save()
        {
            // Fetches the current settings again and edits the object Clone returns, and that
            // object is what gets saved.
            var newDataSourceSettings = dataSource.GetDataSourceSettings().Clone();
            
            newDataSourceSettings.DisableAutoUpdateLinux = chkDisableAutoUpdateLinux.Active;
            newDataSourceSettings.CheckMinimalVersionLinux = chkCheckMinimalVersionLinux.Active;
            // Version texts are stored exactly as typed, with no format or range check, so an
            // empty entry saves an empty string; the same holds for the other version and URL
            // entries.
            newDataSourceSettings.RDMMinimalVersionLinux = txtMinimalVersionLinux.Text;
            newDataSourceSettings.CheckMaximalVersionLinux = chkCheckMaximalVersionLinux.Active;
            newDataSourceSettings.RDMMaximalVersionLinux = txtMaximalVersionLinux.Text;
            newDataSourceSettings.RDMInstallerPathLinux = txtDownloadUrlLinux.Text;
            newDataSourceSettings.AllowAccessLinuxRDM = chkAllowAccessFromRDMLinux.Active;

            // Windows values go back to the unsuffixed properties, mirroring the constructor's
            // mapping.
            newDataSourceSettings.DisableAutoUpdate = chkDisableAutoUpdateWindows.Active;
            newDataSourceSettings.CheckMinimalVersion = chkCheckMinimalVersionWindows.Active;
            newDataSourceSettings.RDMMinimalVersion = txtMinimalVersionWindows.Text;
            newDataSourceSettings.CheckMaximalVersion = chkCheckMaximalVersionWindows.Active;
            newDataSourceSettings.RDMMaximalVersion = txtMaximalVersionWindows.Text;
            newDataSourceSettings.RDMInstallerPath = txtDownloadUrlWindows.Text;
            newDataSourceSettings.AllowAccessWindowsRDM = chkAllowAccessFromRDMWindows.Active;

            newDataSourceSettings.DisableAutoUpdateMac = chkDisableAutoUpdateMac.Active;
            newDataSourceSettings.CheckMinimalVersionMac = chkCheckMinimalVersionMac.Active;
            newDataSourceSettings.RDMMinimalVersionMac = txtMinimalVersionMac.Text;
            newDataSourceSettings.CheckMaximalVersionMac = chkCheckMaximalVersionMac.Active;
            newDataSourceSettings.RDMMaximalVersionMac = txtMaximalVersionMac.Text;
            newDataSourceSettings.RDMInstallerPathMac = txtDownloadUrlMac.Text;
            newDataSourceSettings.AllowAccessMacRDM = chkAllowAccessFromRDMMac.Active;

            newDataSourceSettings.AllowAccessAndroidRDM = chkAllowAccessFromRDMAndroid.Active;
            newDataSourceSettings.AllowAccessIOSRDM = chkAllowAccessFromRDMIOS.Active;

            // All 23 properties loaded in the constructor are written back before this single save
            // call.
            ConnectionManager.SaveDataSourceSettings(newDataSourceSettings);
            return true;
        }

        #endregion

        #region Handlers

        private void OnMinimalLinuxToggle(object sender, EventArgs args)
        {
            // The chained assignment sets the entry's Sensitive from the check box, then the
            // button's from the entry, so both end up equal to Active.
            butMinimalVersionLinux.Sensitive = txtMinimalVersionLinux.Sensitive = chkCheckMinimalVersionLinux.Active;
        }

        private void OnMaximalLinuxToggle(object sender, EventArgs args)
        {
            butMaximalVersionLinux.Sensitive = txtMaximalVersionLinux.Sensitive = chkCheckMaximalVersionLinux.Active;
        }

        private void OnMinimalWindowsToggle(object sender, EventArgs args)
        {
            // Windows has no version button, so only the entry's sensitivity follows the check
            // box; the Mac handlers below work the same way.
            txtMinimalVersionWindows.Sensitive = chkCheckMinimalVersionWindows.Active;
        }

        private void OnMaximalWindowsToggle(object sender, EventArgs args)
        {
            txtMaximalVersionWindows.Sensitive = chkCheckMaximalVersionWindows.Active;
        }

        private void OnMinimalMacToggle(object sender, EventArgs args)
        {
            txtMinimalVersionMac.Sensitive = chkCheckMinimalVersionMac.Active;
        }

        private void OnMaximalMacToggle(object sender, EventArgs args)
        {
            txtMaximalVersionMac.Sensitive = chkCheckMaximalVersionMac.Active;
        }

        private void OnGetCurrentVersionMinimal(object sender, EventArgs args)
        {
            // Overwrites the Linux minimal-version entry with SystemService.AssemblyVersion; the
            // value reaches the settings only when Save runs.
            txtMinimalVersionLinux.Text = SystemService.AssemblyVersion;
        }

        private void OnGetCurrentVersionMaximal(object sender, EventArgs args)
        {
            // Fills the Linux maximal-version entry the same way; nothing compares it against the
            // minimal value.
            txtMaximalVersionLinux.Text = SystemService.AssemblyVersion;
        }

        #endregion
    }
}
