namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Registered (and reached through Kernel.ConnectionTypeService) as the session type service.</summary>
    public partial class ConnectionTypeService : IConnectionTypeService
    {
    }
}
