// Client windows import these namespaces without using a type of them (the types they once held are not part of
// this edition); the declarations make the namespaces known. (Daldevel.Core is not declared: it would hide the Core
// namespace from all Daldevel.* code, so SelectFavoriteFolderWindow's "using Daldevel.Core.Helpers;" stays out.)
namespace Client.Business
{
}

namespace Client.Interface
{
}

namespace Client.Loader
{
}

namespace Client.Windows.Email
{
}

namespace Core.Windows
{
}

namespace Daldevel.RemoteDesktopManager.Business.RDMConfigurationService
{
}

namespace Daldevel.RemoteDesktopManager.Business.TwoFactorAuthentication
{
}

namespace Daldevel.RemoteDesktopManager.Presentation
{
}

namespace Daldevel.RemoteDesktopManager.Presenters
{
}

namespace Daldevel.RemoteDesktopManager.RdpNativeSessions
{
}

namespace Daldevel.RemoteDesktopManager.Services.ActionsMessage
{
}

namespace Daldevel.RemoteDesktopManager.Services.Cross
{
}

namespace Daldevel.RemoteDesktopManager.UI
{
}

namespace Dropbox.Api.Files
{
}

namespace RemoteDesktopManager.Business
{
}
