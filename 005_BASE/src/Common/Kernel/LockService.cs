/*
 * Forwards application-lock operations to the registered ILockService: capability and state flags,
 * the stored application logon, unlocking by password, and locking. No lock state lives here, and
 * every member reads or writes the implementation registered at the moment of the call.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ILockService (see ServiceContainer).
    public static class LockService
    {
        public static ILockService Instance => ServiceContainer.Resolve<ILockService>();

        public static bool CanLockWithApplicationPassword
        {
            get => Instance.CanLockWithApplicationPassword;
        }

        public static bool CanLockWithWindowsPassword
        {
            get => Instance.CanLockWithWindowsPassword;
        }

        /// <summary>
        /// The getter and setter resolve the service separately. A read followed by a write
        /// therefore reaches two different instances if the registration changes between them.
        /// </summary>
        public static string GoogleAuthenticatorKey
        {
            get => Instance.GoogleAuthenticatorKey;
            set => Instance.GoogleAuthenticatorKey = value;
        }

        public static string IntegratedValue
        {
            get => Instance.IntegratedValue;
        }

        public static bool IsLocked
        {
            get => Instance.IsLocked;
        }

        public static void ClearApplicationLogon() => Instance.ClearApplicationLogon();

        public static bool EnsureApplicationUnlocked(string password) => Instance.EnsureApplicationUnlocked(password);

        /// <summary>
        /// isAutomatic defaults to false here and is always forwarded.
        /// </summary>
        public static void Lock(bool minimize , bool isAutomatic = false) => Instance.Lock(minimize, isAutomatic);

        /// <summary>
        /// nIterations defaults to 1000 here and is always passed on. Facade callers that omit it
        /// therefore send 1000 whatever the interface declares.
        /// </summary>
        public static void SaveApplicationLogon(string password , int nIterations = 1000) => Instance.SaveApplicationLogon(password, nIterations);
    }
}
