// The add-on settings classes (OpenVPN, NoMachine) import RemoteDesktopManager.Core.Types (as CoreTypes) and
// RemoteDesktopManager.Core.AddOns.MessageTransport without using a type of them; these declarations make the
// namespaces known.
namespace RemoteDesktopManager.Core.Types
{
}

namespace RemoteDesktopManager.Core.AddOns.MessageTransport
{
}
