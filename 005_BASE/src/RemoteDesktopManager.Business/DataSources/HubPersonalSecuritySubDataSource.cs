/*
 * Hub personal security settings reuse the base security sub-source but report shortcut permission
 * as unsupported.
 */
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalSecuritySubDataSource : SecuritySubDataSource
    {
        public override bool IsAllowShortcutSupported => false;

        protected HubPersonalConnectionDataSource DataSource => Parent as HubPersonalConnectionDataSource;
    }
}
