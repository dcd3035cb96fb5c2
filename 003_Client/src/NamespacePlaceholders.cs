// Namespaces that entry settings views name in a using directive but take nothing from.
namespace Remotedesktopmanager { internal class NamespacePlaceholder {} }
namespace Daldevel.RemoteDesktopManager.Host.Kernel.Datatypes { internal class NamespacePlaceholder {} }
namespace Daldevel.RemoteDesktopManager.Networks { internal class NamespacePlaceholder {} }
namespace DaldevelLogger { internal class NamespacePlaceholder {} }
