/*
 * Exposes the static LastPassManager through ILastPassService. Every member passes straight to the
 * manager, so the initialized state and the accounts live in the manager and are shared by all
 * instances of this service.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using PasswordManagerAccess.LastPass;

namespace Daldevel.RemoteDesktopManager.Services.Vaults
{
    // The ILastPassService that start-up registers (ServiceInitializer): LastPassManager behind the service interface.
    public class LastPassService : ILastPassService
    {
        public bool IsInitialized => LastPassManager.IsInitialized;

        public string ServiceName => "LastPassService";

        public IEnumerable<Account> AccountList() => LastPassManager.AccountList();

        public void Init(CredentialsConnection credentialsConnection) => LastPassManager.Init(credentialsConnection);

        public Account SelectLastPassEntry(CredentialsConnection credentialConnection) => LastPassManager.SelectLastPassEntry(credentialConnection);

        /// <summary>
        /// Both the result and the out value are exactly what the manager gives back.
        /// </summary>
        public bool TryGetItem(string accountId, out Account account) => LastPassManager.TryGetItem(accountId, out account);
    }
}
