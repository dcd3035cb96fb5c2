using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPN;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The kinds of VPN (every <see cref="VPNTypeDescriptor"/> class of the program) and the VPNs opened before
    /// sessions: a VPN is known by its kind and name, opened once and shared by the sessions that need it, and
    /// closed with the last of them (or when asked to).
    /// </summary>
    public static class VPNManager
    {
        /// <summary>
        /// Keys from GetKey compare ignoring case, so names that differ only in case share one VPN.
        /// </summary>
        private static readonly Dictionary<string, OpenedVPN> opened = new Dictionary<string, OpenedVPN>(StringComparer.OrdinalIgnoreCase);
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// OpenLock makes openings run one at a time, so two sessions cannot start one VPN twice.
        /// SyncRoot guards the dictionary only and is taken inside OpenLock, never the other way
        /// round.
        /// </summary>
        private static readonly object OpenLock = new object();
        private static VPNTypeDescriptor[] descriptors;

        public static VPNTypeDescriptor[] Descriptors
        {
            get
            {
                if (descriptors == null)
                {
                    descriptors = TypeDescriptorRegistry.CreateDescriptors<VPNTypeDescriptor>();
                }

                // A copy, so callers cannot replace the elements of the shared array.
                return descriptors.ToArray();
            }
        }

        /// <summary>The VPNs open now.</summary>
        public static OpenedVPN[] OpenedVPNs
        {
            get
            {
                lock (SyncRoot)
                {
                    // VPNs whose process has ended are dropped first, so only running ones are
                    // listed.
                    RemoveEnded();
                    return opened.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// The result to use when the host answered the ping: the VPN is not needed, the session goes on as if its
        /// VPN were open (and nothing will be closed with it).
        /// </summary>
        public static VpnResult AddVPNGroupInfoAfterPing(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return new VpnResult(connection, connection, connection.VPNName, true, null, connection.VPN.Application, connection.VPN.ApplicationSubType, true);
        }

        /// <summary>
        /// For an entry whose VPN is inherited, takes the VPN settings of the nearest folder above it that has its
        /// own VPN (the entry is left as it is when none has).
        /// </summary>
        public static void ApplyInheritedVPN(Connection connection)
        {
            if (connection == null || connection.VPN.Mode != VPNMode.Inherited)
            {
                return;
            }

            IEnumerable<Connection> folders = GroupConnectionTypeManager.GetInheritedGroups(connection, false) ?? Enumerable.Empty<Connection>();
            // Reversed to go from the nearest folder up to the root.
            foreach (var folder in Enumerable.Reverse(folders))
            {
                // The entry itself may be in the list when it is a folder.
                if (folder == null || folder.ID == connection.ID)
                {
                    continue;
                }

                var vpn = folder.VPN;
                if (vpn.Mode == VPNMode.Inherited || vpn.Mode == VPNMode.None || vpn.Mode == VPNMode.Disabled || vpn.Application == VPNApplication.None)
                {
                    continue;
                }

                // Cloned so that setting the name below does not change the folder's own settings.
                connection.VPN = vpn.Clone();
                if (string.IsNullOrEmpty(connection.VPN.Name))
                {
                    // The folder's VPN keeps the folder's name, so that its entries share one VPN.
                    connection.VPN.Name = folder.VPNName;
                }

                return;
            }
        }

        /// <summary>Closes the entry's VPN when no other session uses it any more (at once when <paramref name="force"/>).</summary>
        public static bool CloseVPN(Connection connection, bool force)
        {
            if (connection == null)
            {
                return false;
            }

            string key = GetKey(connection);
            OpenedVPN vpn;
            lock (SyncRoot)
            {
                if (!opened.TryGetValue(key, out vpn))
                {
                    return false;
                }

                // One use fewer, even when forced. The VPN stays open while other sessions still
                // count on it.
                vpn.UseCount--;
                if (vpn.UseCount > 0 && !force)
                {
                    return true;
                }

                // Removed under the lock before closing, so an opening that starts now does a
                // fresh open rather than sharing a VPN being closed.
                opened.Remove(key);
            }

            // Closed outside SyncRoot because closing shows a wait dialog and may take time.
            return Close(vpn);
        }

        /// <summary>Closes the VPN opened for a session (see <see cref="OpenVPN"/>); a VPN the session found opened is left alone.</summary>
        public static bool CloseVPN(VpnResult vpnResult, bool force = false)
        {
            // Only the session whose opening was recorded closes the VPN. A session that found it
            // open does not.
            if (vpnResult == null || !vpnResult.Opened || vpnResult.AlreadyOpened)
            {
                return false;
            }

            return CloseVPN(vpnResult.Vpn ?? vpnResult.Connection, force);
        }

        public static VPNTypeDescriptor Find(VPNApplication application, string applicationSubType)
        {
            // An exact sub-kind match first. Failing that, the descriptor of the kind with an
            // empty sub-kind.
            return Descriptors.FirstOrDefault(d => d.IsOfType(application, applicationSubType))
                ?? (string.IsNullOrEmpty(applicationSubType) ? null : Descriptors.FirstOrDefault(d => d.IsOfType(application, string.Empty)));
        }

        /// <summary>The key of an entry's VPN: its kind, sub-kind and name.</summary>
        public static string GetKey(Connection connection)
        {
            var vpn = connection.VPN;
            // With no sub-kind and the name Office, the key is "<kind>||Office".
            return vpn.Application + "|" + StringUtils.NullToEmpty(vpn.ApplicationSubType) + "|" + StringUtils.NullToEmpty(connection.VPNName);
        }

        /// <summary>Whether the entry's VPN is open: opened here and still running, or found open by its kind.</summary>
        public static bool IsOpened(Connection connection)
        {
            if (connection == null || connection.VPN.Application == VPNApplication.None)
            {
                return false;
            }

            lock (SyncRoot)
            {
                RemoveEnded();
                // Known here first. Otherwise the descriptor checks the system for a VPN opened
                // some other way.
                if (opened.ContainsKey(GetKey(connection)))
                {
                    return true;
                }
            }

            var descriptor = Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
            return descriptor != null && descriptor.IsOpened(connection);
        }

        /// <summary>
        /// Opens the entry's VPN through the opener of its kind, or shares it when it is already open. The result
        /// tells whether the VPN is open; null when the entry has no VPN.
        /// </summary>
        public static VpnResult OpenVPN(Connection connection, OpenConnectionParameter parameter = null)
        {
            if (connection == null || connection.VPN.Application == VPNApplication.None)
            {
                return null;
            }

            // Inheritance is resolved before the key is built, since the key uses the folder's VPN
            // kind and name.
            ApplyInheritedVPN(connection);
            string key = GetKey(connection);
            lock (OpenLock)
            {
                lock (SyncRoot)
                {
                    RemoveEnded();
                    if (opened.TryGetValue(key, out var existing))
                    {
                        // A sharing session adds a use. Its result is marked as already open.
                        existing.UseCount++;
                        return new VpnResult(connection, existing.Vpn, existing.Result.VPNName, true, existing.Result.Process, connection.VPN.Application, connection.VPN.ApplicationSubType, true);
                    }
                }

                var descriptor = Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
                var opener = descriptor?.CreateOpener();
                if (opener == null)
                {
                    // This kind of VPN has no client on this system (Windows or macOS clients).
                    LogManager.LogInfo(string.Format("The VPN \"{0}\" of kind {1} cannot be opened on this system.", connection.VPNName, descriptor?.Name ?? connection.VPN.Application.ToString()));
                    return new VpnResult(connection, connection, connection.VPNName, false, null, connection.VPN.Application, connection.VPN.ApplicationSubType);
                }

                VpnResult result;
                try
                {
                    result = opener.Open(connection, parameter);
                }
                catch (Exception e)
                {
                    LogManager.LogError(e);
                    result = null;
                }

                if (result == null || !result.Opened)
                {
                    return result ?? new VpnResult(connection, connection, connection.VPNName, false, null, connection.VPN.Application, connection.VPN.ApplicationSubType);
                }

                // A VPN the opener found running is not recorded, so it is never closed from here.
                if (!result.AlreadyOpened)
                {
                    lock (SyncRoot)
                    {
                        // The key cannot be present here: OpenLock has been held since the check
                        // above.
                        opened[key] = new OpenedVPN(key, connection, opener, result);
                    }

                    LogManager.LogVPNOpened(connection);
                }

                return result;
            }
        }

        /// <summary>Waits while a VPN client connects, with the opening message shown.</summary>
        public static void ShowWaitVPN(int milliseconds)
        {
            // Zero or less: no wait and no message.
            if (milliseconds <= 0)
            {
                return;
            }

            UIService.ShowWaitProgress(MsgResources.OpeningVPNConnection, () => Thread.Sleep(milliseconds));
        }

        /// <summary>The parameters of the host check done before opening a VPN: the entry's host, port and the ping method of the options.</summary>
        public static IsOnlineParameter ToVPNIsOnlineParameter(Connection connection)
        {
            var parameter = connection.ToIsOnlineParameter();
            string host = ConnectionTypeManager.GetHost(connection);
            if (!string.IsNullOrEmpty(host))
            {
                // The port part is cut from the host. The port is set from the type descriptor
                // below.
                parameter.Host = BusinessHelper.TrimPort(host);
            }

            var descriptor = ConnectionTypeManager.Find(connection);
            if (descriptor != null)
            {
                int port = descriptor.GetHostPort(connection);
                // A port of zero or less means the entry has none, so the type's default port is
                // used.
                parameter.Port = port > 0 ? port : descriptor.GetDefaultPort(connection);
            }

            return parameter;
        }

        private static bool Close(OpenedVPN vpn)
        {
            try
            {
                bool closed = false;
                UIService.ShowWaitProgress(MsgResources.ClosingVPNConnection, () => closed = vpn.Opener.Close(vpn.Result.VPNName, vpn.Vpn));
                // Logged even when the opener reports that it did not close.
                LogManager.LogVPNClosed(vpn.Result.Connection, vpn.Vpn);
                return closed;
            }
            catch (Exception e)
            {
                LogManager.LogError(e);
                return false;
            }
        }

        private static void RemoveEnded()
        {
            // Keys are copied first so the dictionary is not changed while it is being read.
            // Callers hold SyncRoot.
            foreach (var key in opened.Where(pair => !pair.Value.IsAlive).Select(pair => pair.Key).ToList())
            {
                opened.Remove(key);
            }
        }
    }
}
