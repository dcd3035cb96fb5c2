namespace Daldevel.RemoteDesktopManager.Services.Managers
{
    /// <summary>
    /// The quick connect of the services (IQuickConnectService and its implementation name this namespace): hands on
    /// to the client's <see cref="Daldevel.RemoteDesktopManager.Managers.QuickConnectManager"/>, which the quick
    /// connect window calls directly.
    /// </summary>
    public static class QuickConnectManager
    {
        public static bool QuickConnect(QuickConnectParameter parameter)
        {
            return Daldevel.RemoteDesktopManager.Managers.QuickConnectManager.QuickConnect(parameter);
        }
    }
}
