// The credential resolvers import namespace Daldevel.RemoteDesktopManager.Business.Interfaces without using a type
// of it (its interfaces live elsewhere in this build); this declaration makes the namespace known.
namespace Daldevel.RemoteDesktopManager.Business.Interfaces
{
}
