/*
 * Forwards connection override queries and application to the registered
 * IConnectionOverrideService, resolving it on each access, so the facade keeps no override state
 * itself.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IConnectionOverrideService (see ServiceContainer).
    public static class ConnectionOverrideService
    {
        public static IConnectionOverrideService Instance => ServiceContainer.Resolve<IConnectionOverrideService>();

        /// <summary>
        /// Both getter and setter go to the service, so a value set here is kept only if the
        /// service keeps it.
        /// </summary>
        public static string ConnectionUserOverridesSaverString
        {
            get => Instance.ConnectionUserOverridesSaverString;
            set => Instance.ConnectionUserOverridesSaverString = value;
        }

        /// <summary>
        /// ApplyOverride(c, mode) applies credentials too, since applyCredentials defaults to true
        /// here.
        /// </summary>
        public static void ApplyOverride(Connection connection, OverrideMode mode, bool applyCredentials = true) => Instance.ApplyOverride(connection, mode, applyCredentials);

        public static BaseConnectionOverride GetConnectionOverride(Connection connection, OverrideMode mode) => Instance.GetConnectionOverride(connection, mode);

        /// <summary>
        /// Omitting mode checks OverrideMode.Both in both Has methods.
        /// </summary>
        public static bool HasCredentialsOverride(Connection connection, OverrideMode mode = OverrideMode.Both) => Instance.HasCredentialsOverride(connection, mode);

        public static bool HasOverride(Connection connection, OverrideMode mode = OverrideMode.Both) => Instance.HasOverride(connection, mode);
    }
}
