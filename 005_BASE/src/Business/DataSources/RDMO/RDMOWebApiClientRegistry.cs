/*
 * Keeps one online-service client per credential entry id for the life of the process. Get creates
 * a client on the first request and returns that same client afterwards. Remove logs the client
 * out and forgets it, so the next Get makes a fresh one. Both methods lock the dictionary, so
 * callers on several threads can share it.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients
{
    /// <summary>One online-service client per credential entry (Hub credentials), kept for the run.</summary>
    public static class RDMOWebApiClientRegistry
    {
        private static readonly Dictionary<Guid, IRDMOClient> clients = new Dictionary<Guid, IRDMOClient>();

        public static IRDMOClient Get(Guid connectionID)
        {
            lock (clients)
            {
                if (!clients.TryGetValue(connectionID, out IRDMOClient client))
                {
                    client = RDMOService.CreateCloudClient();
                    clients[connectionID] = client;
                }

                return client;
            }
        }

        public static void Remove(Guid connectionID)
        {
            lock (clients)
            {
                if (clients.TryGetValue(connectionID, out IRDMOClient client))
                {
                    client.Logout();
                    clients.Remove(connectionID);
                }
            }
        }
    }
}
