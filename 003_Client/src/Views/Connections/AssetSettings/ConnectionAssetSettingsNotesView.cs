/*
 * Edits the free-text Notes of a connection's meta information through one text view. LoadSettings
 * copies Notes into the buffer during construction, and Save copies the buffer text back.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.AssetSettings 
{
    public class ConnectionAssetSettingsNotesView : Grid, Interfaces.ISettingPage 
    {
        #pragma warning disable 649

        [Builder.Object] private readonly TextView txtNotes;

        #pragma warning restore 649

        private readonly Connection connection;

        public ConnectionAssetSettingsNotesView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.AssetSettings.ConnectionAssetSettingsNotesView")) { }

        private ConnectionAssetSettingsNotesView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle) 
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            LoadSettings();
        }

        public bool Save() 
        {
            // Save writes nothing and returns false when there is no connection or
            // SecurityManager.CanViewInformations is false. This matches the LoadSettings guard,
            // so an unloaded buffer never overwrites Notes.
            if (connection == null || !SecurityManager.CanViewInformations)
                return false;

            connection.MetaInformation.Notes = txtNotes.Buffer.Text;

            return true;
        }

        private void LoadSettings() 
        {
            if (connection == null || !SecurityManager.CanViewInformations)
                return;

            txtNotes.Buffer.Text = connection.MetaInformation.Notes;
        }
    }
}
