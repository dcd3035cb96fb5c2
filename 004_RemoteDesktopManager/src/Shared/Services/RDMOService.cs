using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a RDMO service.
    /// </summary>
    public class RDMOService : IRDMOService
    {
        #region Properties
        /// <summary>
        /// Gets a value indicating whether this instance is logged.
        /// </summary>
        /// <value><c>true</c> if this instance is logged; otherwise, <c>false</c>.</value>
        public bool IsLogged
        {
            get
            {
                // The logged state lives in the static RDMOManager, so every instance of this
                // service reports the same value.
                return RDMOManager.IsLogged;
            }
        }

        /// <summary>
        /// Gets the logged user name.
        /// </summary>
        /// <value>The logged user name.</value>
        public string LoggedUserName
        {
            get
            {
                return RDMOManager.LoggedUserName;
            }
        }

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                return "RDMOService";
            }
        }

        /// <summary>
        /// Gets a value indicating whether the go off line menu on the Manage User account dialog should be disabled
        /// </summary>
        /// <value><c>true</c> if go off line if disabled; otherwise, <c>false</c>.</value>
        public bool DisableGoOfflineFromLucidLogin
        {
            get
            {
                return RDMOManager.DisableGoOfflineFromLucidLogin;
            }

            // The setter writes straight to the static manager, so the change is shared by all
            // instances.
            set
            {
                RDMOManager.DisableGoOfflineFromLucidLogin = value;
            }
        }

        /// <summary>
        /// Gets the web proxy.
        /// </summary>
        /// <value>The web proxy.</value>
        public IRDMOClient WebProxy
        {
            get
            {
                // This returns the client held by the manager. It is a different object from the
                // one CreateCloudClient builds.
                return RDMOManager.WebProxy;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Backups the specified data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="connections">The connections.</param>
        /// <param name="entryCount">The entry count.</param>
        /// <param name="itemCount">The item count.</param>
        /// <param name="manualBackup">if set to <c>true</c> [manual backup].</param>
        /// <returns>The backup restule</returns>
        public RDMOSaveBackupResult Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
        {
            // All five arguments reach the manager unchanged, and entryCount and itemCount are not
            // checked here.
            return RDMOManager.Backup(dataSource, connections, entryCount, itemCount, manualBackup);
        }
        /// <summary>
        /// Creates the cloud client.
        /// </summary>
        /// <returns>The rdmo client</returns>
        public IRDMOClient CreateCloudClient()
        {
            // Each call constructs a new RDMOWebApiClient around a new CloudManagerWrapper.
            // Nothing in this class keeps or disposes it.
            return new RDMOWebApiClient(new RDMOManager.CloudManagerWrapper());
        }
        /// <summary>
        /// Gets the backup history.
        /// </summary>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <returns>The rdmo backup history</returns>
        public RDMOBackupHistory[] GetBackupHistory(string dataSourceName)
        {
            return RDMOManager.GetBackupHistory(dataSourceName);
        }
        /// <summary>
        /// Logins the specified force prompt lucid.
        /// </summary>
        /// <param name="forcePromptLucid">if set to <c>true</c> [force prompt lucid].</param>
        /// <param name="isFirstLogin">if set to <c>true</c> [is first login].</param>
        /// <returns>The login result.</returns>
        public bool Login(bool forcePromptLucid, bool isFirstLogin)
        {
            // The two flags are passed in the order given, and the bool result comes from the
            // manager.
            return RDMOManager.Login(forcePromptLucid, isFirstLogin);
        }
        /// <summary>
        /// Logouts the specified reset.
        /// </summary>
        /// <param name="reset">if set to <c>true</c> [reset].</param>
        public void Logout(bool reset)
        {
            // reset is forwarded unchanged; its effect is decided by the manager.
            RDMOManager.Logout(reset);
        }
        /// <summary>
        /// Processes the messages.
        /// </summary>
        /// <param name="rdmoLoginInfo">The rdmo login information.</param>
        public void ProcessMessages(RDMOLoginEntity rdmoLoginInfo)
        {
            RDMOManager.ProcessMessages(rdmoLoginInfo);
        }
        /// <summary>
        /// Restores the specified data source name.
        /// </summary>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <param name="historyId">The history id.</param>
        /// <returns>The restored connections</returns>
        public Connection[] Restore(string dataSourceName, int historyId)
        {
            // historyId is forwarded as given for the named data source, with no check here that
            // the two belong together.
            return RDMOManager.Restore(dataSourceName, historyId);
        }
        /// <summary>
        /// Sends the schema message.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <param name="body">The body.</param>
        /// <returns>The result</returns>
        public bool SendSchemaMessage(string xml, string body = null)
        {
            // body defaults to null, so callers that omit it pass null to the manager.
            return RDMOManager.SendSchemaMessage(xml, body);
        }
        /// <summary>
        /// Shows the save result error.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="details">The details.</param>
        public void ShowSaveResultError(SaveResult result, string details)
        {
            // The result and details are forwarded unchanged; showing the error is done by the
            // manager.
            RDMOManager.ShowSaveResultError(result, details);
        }
        /// <summary>
        /// To the RDMO subscription type.
        /// </summary>
        /// <param name="subscriptionType">Type of the subscription.</param>
        /// <returns>The rdmo subscription type</returns>
        public RDMOSubscriptionType ToRDMOSubscriptionType(SubscriptionProductType subscriptionType)
        {
            // The mapping between the two enums lives in the manager, so a new subscription type
            // must be handled there.
            return RDMOManager.ToRDMOSubscriptionType(subscriptionType);
        }
        #endregion
    }
}
