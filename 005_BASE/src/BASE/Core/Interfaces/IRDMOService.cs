/*
 * Handles the cloud account side: login and logout, the logged-in user, cloud clients, backups
 * with history, restore by history ID, schema messages, and processing of login messages. Backup
 * sends the connections as a string along with entry and item counts, and restore returns a
 * Connection array.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using System.Net.WebSockets;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMOService : IService
    {
        bool DisableGoOfflineFromLucidLogin { get; set; }
        bool IsLogged { get; }
        string LoggedUserName { get; }

		IRDMOClient WebProxy { get; }

		IRDMOClient CreateCloudClient();
        RDMOSaveBackupResult Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup);
        RDMOBackupHistory[] GetBackupHistory(string dataSourceName);
        /// <summary>
        /// Both flags must be passed; neither has a default.
        /// </summary>
        bool Login(bool forcePromptLucid, bool isFirstLogin);
        void Logout(bool reset);
        void ProcessMessages(RDMOLoginEntity rdmoLoginInfo);
        Connection[] Restore(string dataSourceName, int historyId);
        /// <summary>
        /// body is optional and defaults to null.
        /// </summary>
        bool SendSchemaMessage(string xml, string body = null);
        void ShowSaveResultError(SaveResult result, string details);
        RDMOSubscriptionType ToRDMOSubscriptionType(SubscriptionProductType subscriptionType);
    }
}
