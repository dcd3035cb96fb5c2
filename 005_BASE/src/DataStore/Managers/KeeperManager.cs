/*
 * Reads all records of a Keeper vault with a given username and password, and turns each record
 * into a KeeperRecord that carries a folder path. GetAccounts runs the async login and vault sync
 * on the thread pool and blocks for the result. KeeperAuthUI answers the SDK's prompts: it
 * supplies the given credentials once and asks the user for a two-factor code. Exceptions are
 * caught inside the task. A user cancel returns an empty array with only a debug log, and any
 * other exception is logged and shown as an error before an empty array is returned.
 */
using Daldevel.RemoteDesktopManager.Business;
using KeeperSecurity.Sdk;
using KeeperSecurity.Sdk.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class KeeperManager
    {
        public class KeeperAuthUI : IAuthUI
        {
            readonly string password;
            readonly string username;
            /// <summary>
            /// Counts credential requests; a repeat request throws a cancel exception instead of
            /// offering the same credentials again.
            /// </summary>
            int retryCount;

            public KeeperAuthUI(string username, string password)
            {
                this.username = username;
                this.password = password;
            }

            public Task<bool> DisplayDialog(DialogType dialog, string information)
            {
                switch (dialog)
                {
                    case DialogType.AccountRecoveryResult:
                        Kernel.UIService.ShowMessage(information);
                        break;

                    case DialogType.AccountTransfer:
                        // An account transfer proceeds only if the user confirms; a recovery
                        // result is shown, and every other dialog type returns true.
                        var result = Kernel.UIService.ShowConfirmationMessage(information, false, MessageBoxIcon.Question);
                        return Task.FromResult(result);
                }
                return Task.FromResult(true);
            }

            public Task<string> GetNewPassword(PasswordRuleMatcher matcher)
            {
                throw new Exception("Keeper: GetNewPassword called.");
            }

            public Task<string> GetTwoFactorCode()
            {
                var password = Kernel.UIService.ShowLoginPassword(UIResources.gbKeeperOTP, null);
                return Task.FromResult(password);
            }

            public Task<IUserCredentials> GetUserCredentials(IUserCredentials credentials)
            {
                if (retryCount > 0)
                {
                    throw new UserCancelConnectionException();
                }

                retryCount++;

                return Task.FromResult((IUserCredentials)new UserCredencials
                {
                    Username = username,
                    Password = password,
                });
            }
        }

        /// <summary>
        /// Marker strings joined into folder paths: the separator goes between a parent name and a
        /// child name, and the shared marker is appended to shared folder names.
        /// </summary>
        public const string FOLDER_SEPARATOR_STRING = "DEVObbDEVO";
        public static string SHARED_FOLDER_STRING = "DEVOaaDEVO";

        public static KeeperRecord[] GetAccounts(string username, string password)
        {
            Exception exception = null;
            // Runs on the thread pool and is blocked on with Result; exceptions are captured into
            // the local variable instead of being rethrown through Result.
            var vault = Task.Run(async () =>
            {
                try
                {
                    var endpoint = new KeeperEndpoint(new KeeperSecureStorage());
                    var auth = new AuthContext(endpoint, new KeeperAuthUI(username, password));
                    return await LoadVaultData(auth);
                }
                catch (Exception ex)
                {
                    exception = ex;
                    return null;
                }

            }).Result;

            if (exception != null && !(exception is UserCancelConnectionException))
            {
                LogManager.LogSilentError(exception);
                Kernel.UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog, false);
                return new KeeperRecord[] { };
            }

            if (vault == null)
            {
                LogManager.LogDebug("Keeper: vault is null.");
                return new KeeperRecord[] { };
            }

            var results = new List<KeeperRecord>();

            foreach (var record in vault.Records)
            {
                var rdmRecord = new KeeperRecord(record);
                var folder = string.Empty;

                // The first folder whose record list holds the record's UID decides the path; a
                // record found in no folder keeps an empty path.
                foreach (var _ in vault.keeperFolders)
                {
                    if (_.Value.Records.Contains(record.Uid))
                    {
                        folder = GetKeeperRecordFolderPath(vault, _.Value, folder);
                        break;
                    }
                }

                rdmRecord.Folder = folder;
                results.Add(rdmRecord);
            }


            return results.ToArray();
        }

        private static string GetKeeperRecordFolderPath(KeeperSecurity.Sdk.Vault vault, FolderNode folderNode, string currentResult)
        {
            if (vault == null || folderNode == null)
            {
                return currentResult;
            }
            var folderName = folderNode.Name;
            if (folderNode.FolderType == FolderType.SharedFolder)
            {
                folderName += SHARED_FOLDER_STRING;
            }

            // Builds the path upward by prefixing each ancestor. For a record in shared "Servers"
            // under "Work", the first call gives Servers plus the shared marker, and the parent
            // call gives Work, the separator, Servers and the marker.
            currentResult = string.IsNullOrEmpty(currentResult) ? folderName : folderName + FOLDER_SEPARATOR_STRING + currentResult;

            // Recursion stops when no folder has the parent UID, as happens at the root.
            foreach (var _ in vault.keeperFolders)
            {
                if (_.Value.FolderUid == folderNode.ParentUid)
                {
                    return GetKeeperRecordFolderPath(vault, _.Value, currentResult);
                }
            }

            return currentResult;
        }

        private static async Task<Vault> LoadVaultData(AuthContext auth)
        {
            await auth.Login(null);

            // Login can return without a session token, so that case becomes an exception, which
            // GetAccounts logs and reports.
            if (string.IsNullOrEmpty(auth.SessionToken))
            {
                throw new Exception("Keeper: Unable to login.");
            }

            var vault = new Vault(auth);

            await vault.SyncDown();
            return vault;
        }
    }
}
