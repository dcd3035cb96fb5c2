/*
 * Edits the domain of a group connection through one text entry. The constructor copies
 * GroupDetails.Domain into the entry, and Save copies the entry text back and returns true without
 * any check.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using Client.Translations;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(Daldevel.RemoteDesktopManager.Business.GroupDomainConnectionTypeDescriptor))]
    public class DomaineGroupSettingsView : Gtk.Grid, ISettingPage
    {
        private readonly Connection conn;

        [Builder.Object]
        private readonly Entry txtDomain;

        public DomaineGroupSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.DomaineGroupSettingsView"))
        {

        }

        /// <summary>
        /// Autoconnect binds txtDomain from the builder layout, so it has to run before
        /// LoadSettings writes into the entry.
        /// </summary>
        private DomaineGroupSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.conn = connection;
            this.LoadSettings(connection);
        }
       
        public bool Save()
        {
            conn.GroupDetails.Domain = this.txtDomain.Text;
            return true;
        }

        private void LoadSettings(Connection connection)
        {
            txtDomain.Text = connection.GroupDetails.Domain;
        }
    }
}
