// Namespaces that entry settings views name in a using directive but take nothing from.
namespace Remotedesktopmanager { internal class __PhG7a {} }
namespace Daldevel.RemoteDesktopManager.Host.Kernel.Datatypes { internal class __PhG7b {} }
namespace Daldevel.RemoteDesktopManager.Networks { internal class __PhG7c {} }
namespace DaldevelLogger { internal class __PhG7d {} }
