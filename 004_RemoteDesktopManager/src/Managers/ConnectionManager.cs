/*
 * Private helpers of the connection manager that filter connection lists by security, detect
 * changes in the data source, merge loaded entries into the shared connection cache, and adjust a
 * connection just before it opens. Loaded lists pass through PrepareConnectionList, which expands
 * multi-groups and, when not merging or while offline, runs FilterSecurity (inherited group checks
 * first, then per-entry group checks), role filters and data source filters. The Prepare* helpers
 * each change one aspect of a connection: alternate host, domain, gateway, user name format,
 * private key or display options. PrepareJumpConnection, FindJumpHost and Jump route a session
 * through a Remote Desktop jump host. Several methods read and change the static connections
 * collection and the SecurityManager user state.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        /// <summary>
        /// Keeps only the entries whose own SecurityGroup the current user may access.
        /// Administrators get the list back unchanged, and a null or empty list gives an empty
        /// array. A non-administrator with no UserInfoID is checked against an empty group set, so
        /// HasAccess alone decides with no groups.
        /// </summary>
        private static Connection[] FilterConnectionsBySecurityGroups(Connection[] connectionList, bool useofflineSecurity)
        {
            Guid[] userGroupInfos;
            if (ArrayUtils.IsNullOrEmpty(connectionList))
            {
                return new Connection[0];
            }
            if (SecurityManager.IsAdministrator)
            {
                return connectionList;
            }
            Guid[] guidArray = new Guid[0];
            if (SecurityManager.UserInfoID.HasValue)
            {
                // In offline mode the group memberships come from the offline store instead of
                // being queried through SecurityManager.
                if (!useofflineSecurity)
                {
                    userGroupInfos = SecurityManager.GetUserGroupInfos(SecurityManager.UserInfoID.Value, true);
                }
                else
                {
                    userGroupInfos = GroupInfoManager.GetOfflineUserGroupInfos();
                }
                guidArray = userGroupInfos;
            }
            return connectionList.Where<Connection>((Connection c) => SecurityManager.HasAccess(c.SecurityGroup, guidArray)).ToArray<Connection>();
        }

        /// <summary>
        /// Removes the whole content of any group whose security group is marked as inherited and
        /// which the user cannot access. It works on a copy of the list, so connectionList itself
        /// is never modified. Unlike FilterConnectionsBySecurityGroups it checks group entries, not
        /// each connection.
        /// </summary>
        private static Connection[] FilterConnectionsWithInheritedSecurity(Connection[] connectionList, bool useofflineSecurity)
        {
            Guid[] userGroupInfos;
            if (ArrayUtils.IsNullOrEmpty(connectionList))
            {
                return new Connection[0];
            }
            if (SecurityManager.IsAdministrator)
            {
                return connectionList;
            }
            List<Connection> list = connectionList.ToList<Connection>();
            // The secured groups come from the data source when online and from the offline cache
            // when offline. If the online query returns nothing, the offline cache is tried as a
            // fallback.
            Connection[] connectionArray = (!useofflineSecurity ? ConnectionManager.DataSource.GetSecureConnectionGroups() : OfflineManager.GetSecureConnectionGroups());
            if (!useofflineSecurity && ArrayUtils.IsNullOrEmpty(connectionArray))
            {
                connectionArray = OfflineManager.GetSecureConnectionGroups();
            }
            // With no secured groups anywhere, there is nothing to hide, so the list is returned
            // as is.
            if (ArrayUtils.IsNullOrEmpty(connectionArray))
            {
                return connectionList;
            }
            Guid[] guidArray = new Guid[0];
            if (SecurityManager.UserInfoID.HasValue)
            {
                if (!useofflineSecurity)
                {
                    userGroupInfos = SecurityManager.GetUserGroupInfos(SecurityManager.UserInfoID.Value, true);
                }
                else
                {
                    userGroupInfos = GroupInfoManager.GetOfflineUserGroupInfos();
                }
                guidArray = userGroupInfos;
            }
            Connection[] connectionArray1 = connectionArray;
            // Each inaccessible group with inherited security removes its members from the working
            // list. The false argument is passed to RemoveConnectionsInGroup, in contrast to the
            // true used by MergeWithList.
            for (int i = 0; i < connectionArray1.Length; i++)
            {
                Connection connection = connectionArray1[i];
                if (connection.SecurityGroupInherited)
                {
                    if (!SecurityManager.HasAccess(connection.SecurityGroup, guidArray))
                    {
                        ConnectionManager.RemoveConnectionsInGroup(connection, list, false);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Runs both security passes in order: inherited group removal first, then per-entry group
        /// checks on what remains. Calling it while offline without useofflineSecurity is logged as
        /// an error, but filtering still goes ahead. Any exception is logged and gives an empty
        /// array, so a failure hides every entry rather than showing unchecked ones.
        /// </summary>
        private static Connection[] FilterSecurity(Connection[] connectionList, bool useofflineSecurity = false)
        {
            if (OfflineManager.IsOffline && !useofflineSecurity)
            {
                LogManager.LogSilentError("ERROR: FilterSecurity called while offline.", true);
            }
            try
            {
                if (connectionList.Length != 0)
                {
                    connectionList = ConnectionManager.FilterConnectionsWithInheritedSecurity(connectionList, useofflineSecurity);
                    return ConnectionManager.FilterConnectionsBySecurityGroups(connectionList, useofflineSecurity);
                }
                return new Connection[0];
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
            }
            return new Connection[0];
        }

        /// <summary>
        /// Finds the connection that should act as the jump host for a connection, or null. A Pulse
        /// VPN uses the session named by ExistingSessionID. A Device jump uses Jump.ConnectionID.
        /// An Inheritance jump searches the parent groups. Any other jump type gives null.
        /// </summary>
        private static Connection FindJumpHost(Connection connection)
        {
            JumpType jumpType;
            if (connection.VPN.Application == VPNApplication.Pulse)
            {
                return ConnectionManager.FindConnection(connection.VPN.ExistingSessionID);
            }

            jumpType = connection.Jump.JumpType;
            if (jumpType != JumpType.Inheritance)
            {
                if (jumpType == JumpType.Device)
                {
                    return ConnectionManager.FindConnection(connection.Jump.ConnectionID);
                }
                return null;
            }
            // The inherited groups are walked in the reverse of the order GetInheritedGroups
            // returns them. Each group has its installed overrides applied before it is inspected,
            // so IsJumpHost and the jump settings reflect those overrides. The first group that is
            // itself a jump host wins. Inheritance means keep walking. A Device jump resolves its
            // target. Any other type stops the search with null.
            List<Connection> inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(connection, true).ToList<Connection>();
            inheritedGroups.Reverse();
            foreach (Connection connection1 in inheritedGroups)
            {
                ConnectionOverrideManager.ApplyOverride(connection1, OverrideMode.Installed, false);
                if (connection1.MetaInformation.IsJumpHost)
                {
                    return connection1;
                }
                JumpType jumpType1 = connection1.Jump.JumpType;
                if (jumpType1 == JumpType.Inheritance)
                {
                    continue;
                }
                if (jumpType1 == JumpType.Device)
                {
                    // A group whose Device jump points back at the connection being opened gives
                    // null instead of making the connection its own jump host.
                    if (connection1.Jump.ConnectionID.ToGuid() == connection.ID)
                    {
                        return null;
                    }
                    return ConnectionManager.FindConnection(connection1.Jump.ConnectionID);
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns the text before the first dot, for example "srv01.corp.local" gives "srv01".
        /// Null, empty or dotless input is returned unchanged.
        /// </summary>
        private static string FromFQDN(string host)
        {
            if (string.IsNullOrEmpty(host) || !host.Contains("."))
            {
                return host;
            }
            int num = host.IndexOf(".", StringComparison.Ordinal);
            return host.Substring(0, num);
        }

        /// <summary>
        /// Gives an empty string when the architecture is unknown, otherwise " - " followed by
        /// SystemManager.RunningArchitectureBit, ready to append to a caption.
        /// </summary>
        private static string GetArchitectureText()
        {
            if (string.IsNullOrEmpty(SystemManager.RunningArchitectureBit))
            {
                return string.Empty;
            }
            return string.Concat(" - ", SystemManager.RunningArchitectureBit);
        }

        /// <summary>
        /// Looks up a cached group by name in a map of weak references, holding a lock on the
        /// dictionary itself for the lookup. Any other code that touches the map should lock the
        /// same object. A reference whose target has been collected is removed on the spot and null
        /// is returned. A missing name or a null map also gives null.
        /// </summary>
        private static Connection GetConnectionGroupThreadSafe(Dictionary<string, WeakReference> dictionary, string groupName)
        {
            WeakReference weakReference;
            if (dictionary == null)
            {
                return null;
            }
            lock (dictionary)
            {
                try
                {
                    if (dictionary.TryGetValue(groupName, out weakReference))
                    {
                        if (weakReference != null && weakReference.IsAlive)
                        {
                            return weakReference.Target as Connection;
                        }
                        dictionary.Remove(groupName);
                    }
                }
                catch (KeyNotFoundException)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no offline changes, so callers must
        /// check for null.
        /// </summary>
        private static List<OfflineChange> GetOfflineEdits(BaseConnectionDataSource dataSource)
        {
            if (!OfflineManager.HasOfflineChanges)
            {
                return null;
            }
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage("*** Has offline changes ***"), ProfilerLevel.WaitProfilerAverage);
            return OfflineManager.GetOfflineEdits(dataSource);
        }

        /// <summary>
        /// Any failure while asking the data source counts as changed, so the caller reloads
        /// instead of keeping a cache that may be stale. A user cancellation is the one exception
        /// that is rethrown. Resilient database handling is switched off only for the duration of
        /// the check by the using block.
        /// </summary>
        private static bool HasChanged(BaseConnectionDataSource connectionDataSource)
        {
            try
            {
                ConnectionManager.LogConnectionCacheInfo(connectionDataSource);
                using (new ResilientDatabaseConnectionHandlingDisabler())
                {
                    return connectionDataSource.HasSessionChanged();
                }
            }
            catch (Exception exception)
            {
                if (ErrorManager.IsException<UserCancelConnectionException>(exception, Array.Empty<string>()))
                {
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike HasChanged, errors here are logged at debug level and reported as no change. Only
        /// UserCancelConnectionException propagates. A null data source also gives false.
        /// </summary>
        private static bool HasConnectionOverridesChanged(BaseConnectionDataSource connectionDataSource)
        {
            if (connectionDataSource == null)
            {
                return false;
            }
            try
            {
                return connectionDataSource.HasConnectionOverridesChanged();
            }
            catch (UserCancelConnectionException)
            {
                throw;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false, true);
            }
            return false;
        }

        /// <summary>
        /// Reports a change when the data source says security changed or when it is going online.
        /// In that case it also resets ConnectionCacheVersion to MinVersion before returning true,
        /// so this check changes the data source's state.
        /// </summary>
        private static bool HasSecurityChanged(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }
            if (!dataSource.HasSecurityChanged() && !dataSource.IsGoingOnline)
            {
                return false;
            }
            dataSource.ConnectionCacheVersion = BaseConnectionDataSource.MinVersion;
            return true;
        }

        /// <summary>
        /// Returns a snapshot array of the cached connections, or null when the cache has not been
        /// created. Only non-administrators with a data source get protected groups injected by the
        /// data source. Administrators and a null data source get the plain snapshot.
        /// </summary>
        private static Connection[] InjectProtectedGroups(BaseConnectionDataSource dataSource)
        {
            if (ConnectionManager.connections == null)
            {
                return null;
            }
            Connection[] array = ConnectionManager.connections.ToArray();
            if (SecurityManager.IsAdministrator)
            {
                return array;
            }
            if (dataSource == null)
            {
                return array;
            }
            return dataSource.InjectProtectedGroups(array);
        }

        /// <summary>
        /// True for Prompt, AskPassword and AskCredentials; every other mode counts as
        /// non-prompting.
        /// </summary>
        private static bool IsPromptMode(OpenConnectionMode mode)
        {
            switch (mode)
            {
                case OpenConnectionMode.Prompt:
                case OpenConnectionMode.AskPassword:
                    {
                        return true;
                    }
            }
            return mode == OpenConnectionMode.AskCredentials;
        }

        /// <summary>
        /// Sends a jump request into an already opened embedded host session. It does nothing when
        /// the parameter, its Jump target or the result is missing, when jump is disabled in the
        /// data source settings, or when the result is not embedded.
        /// </summary>
        private static void Jump(OpenConnectionParameter parameter, ConnectionResult connectionResult)
        {
            EmbeddedConnectionResult embeddedConnectionResult;
            if (parameter == null)
            {
                return;
            }
            if (parameter.Jump == null)
            {
                return;
            }
            if (connectionResult == null)
            {
                return;
            }
            if (DataSourceSettings.DisableRdmAgentAndJump)
            {
                return;
            }
            embeddedConnectionResult = connectionResult as EmbeddedConnectionResult;
            if (embeddedConnectionResult == null)
            {
                return;
            }
            // The host session is brought to the front unless the target demands a new session or
            // the host cannot be focused.
            if (!embeddedConnectionResult.Connection.MetaInformation.JumpForceNewSession && ConnectionManager.CanFocusConnection(embeddedConnectionResult.Connection))
            {
                ConnectionManager.FocusConnection(embeddedConnectionResult.Connection);
            }
            // Only views that implement IJumpView can receive the jump; any other embedded view
            // shows a warning instead. Dashboard targets are jumped to without being registered as
            // opened connections.
            IJumpView embeddedView = EmbeddedViewService.GetEmbeddedView(embeddedConnectionResult) as IJumpView;
            if (embeddedView != null)
            {
                if (parameter.Jump.ConnectionType != ConnectionType.Dashboard)
                {
                    OpenedConnectionManager.AddOpenedConnection(new ConnectionWatcher(new JumpedConnectionResult(parameter.Jump.JumpCommand.ID.ToGuid(), parameter.Jump.ConnectionType, parameter.Jump, parameter.Mode, connectionResult), null, string.Empty));
                }
                embeddedView.Jump(parameter.Jump);
                return;
            }
            UIService.ShowWarningMessage(MsgResources.CantJumpThroughRDPLegacyEngineSession, false);
        }

        /// <summary>
        /// Merges one loaded connection into the shared cache according to its
        /// IntelligentCacheAction. Cache adds it. Any other action, for a group type, removes the
        /// group's contents from the cache. Existing instances with the same ID are then removed
        /// and disposed.
        /// </summary>
        private static void MergeWithList(Connection connection, bool mergeToOffline, bool cleanup = false, IReadOnlyDictionary<Guid, List<Connection>> connectionDictionary = null)
        {
            List<Connection> connectionLists;
            if (connection == null)
            {
                return;
            }
            // The old instances are taken from the prebuilt ID map when given; otherwise the cache
            // is scanned, and that scan only collects matches when cleanup is true. Because ToList
            // runs before the Add below, the newly added instance is never among the entries
            // disposed afterwards.
            if (connectionDictionary == null)
            {
                connectionLists = ConnectionManager.connections.List.Where<Connection>((Connection c) => (c != null && c.ID == connection.ID) & cleanup).ToList<Connection>();
            }
            else
            {
                connectionLists = (connectionDictionary.ContainsKey(connection.ID) ? connectionDictionary[connection.ID] : new List<Connection>());
            }
            IntelligentCacheAction intelligentCacheAction = connection.IntelligentCacheAction;
            if (intelligentCacheAction != IntelligentCacheAction.Cache)
            {
                if (ConnectionDefinitionManager.IsGroupType(connection, false))
                {
                    ConnectionManager.RemoveConnectionsInGroup(connection, ConnectionManager.connections, true);
                }
            }
            else
            {
                ConnectionManager.connections.Add(connection);
            }
            connectionLists.ForEach((Connection c) => {
                if (c == null)
                {
                    return;
                }
                ConnectionManager.connections.Remove(c);
                c.Dispose();
            });
            // The offline merge happens before an Ignore connection is disposed, so OfflineManager
            // receives it while it is still usable.
            if (mergeToOffline)
            {
                OfflineManager.Merge(connection, null);
            }
            if (connection.IntelligentCacheAction == IntelligentCacheAction.Ignore)
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Null and empty passwords compare as equal, so clearing a password that was already empty
        /// is not a change. A null connection or a null original also gives false.
        /// </summary>
        private static bool PasswordHasChanged(Connection connection, Connection original)
        {
            if (connection == null || original == null)
            {
                return false;
            }
            if (StringUtils.NullToEmpty(ConnectionManager.ExtractPassword(original, false)) == StringUtils.NullToEmpty(ConnectionManager.ExtractPassword(connection, false)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pings the connection's host under a wait dialog to decide whether a VPN is needed. It
        /// returns false without pinging when no host can be found. vpnResult is replaced only when
        /// the ping succeeds. Otherwise the value passed in is copied back unchanged.
        /// </summary>
        private static bool PingForVPN(Connection connection, ref VpnResult vpnResult)
        {
            if (string.IsNullOrEmpty(ConnectionTypeManager.GetHost(connection)))
            {
                LogManager.LogInfo(MsgResources.UnableToDetectTheHostAvailability);
                return false;
            }
            bool flag = false;
            // A ref parameter cannot be captured by a lambda in C#, so the lambda works on the
            // local copy, which is written back afterwards.
            VpnResult result = vpnResult;
            UIService.ShowWaitProgress(MsgResources.PingForVPN, () => {
                ApplicationManager.DoEvents();
                IsOnlineParameter method = VPNManager.ToVPNIsOnlineParameter(connection);
                DebugStopwatch debugStopwatch = DebugStopwatchManager.Create(string.Concat("PingManager.IsOnline: ", method.Method.ToString()), true, ProfilerLevel.Minimal);
                try
                {
                    flag = PingManager.IsOnline(method);
                    if (flag)
                    {
                        result = VPNManager.AddVPNGroupInfoAfterPing(connection);
                    }
                }
                finally
                {
                    if (debugStopwatch != null)
                    {
                        debugStopwatch.Dispose();
                    }
                }
            }, null);
            vpnResult = result;
            return flag;
        }

        /// <summary>
        /// Chooses the host to use when alternate hosts exist, and returns false only when the user
        /// cancels the selection. Candidates are the main host and each alternate after variable
        /// replacement, with empty results dropped. For example, a main host "a" with alternates
        /// "b" and "" gives the list [a, b]. With fewer than two candidates there is nothing to
        /// choose, so HostFull is left alone.
        /// </summary>
        private static bool PrepareAlternateHost(Connection newConnection)
        {
            if (ArrayUtils.IsNullOrEmpty(newConnection.AlternateHostList))
            {
                return true;
            }
            List<string> strs = new List<string>();
            string str = VariableManager.ReplaceVariables(newConnection.HostFull, newConnection, 0, true);
            if (!string.IsNullOrEmpty(str))
            {
                strs.Add(str);
            }
            foreach (string alternateHost in newConnection.AlternateHostList)
            {
                string empty = VariableManager.ReplaceVariables(alternateHost, newConnection, 0, true);
                if (string.IsNullOrEmpty(empty))
                {
                    continue;
                }
                strs.Add(empty);
            }
            if (strs.Count < 2)
            {
                return true;
            }
            AlternateHostMode alternateHostMode = newConnection.AlternateHostMode;
            // The best-responding modes ping by ICMP or TCP and switch HostFull only when a
            // responding host is found. Any other mode not listed here keeps the main host.
            if (alternateHostMode == AlternateHostMode.BestRespondingPing || alternateHostMode == AlternateHostMode.BestRespondingTcp)
            {
                PingConnectionMethod pingConnectionMethod = PingConnectionMethod.Ping;
                if (newConnection.AlternateHostMode == AlternateHostMode.BestRespondingTcp)
                {
                    pingConnectionMethod = PingConnectionMethod.TCP;
                }
                string str1 = PingManager.IsOnlineAlternateHostList(newConnection, strs, pingConnectionMethod);
                if (!string.IsNullOrEmpty(str1))
                {
                    newConnection.HostFull = str1;
                }
            }
            else if (alternateHostMode == AlternateHostMode.AlwaysAsk)
            {
                string str2 = UIService.ShowSelectFromAlternateHostList(strs.ToArray());
                if (string.IsNullOrEmpty(str2))
                {
                    return false;
                }
                newConnection.HostFull = str2;
            }
            return true;
        }

        /// <summary>
        /// Multi-groups are always expanded. Security, role and data source filters run only when
        /// not in merge mode or when offline. Offline runs use the cached offline security data.
        /// Null or empty input is returned as received.
        /// </summary>
        private static Connection[] PrepareConnectionList(Connection[] connectionList, bool mergeMode = true)
        {
            if (connectionList == null || connectionList.Length == 0)
            {
                return connectionList;
            }
            connectionList = ConnectionManager.ProcessMultiGroups(connectionList);
            if (!mergeMode || OfflineManager.IsOffline)
            {
                connectionList = ConnectionManager.FilterSecurity(connectionList, OfflineManager.IsOffline);
                connectionList = SecurityRoleManager.FilterSecurity(connectionList);
                connectionList = ConnectionManager.ApplyDataSourceFilters(connectionList);
            }
            return connectionList;
        }

        /// <summary>
        /// Only Remote Desktop entries are touched. The global display mode and monitor replace the
        /// entry's own settings unless the global mode is Workarea.
        /// </summary>
        private static void PrepareDefaultOptions(Connection connection)
        {
            if (connection.ConnectionType != ConnectionType.RemoteDesktop)
            {
                return;
            }
            if (OptionManager.Options.RDPDisplayMode != ConnectionDisplayMode.Workarea)
            {
                connection.DisplayMode = OptionManager.Options.RDPDisplayMode;
                connection.DisplayMonitor = OptionManager.Options.RDPDisplayMonitor;
            }
        }

        /// <summary>
        /// Fills HostDomain from the host before connecting. The guard returns when the host is
        /// empty, or when host override is off and the override type is Disabled (&amp;&amp; binds
        /// before ||). Nothing changes if the host name cannot be resolved.
        /// </summary>
        private static void PrepareDomainOverride(Connection connection)
        {
            if (!connection.DomainHostOverride && connection.DomainOverrideType == DomainOverrideType.Disabled || string.IsNullOrEmpty(connection.Host))
            {
                return;
            }
            string hostName = PingManager.GetHostName(connection.Host, true);
            if (string.IsNullOrEmpty(hostName))
            {
                return;
            }
            // The DNSFQDN path, also used whenever DomainHostOverride is set, stores the text
            // before the first dot of the resolved name. The DHCP path uses the domain in the meta
            // information. The user path derives the domain from HostUserName. Empty results leave
            // HostDomain unchanged.
            if (connection.DomainHostOverride || connection.DomainOverrideType == DomainOverrideType.DNSFQDN)
            {
                string str = ConnectionManager.FromFQDN(hostName);
                if (!string.IsNullOrEmpty(str))
                {
                    connection.HostDomain = str;
                }
            }
            else if (connection.DomainOverrideType == DomainOverrideType.DhcpDomainName)
            {
                if (!string.IsNullOrEmpty(connection.MetaInformation.Domain))
                {
                    connection.HostDomain = connection.MetaInformation.Domain;
                }
            }
            else if (connection.DomainOverrideType == DomainOverrideType.UserHostnameFQDN)
            {
                string domain = DomainManager.GetDomain(connection.HostUserName);
                if (!string.IsNullOrEmpty(domain))
                {
                    connection.HostDomain = domain;
                }
            }
        }

        /// <summary>
        /// Applies to Remote Desktop only. An existing gateway session is injected together with
        /// its credentials. The VPN credential ID is read before InjectGateway runs. If
        /// PingForGateway is set and the connection answers the ping, the gateway is forced to
        /// always-use with specific settings.
        /// </summary>
        private static void PrepareGateway(Connection connection)
        {
            if (connection.ConnectionType != ConnectionType.RemoteDesktop)
            {
                return;
            }
            if (!string.IsNullOrEmpty(connection.VPN.ExistingGatewayID))
            {
                string vPNCredentialConnectionID = connection.VPN.VPNCredentialConnectionID;
                RDPManager.InjectGateway(connection, connection.VPN.ExistingGatewayID);
                CredentialTypeManager.PrepareCredentials(connection, vPNCredentialConnectionID, CredentialRepositoryDestination.Gateway, null, CredentialResolveMode.Full, null);
            }
            if (!connection.RDP.PingForGateway)
            {
                return;
            }
            IsOnlineParameter isOnlineParameter = connection.ToIsOnlineParameter();
            if (!PingManager.IsOnline(isOnlineParameter))
            {
                return;
            }
            connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.SpecificSettings;
            connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.AlwaysUse;
        }

        /// <summary>
        /// Returns true when the connection has been routed through a jump host; result then holds
        /// the host session that was opened or reused. False means the caller should open the
        /// connection normally: jump is disabled, the jump licence is missing, the entry is not a
        /// jump, or no Remote Desktop host was found.
        /// </summary>
        private static bool PrepareJumpConnection(Connection connection, OpenConnectionParameter parameter, out ConnectionResult result)
        {
            result = null;
            if (DataSourceManager.DataSourceSettings.DisableRdmAgentAndJump)
            {
                return false;
            }
            if (!RegistrationManager.IsRegisteredJump)
            {
                return false;
            }
            if (!connection.IsJump)
            {
                return false;
            }
            Connection connection1 = ConnectionManager.FindJumpHost(connection);
            if (connection1 == null || connection1.ConnectionType != ConnectionType.RemoteDesktop)
            {
                return false;
            }
            // Both the target and the host copy are marked as non-jump. The parameter becomes
            // non-prompting and carries the target, which Jump later sends into the host session.
            connection.Jump.JumpType = JumpType.Disabled;
            connection1 = connection1.Clone(true, false);
            connection1.Jump.JumpType = JumpType.Disabled;
            parameter.Mode = OpenConnectionMode.NoPrompt;
            parameter.Jump = connection;
            connection.JumpCommand.ParentConnection = connection1;
            connection.JumpCommand.DataSourceID = DataSourceManager.DataSourceID;
            // For a Remote Desktop Manager VPN, the VPN settings of the existing session entry are
            // prepared and adopted. The auto-close, close mode and group name of the target are
            // kept on them.
            if (connection.VPN.Application == VPNApplication.RemoteDesktopManager)
            {
                string existingSessionID = connection.VPN.ExistingSessionID;
                if (!string.IsNullOrEmpty(existingSessionID))
                {
                    Connection connection2 = ConnectionManager.FindConnection(existingSessionID);
                    if (connection2 != null)
                    {
                        connection2 = ConnectionManager.Prepare(connection2, true, false, true, true, true, false, CredentialResolveMode.Full);
                        connection2.VPN.Enabled = true;
                        connection2.VPN.AutoClose = connection.VPN.AutoClose;
                        connection2.VPN.CloseMode = connection.VPN.CloseMode;
                        connection2.VPN.VPNGroupName = connection.VPN.VPNGroupName;
                        connection.VPN = connection2.VPN;
                    }
                }
            }
            // A forced new session always opens a fresh host, with multiple connections allowed.
            // Otherwise an already open Remote Desktop host with the same ID is reused before a
            // new one is opened. In both paths a Pulse VPN must pass CheckOpenVPNJumpHost first,
            // or the method returns false.
            if (connection1.MetaInformation.JumpForceNewSession)
            {
                connection1.MetaInformation.AllowMultipleConnections = DefaultBoolean.True;
                if (connection.VPN.Application == VPNApplication.Pulse)
                {
                    if (ConnectionManager.CheckOpenVPNJumpHost(connection))
                    {
                        result = ConnectionManager.OpenConnection(connection1, parameter, null);
                        return true;
                    }
                    return false;
                }
                result = ConnectionManager.OpenConnection(connection1, parameter, null);
                return true;
            }

            ConnectionWatcher connectionWatcher = OpenedConnectionManager.FindByConnectionType(connection1.ID, ConnectionType.RemoteDesktop);
            if (connectionWatcher != null)
            {
                result = connectionWatcher.ConnectionResult;
                return true;
            }

            if (connection.VPN.Application == VPNApplication.Pulse)
            {
                if (ConnectionManager.CheckOpenVPNJumpHost(connection))
                {
                    result = ConnectionManager.OpenConnection(connection1, parameter, null);
                    return true;
                }
                return false;
            }
            result = ConnectionManager.OpenConnection(connection1, parameter, null);

            return true;
        }

        private static Connection[] PrepareOpenViaJump(Connection[] connectionList)
        {
            if (DataSourceSettings.DisableRdmAgentAndJump)
            {
                return null;
            }

            if (ArrayUtils.IsNullOrEmpty(connectionList))
            {
                return null;
            }

            // The first connection with a jump type other than Disabled is chosen, otherwise the
            // first connection.
            Connection connection = connectionList.FirstOrDefault<Connection>((Connection c) => c.Jump.JumpType != JumpType.Disabled) ?? connectionList.FirstOrDefault<Connection>();
            if (connection == null)
            {
                return null;
            }

            connection = connection.Clone(false, false);

            return null;
        }

        /// <summary>
        /// Only connection types whose descriptor supports private keys are handed to that
        /// descriptor; unknown types are left alone.
        /// </summary>
        private static void PreparePrivateKey(Connection connection)
        {
            ConnectionTypeDescriptor connectionTypeDescriptor = ConnectionTypeManager.Find(connection);
            if (connectionTypeDescriptor == null || !connectionTypeDescriptor.SupportPrivateKey)
            {
                return;
            }

            connectionTypeDescriptor.PreparePrivateKey(connection);
        }

        /// <summary>
        /// Rewrites user names into the configured format unless the format is Disabled. SQL Server
        /// entries using the ActiveDirectory1 credential type have each non-empty user in their
        /// password list rewritten with that item's domain. Every other entry has HostUserName
        /// rewritten using the host domain, associated email and UPN. An empty user name is left as
        /// it is.
        /// </summary>
        private static void PrepareUserNameFormat(Connection connection)
        {
            if (connection.UserNameFormat == ConnectionUserNameFormat.Disabled)
            {
                return;
            }
            if (connection.ConnectionType == ConnectionType.SQLServer && connection.Credentials != null && connection.Credentials.CredentialType == CredentialResolverConnectionType.ActiveDirectory1)
            {
                if (connection.Credentials.PasswordList == null)
                {
                    return;
                }
                foreach (PasswordListItem passwordListItem in connection.Credentials.PasswordList)
                {
                    if (string.IsNullOrEmpty(passwordListItem.User))
                    {
                        continue;
                    }
                    passwordListItem.User = DomainManager.ReplaceDomain(passwordListItem.User, passwordListItem.Domain, string.Empty, string.Empty, connection.UserNameFormat);
                }
            }
            else
            {
                string hostUserName = connection.HostUserName;
                if (string.IsNullOrEmpty(hostUserName))
                {
                    return;
                }
                connection.HostUserName = DomainManager.ReplaceDomain(hostUserName, connection.HostDomain, connection.MetaInformation.AssociatedEmail, connection.MetaInformation.UPN, connection.UserNameFormat);
            }
        }
    }
}
