/*
 * Routes account lookups and sign-in for the PasswordManagerAccess.StickyPassword library to the
 * registered IStickyPasswordService. The service is resolved again on each call, and no account or
 * sign-in state is kept in this class.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;
    using PasswordManagerAccess.StickyPassword;

    // Static access to the registered IStickyPasswordService (see ServiceContainer).
    public static class StickyPasswordService
    {
        public static IStickyPasswordService Instance => ServiceContainer.Resolve<IStickyPasswordService>();

        public static Account GetAccount(long id) => Instance.GetAccount(id);

        public static Account[] GetAccounts() => Instance.GetAccounts();

        public static bool Initialize(string username, string password) => Instance.Initialize(username, password);
    }
}
