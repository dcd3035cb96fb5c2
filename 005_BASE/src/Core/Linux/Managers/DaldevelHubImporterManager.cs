/*
 * Moves local connections into a hub vault. Connect stores a hub client and key in static fields,
 * and GetVaults, ImportEntry and the folder check all read those fields later, so Connect must
 * succeed before any of them is called. ChangeConnectionsIDs prepares a batch for import by giving
 * every connection a fresh ID through its serialized text.
 * CheckForDuplicateAndCreateMissingFoldersForImport compares the batch with what the vault already
 * holds. It drops entries that collide with the vault and gathers the folder paths the batch
 * needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Business;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Interoperability.Exceptions;
using Daldevel.Hub.Core;
using Daldevel.Hub.Core.Authentication;
using Daldevel.Hub.Core.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DaldevelHubImporterManager
    {
        /// <summary>
        /// Set only by a successful Connect. Until then it is null.
        /// </summary>
        public static HubClient HubClient;
        /// <summary>
        /// Key returned by the hub at Connect. It is passed to every entry conversion so entries
        /// are encrypted and decrypted for this hub.
        /// </summary>
        static byte[] hubKey = null;
        public static bool IsLogged { get; set; }

        /// <summary>
        /// Old IDs are mapped to new GUIDs before any connection is processed. A connection that
        /// mentions another batch member's ID in its serialized text therefore gets that reference
        /// rewritten to the same new value. Each connection is deep-cloned, serialized, rewritten
        /// for every mapping, and deserialized again. A result that does not come back as a
        /// Connection is dropped, so the output can be shorter than the input.
        /// </summary>
        public static Connection[] ChangeConnectionsIDs(Connection[] connections)
        {
            List<Connection> newConnections = new List<Connection>();
            List<KeyValuePair<string, string>> IdValues = new List<KeyValuePair<string, string>>();

            foreach (var c in connections)
            {
                // If two inputs share an ID, both pairs are added. The first replacement rewrites
                // every occurrence, so the second pair matches nothing.
                IdValues.Add(new KeyValuePair<string, string>(c.ID.ToString(), Guid.NewGuid().ToString()));
            }

            int current = 0;
            try
            {
                foreach (var c in connections)
                {
                    current++;
                    UIService.ShowWaitProgress(MsgResources.ChangingConnectionIDs);

                    var morph = SerializationManager.SaveObjectToString(c.Clone(true, true));

                    foreach (var kv in IdValues)
                    {
                        // GUID text holds only hex digits and hyphens, so as a regex pattern and
                        // as a replacement it behaves literally.
                        morph = Regex.Replace(morph, kv.Key, kv.Value);
                    }

                    var connection = SerializationManager.LoadObjectFromString(morph, typeof(Connection), true, null) as Connection;
                    if (connection != null)
                        newConnections.Add(connection);

                }
            }
            finally
            {
                // Runs on success or failure, so the wait indicator never stays visible after an
                // exception.
                UIService.HideWaitProgress();
            }

            return newConnections.ToArray();
        }

        public async static Task<bool> Connect(string host, string username)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }

            if (!host.ToLowerInvariant().StartsWith("http"))
            {
                host = "https://" + host;
            }

            HubAuthenticationResponse connectionResult = await HubAuthenticationManager.ConnectToHub(host, username, OnHandleException);
            if (connectionResult.isSuccess)
            {
                // The stored client and key are replaced only on success. A failed attempt leaves
                // the previous connection in place.
                HubClient = connectionResult.HubClient;
                hubKey = connectionResult.HubKey;
                return true;
            }
            else
            {
                UIManager.ShowErrorMessage(connectionResult.ErrorMessage);
                return false;
            }
        }

        /// <summary>
        /// Errors are logged and shown to the user, and null is returned, so callers must check for
        /// null.
        /// </summary>
        public static Vault[] GetVaults()
        {
            var (result, error) = HubClientUtils.GetVaults(HubClient);
            if (error != null)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(error);
                UIManager.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, error.Message));
                return null;
            }
            return result;
        }

        /// <summary>
        /// The entry is written under the Id produced by the conversion. Only HubException is
        /// caught and turned into false, with the detailed message preferred for the log. Other
        /// exceptions reach the caller.
        /// </summary>
        public static bool ImportEntry(Connection connection, Guid vaultID)
        {
            try
            {
                Entry entry = HubClientUtils.ConvertConnectionToEntry(HubClient, connection, vaultID.ToString(), hubKey, false);
                HubClient.PutEntry(vaultID, entry.Id, entry);
                return true;
            }
            catch (HubException ex)
            {
                LogManager.LogSilentError(string.IsNullOrEmpty(ex.DetailedMessage) ? ex.Message : ex.DetailedMessage, true);
                return false;

            }
        }

        /// <summary>
        /// Expands a backslash path into each of its prefixes. For "A\B\C\" the trailing separator
        /// is trimmed, giving "A", "A\B" and "A\B\C". Each is added unless it is already queued or
        /// already in the hub. A null or empty group adds nothing.
        /// </summary>
        static void AddGroupAndGroupPath(string group, List<string> foldersToCreate, List<string> foldersInHub)
        {
            if (!string.IsNullOrEmpty(group))
            {
                string[] folderPath = group.TrimEnd(new char[] { '\\' }).Split(new char[] { '\\' });
                string folders = string.Empty;

                foreach (string f in folderPath)
                {
                    if (!string.IsNullOrEmpty(folders))
                    {
                        folders = folders + "\\" + f;
                    }
                    else
                    {
                        folders = f;
                    }

                    if (!foldersToCreate.Contains(folders) && !foldersInHub.Contains(folders))
                    {
                        foldersToCreate.Add(folders);
                    }
                }
            }
        }

        /// <summary>
        /// The import list is walked backwards so that removing the current item never shifts items
        /// not yet visited. An item that compares equal to an existing vault folder is removed. An
        /// item whose ID matches any vault entry is logged, moved to failedImportConnections and
        /// removed. If the vault read returns null, the list is left untouched.
        /// </summary>
        static void CheckForDuplicateAndCreateMissingFoldersForImport(List<Connection> connectionsToImport, Guid vaultID, List<Connection> failedImportConnections)
        {
            List<string> foldersToCreate = new List<string>();
            List<string> foldersInHub = new List<string>();

            List<Connection> connectionsOfVault = HubClientUtils.GetConnectionsFromHubVault(HubClient, hubKey, vaultID);
            List<Connection> groupsInVault = new List<Connection>();

            if (connectionsOfVault != null && connectionsOfVault.Count > 0)
            {
                groupsInVault = connectionsOfVault.Where(c => c.ConnectionType == ConnectionType.Group).ToList();
            }

            for (int i = connectionsToImport.Count - 1; i >= 0; i--)
            {
                Connection connection = connectionsToImport[i];

                if (connectionsOfVault != null)
                {
                    foreach (Connection c in groupsInVault)
                    {
                        if (connection.CompareTo(c) == 0)
                        {
                            connectionsToImport.Remove(connection);
                        }
                        else
                        {
                            if (!foldersInHub.Contains(c.Group))
                            {
                                foldersInHub.Add(c.Group);
                            }
                        }
                    }

                    foreach (Connection c in connectionsOfVault)
                    {
                        if (connection.ID == c.ID)
                        {
                            LogManager.LogSilentError(string.Format(MsgResources.FailedToImportEntryXBecauseAnEntryWithTheSameIDAlreadyExistsInYourHub, connection.Name));
                            failedImportConnections.Add(connection);
                            connectionsToImport.Remove(connection);
                        }
                        else
                        {
                            AddGroupAndGroupPath(connection.Group, foldersToCreate, foldersInHub);
                        }
                    }

                    // With an empty vault the loops above do not run, so the item's folder path is
                    // collected here instead.
                    if (connectionsOfVault.Count == 0)
                    {
                        AddGroupAndGroupPath(connection.Group, foldersToCreate, foldersInHub);
                    }
                }
            }

            // A folder the batch itself brings as a group entry needs no separate creation.
            foreach (Connection newGroup in connectionsToImport.Where(c => c.ConnectionType == ConnectionType.Group))
            {
                if (foldersToCreate.Contains(newGroup.Group))
                    foldersToCreate.Remove(newGroup.Group);
            }
        }

        /// <summary>
        /// Connection errors are only logged here. The user-facing message comes from the failed
        /// response in Connect.
        /// </summary>
        static void OnHandleException(object sender, Exception e)
        {
            LogManager.LogSilentErrorWithoutErrorHandling(e);
        }
    }
}
