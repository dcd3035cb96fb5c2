using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A browser extension associated with the program: its id, the AES key agreed and its realm.</summary>
    public class HttpBrowserLinkerInfo
    {
        public string AesKey { get; set; }

        public Guid Id { get; set; }

        public string Realm { get; set; }
    }

    /// <summary>
    /// The browser extensions associated during this run of the program (an extension associates again after a
    /// restart: keys are kept in memory only).
    /// </summary>
    public static class HttpBrowserLinkerInfoManager
    {
        private static readonly Dictionary<Guid, HttpBrowserLinkerInfo> infos = new Dictionary<Guid, HttpBrowserLinkerInfo>();

        public static void AddHttpBrowserLinkerInfo(HttpBrowserLinkerInfo info)
        {
            if (info == null)
            {
                return;
            }

            lock (infos)
            {
                infos[info.Id] = info;
            }
        }

        public static HttpBrowserLinkerInfo GetHttpBrowserLinkerInfo(Guid id)
        {
            lock (infos)
            {
                return infos.TryGetValue(id, out var info) ? info : null;
            }
        }

        public static bool RemoveHttpBrowserLinkerInfo(Guid id)
        {
            lock (infos)
            {
                return infos.Remove(id);
            }
        }
    }
}
