/*
 * Settings window for credential entries. Its general page is the credential general view, built
 * from the connection and its group. Before the shared page-by-page save, it copies the chosen
 * descriptor's type and subtype onto the connection's credentials.
 */
using Client.Views.Connections.CredentialSettings;
using Client.Views.Connections;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using static Client.SettingsViewFactories;

namespace Client.Windows
{
    public sealed class ConnectionCredentialsSettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionCredentialsSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
            
        }

        protected override Widget GetGeneralSettings()
        {
            return new CredentialGeneralSettingsView(Connection, Connection.Group);
        }
        
        protected override void Save()
        {
            // This is set before the pages save and stays on the connection even if a page then
            // fails to save.
            Connection.Credentials.CredentialType = CredentialResolverConnectionTypeDescriptor.ToCredentialResolverConnectionType(Descriptor.TypeValue);
            Connection.Credentials.ConnectionSubType = Descriptor.SubType;

            base.Save();
        }
    }
}
