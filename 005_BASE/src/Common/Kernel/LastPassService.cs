/*
 * Reaches a LastPass account list through the registered ILastPassService. Init takes a
 * credentials entry, IsInitialized reads the implementation's flag, and AccountList returns
 * PasswordManagerAccess Account objects. This class keeps no state, so any required order between
 * Init and AccountList lives in the implementation.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using PasswordManagerAccess.LastPass;
    using System.Collections.Generic;

    // Static access to the registered ILastPassService (see ServiceContainer).
    public static class LastPassService
    {
        public static ILastPassService Instance => ServiceContainer.Resolve<ILastPassService>();

        public static bool IsInitialized
        {
            get => Instance.IsInitialized;
        }

        public static IEnumerable<Account> AccountList() => Instance.AccountList();

        public static void Init(CredentialsConnection credentialsConnection) => Instance.Init(credentialsConnection);
    }
}
