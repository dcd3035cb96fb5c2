// Client files import these namespaces without using a type of them (the types they once held are not part of this
// edition); the declarations make the namespaces known. (Client.Managers.Menu and Client.Properties are not
// declared: a Client.Managers or Client.Properties namespace would hide Managers.X and Properties.X in client files.)
namespace Client.Common
{
}

namespace Client.Controller
{
}

namespace Client.Extensions
{
}

namespace Client.Forms
{
}

namespace Client.Process
{
}

namespace Client.ViewServices
{
}

namespace Client.Windows.Login
{
}

namespace Client.Windows.UnifiedLogin
{
}

namespace Daldevel.RemoteDesktopManager.AddOns
{
}

namespace Daldevel.RemoteDesktopManager.DataProtocols
{
}

namespace Daldevel.RemoteDesktopManager.UI
{
}

namespace Daldevel.RemoteDesktopManager.DataSources
{
}

namespace Daldevel.RemoteDesktopManager.Native
{
}

namespace RDPIPCProxies.O365
{
}

namespace TreeViewSl.UI.Utility
{
}
