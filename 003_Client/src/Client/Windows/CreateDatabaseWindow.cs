/*
 * Edits a caller-owned CreateDatabaseSettings through seven check boxes: the constructor copies
 * each setting into its box, OK copies every box back and responds Apply, and Cancel responds
 * Cancel without touching Settings. Both handlers hide the dialog afterwards.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using System;

namespace Client.Windows
{
    public class CreateDatabaseWindow : BaseModalDialog
    {
        #region Private

        [Builder.Object] private readonly CheckButton chkRestrictVault;
        [Builder.Object] private readonly CheckButton chkAllowTemplates;
        [Builder.Object] private readonly CheckButton chkAllowLocalPasswordTemplates;
        [Builder.Object] private readonly CheckButton chkAllowSubConnections;
        [Builder.Object] private readonly CheckButton chkAllowVirtualFolders;
        [Builder.Object] private readonly CheckButton chkUseLegacySecurity;
        [Builder.Object] private readonly CheckButton chkEnablePwnedCheckByDefault;

        #endregion

        #region Properties

        /// <summary>
        /// This is the object the caller passed in, so values written by OK are visible through the
        /// caller's own reference.
        /// </summary>
        public CreateDatabaseSettings Settings { get; }

        #endregion

        #region Constructor

        public CreateDatabaseWindow(CreateDatabaseSettings settings) 
            : this(settings, BuilderHelper.CreateBuilder("Windows." + nameof(CreateDatabaseWindow)))
        {
        }

        private CreateDatabaseWindow(CreateDatabaseSettings settings, Builder builder) 
            : base(builder.GetObject(nameof(CreateDatabaseWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Settings = settings;

            // Box names differ from property names: restrict vault maps to IsLockedDownByDefault,
            // templates to AllowLocalTemplates, sub-connections to AllowSubConnection and virtual
            // folders to AllowVirtualGroups. Keep this mapping in step with OnOk.
            chkRestrictVault.Active = Settings.IsLockedDownByDefault;
            chkAllowTemplates.Active = Settings.AllowLocalTemplates;
            chkAllowLocalPasswordTemplates.Active = Settings.AllowLocalPasswordTemplates;
            chkAllowSubConnections.Active = Settings.AllowSubConnection;
            chkAllowVirtualFolders.Active = Settings.AllowVirtualGroups;
            chkUseLegacySecurity.Active = Settings.UseLegacySecurity;
            chkEnablePwnedCheckByDefault.Active = Settings.EnablePwnedCheckByDefault;
        }

        #endregion

        #region Event

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            Settings.IsLockedDownByDefault = chkRestrictVault.Active;
            Settings.AllowLocalTemplates = chkAllowTemplates.Active;
            Settings.AllowLocalPasswordTemplates = chkAllowLocalPasswordTemplates.Active;
            Settings.AllowSubConnection = chkAllowSubConnections.Active;
            Settings.AllowVirtualGroups = chkAllowVirtualFolders.Active;
            Settings.UseLegacySecurity = chkUseLegacySecurity.Active;
            Settings.EnablePwnedCheckByDefault = chkEnablePwnedCheckByDefault.Active;
            // Callers must test for Apply rather than Ok to detect confirmation.
            Respond(ResponseType.Apply);
            Hide();
        }

        #endregion
    }
}
