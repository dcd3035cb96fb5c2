/*
 * A static front over one shared online client. Most calls that need the account go through
 * EnsureLogged, which tries a sign-in when none is active. Errors from the web client are written
 * with LogSilentError and come back as empty arrays, false or a failed RDMOSaveBackupResult rather
 * than being thrown. Restore has no such catch, so errors from GetBackup or the deserialization
 * reach its caller. The nested CloudManagerWrapper is the data source the client is built with,
 * and it reads its server address from the options.
 */
using System;
using System.Linq;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The program's own account on the vendor's online service (address in the options, RDMOUrl): sign-in,
    /// online backups of data sources and their restore. The service itself is not part of this program.
    /// Licences are not obtained through it: ApplyUserLicense always answers that none applies.
    /// </summary>
    public static partial class RDMOManager
    {
        /// <summary>
        /// The one client shared by every member; WebProxy creates it on first use, and only
        /// Logout(true) drops it.
        /// </summary>
        private static IRDMOClient webProxy;

        public static bool DisableGoOfflineFromLucidLogin { get; set; }

        /// <summary>
        /// Reads the field, not WebProxy, so asking whether the user is signed in never creates a
        /// client.
        /// </summary>
        public static bool IsLogged => webProxy != null && webProxy.IsLogged;

        public static string LoggedUserName => IsLogged ? webProxy.Email : string.Empty;

        /// <summary>
        /// Created with a CloudManagerWrapper; the same instance is then reused until Logout(true)
        /// clears the field.
        /// </summary>
        public static IRDMOClient WebProxy => webProxy ?? (webProxy = new RDMOWebApiClient(new CloudManagerWrapper()));

        /// <summary>A licence from the online account: none is ever applied by this program (false).</summary>
        public static bool? ApplyUserLicense()
        {
            return false;
        }

        /// <summary>
        /// The backup is stored online under OnlineBackupDataSourceName when set, else under the
        /// data source's Name; a null reply from the service is taken as success.
        /// </summary>
        public static RDMOSaveBackupResult Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
        {
            if (dataSource == null || !EnsureLogged())
            {
                return new RDMOSaveBackupResult { Success = false, Message = "Not signed in to the online service." };
            }

            try
            {
                return WebProxy.WebClient.SaveBackup(dataSource.OnlineBackupDataSourceName ?? dataSource.Name, connections, entryCount, itemCount, manualBackup)
                       ?? new RDMOSaveBackupResult { Success = true };
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return new RDMOSaveBackupResult { Success = false, Message = ex.Message };
            }
        }

        /// <summary>Names of the data sources that have backups online.</summary>
        public static string[] GetBackupDataSources()
        {
            // Checks IsLogged instead of EnsureLogged, so this never prompts a sign-in and just
            // answers empty when signed out.
            if (!IsLogged)
            {
                return new string[0];
            }

            try
            {
                // Names that are null or empty are dropped and repeats removed, first occurrence
                // kept: histories for "Main", "Lab", "Main" give ["Main", "Lab"].
                return WebProxy.WebClient.GetBackupHistory(null).Select(h => h.DataSourceName).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToArray();
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return new string[0];
            }
        }

        public static RDMOBackupHistory[] GetBackupHistory(string dataSourceName)
        {
            if (!EnsureLogged())
            {
                return new RDMOBackupHistory[0];
            }

            try
            {
                return WebProxy.WebClient.GetBackupHistory(dataSourceName);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return new RDMOBackupHistory[0];
            }
        }

        /// <summary>
        /// UserCanceled is cleared first so a cancel from an earlier attempt does not carry over.
        /// The answer is always the client's own IsLogged, also when the service returned no
        /// entity.
        /// </summary>
        public static bool Login(bool forcePromptLucid, bool isFirstLogin)
        {
            IRDMOClient client = WebProxy;
            client.UserCanceled = false;
            RDMOLoginEntity entity = client.Login(null, null, forcePromptLucid, "Remote Desktop Manager");
            if (entity == null)
            {
                return client.IsLogged;
            }

            // Any message is shown for every result, before the header is persisted.
            ProcessMessages(entity);
            if (entity.Result == RDMOLoginResult.Success || entity.Result == RDMOLoginResult.Authorized)
            {
                // Only Success and Authorized results persist the header; other results leave the
                // client as it was.
                client.PersistHeader(entity);
            }

            return client.IsLogged;
        }

        public static void Logout(bool reset)
        {
            // With reset false the client object is kept; with reset true the next WebProxy read
            // builds a fresh one.
            webProxy?.Logout();
            if (reset)
            {
                webProxy = null;
            }
        }

        /// <summary>Shows the message the service sent with a sign-in, if any.</summary>
        public static void ProcessMessages(RDMOLoginEntity rdmoLoginInfo)
        {
            if (rdmoLoginInfo == null || string.IsNullOrEmpty(rdmoLoginInfo.Message))
            {
                return;
            }

            // Success and Authorized messages are shown as information, every other result as an
            // error.
            if (rdmoLoginInfo.Result == RDMOLoginResult.Success || rdmoLoginInfo.Result == RDMOLoginResult.Authorized)
            {
                UIService.ShowMessage(rdmoLoginInfo.Message);
            }
            else
            {
                UIService.ShowErrorMessage(rdmoLoginInfo.Message, false);
            }
        }

        /// <summary>The entries of an online backup.</summary>
        public static Connection[] Restore(string dataSourceName, int historyId)
        {
            if (!EnsureLogged())
            {
                return new Connection[0];
            }

            string xml = WebProxy.WebClient.GetBackup(dataSourceName, historyId);
            if (string.IsNullOrEmpty(xml))
            {
                return new Connection[0];
            }

            // A null deserialization result becomes an empty array, so callers never get null.
            return (Connection[])SerializationManager.LoadObjectFromString(xml, typeof(Connection[])) ?? new Connection[0];
        }

        public static bool SendSchemaMessage(string xml, string body = null)
        {
            if (!EnsureLogged())
            {
                return false;
            }

            try
            {
                return WebProxy.WebClient.SendSchemaMessage(xml, body);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>A registration is not sent anywhere by this program; it is only written to the log.</summary>
        public static void SendRegistrationStandard(string name)
        {
            LogManager.LogInfo("Registration for " + name + " not sent: no registration server is used.");
        }

        public static void ShowSaveResultError(SaveResult result, string details)
        {
            // With details, the result name and the details go on two lines, e.g. a result
            // followed by a newline and "Name already used"; without details only the result name
            // is shown.
            string message = string.IsNullOrEmpty(details) ? result.ToString() : result + Environment.NewLine + details;
            UIService.ShowErrorMessage(message, false);
        }

        public static RDMOSubscriptionType ToRDMOSubscriptionType(SubscriptionProductType subscriptionType)
        {
            // Values not listed here map to Unknown instead of throwing.
            switch (subscriptionType)
            {
                case SubscriptionProductType.Free:
                    return RDMOSubscriptionType.None;
                case SubscriptionProductType.Basic:
                    return RDMOSubscriptionType.Basic;
                case SubscriptionProductType.Professional:
                    return RDMOSubscriptionType.Pro;
                case SubscriptionProductType.Enterprise:
                    return RDMOSubscriptionType.Enterprise;
                default:
                    return RDMOSubscriptionType.Unknown;
            }
        }

        /// <summary>
        /// Because of ||, Login runs only when not already signed in, with no forced prompt and not
        /// as a first login.
        /// </summary>
        private static bool EnsureLogged()
        {
            return IsLogged || Login(false, false);
        }

        /// <summary>The program's own online account as a cloud data source (address from the options).</summary>
        public class CloudManagerWrapper : ICloudDataSource
        {
            /// <summary>
            /// The wrapper always answers Guid.Empty as its ID.
            /// </summary>
            public Guid ID { get; } = Guid.Empty;

            public string Name => "Online service";

            /// <summary>
            /// Read from the options each time the property is accessed, not stored.
            /// </summary>
            public string Server => OptionManager.Options.RDMOUrl;

            public string UserName { get; set; }
        }
    }
}
