using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Resources;
using PasswordManagerAccess;
using Daldevel.Analytics;
using Daldevel.Utils;
using PasswordManagerAccess.LastPass;
using PasswordManagerAccess.DashlaneV3.Model;
using MySqlConnector;
using System.Data.Common;
using PasswordManagerAccess.Duo;
using PasswordManagerAccess.RoboForm;
using PasswordManagerAccess.RoboForm.Model;
using OnePasswordManagement;
#if WINDOWS
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Auth;
using System.DirectoryServices.ActiveDirectory;
using Microsoft.Win32;
using Daldevel.Hypervisor.Manager;
#else
#endif

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static partial class ConnectionManager
	{
		#region Link Methods

		/// <summary>
		/// Find all connection that are using this connection has a credential link or personal credential link.
		/// </summary>
		/// <param name="connection"></param>
		public static LinkedConnectionInfo[] FindLinkedConnections(Connection connection)
		{
			if (connection == null)
			{
				return new LinkedConnectionInfo[0];
			}

			var ret = new List<LinkedConnectionInfo>();

			foreach (var c in PrivateConnectionManager.Connections)
			{
				if (ConnectionOverrideManager.HasCredentialsOverride(c, OverrideMode.LinkingPersonnalCredential))
				{
					if (ConnectionOverrideManager.GetConnectionOverride(c, OverrideMode.LinkingPersonnalCredential).CredentialConnectionID == connection.ID.ToString() ||
						ConnectionOverrideManager.GetConnectionOverride(c, OverrideMode.LinkingPersonnalCredential).PersonalCredentialConnectionID == connection.ID.ToString())
					{
						ret.Add(new LinkedConnectionInfo(c, LinkedConnectionInfoOrigin.Override));
						continue;
					}
				}

				if (c.CredentialConnectionID == connection.ID.ToString() || c.Tools.CredentialConnectionID == connection.ID.ToString() || c.Tools.IntelAMTCredentialConnectionID == connection.ID.ToString() || c.Tools.IntelAMTKVMCredentialConnectionID == connection.ID.ToString() || c.Tools.ILOCredentials.CredentialConnectionID == connection.ID.ToString() || c.Tools.SpiceworksCredentials.CredentialConnectionID == connection.ID.ToString())
				{
					ret.Add(new LinkedConnectionInfo(c, LinkedConnectionInfoOrigin.Personal));
				}
			}

			foreach (var c in Connections)
			{
				if (ConnectionOverrideManager.HasCredentialsOverride(c, OverrideMode.LinkingPersonnalCredential))
				{
					if (ConnectionOverrideManager.GetConnectionOverride(c, OverrideMode.LinkingPersonnalCredential).CredentialConnectionID == connection.ID.ToString() ||
						ConnectionOverrideManager.GetConnectionOverride(c, OverrideMode.LinkingPersonnalCredential).PersonalCredentialConnectionID == connection.ID.ToString())
					{
						ret.Add(new LinkedConnectionInfo(c, LinkedConnectionInfoOrigin.Override));
						continue;
					}
				}

				if (c.CredentialConnectionID == connection.ID.ToString() || c.Tools.CredentialConnectionID == connection.ID.ToString() || c.Tools.IntelAMTCredentialConnectionID == connection.ID.ToString() || c.Tools.IntelAMTKVMCredentialConnectionID == connection.ID.ToString() || c.Tools.ILOCredentials.CredentialConnectionID == connection.ID.ToString() || c.Tools.SpiceworksCredentials.CredentialConnectionID == connection.ID.ToString() || c.DataEntry.CredentialConnectionID == connection.ID.ToString())
				{
					ret.Add(new LinkedConnectionInfo(c, LinkedConnectionInfoOrigin.Default));
				}
			}

			return ret.ToArray();
		}

		#endregion

		public static Connection FindParent(Connection connection, bool followGroup = false)
		{
			if (connection == null)
				return null;

			if (connection.ConnectionType == ConnectionType.Group)
			{
				if (!followGroup)
				{
					return null;
				}

				var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(connection);
				return ArrayUtils.IsNullOrEmpty(inheritedGroups) ? null : inheritedGroups.Reverse().Skip(1).FirstOrDefault();
			}

			if (connection.Parent != null)
				return connection.Parent;

			var allConnections = ConnectionsCache;
			if (ArrayUtils.IsNullOrEmpty(allConnections))
				return null;

			// Use ConnectionsCache since parent could be deleted.
			foreach (var c in allConnections)
			{
				if (c == null)
					continue;

				if (connection.ID == c.ID)
					return null;

				foreach (var child in c.Children)
				{
					if (child != null && child.ID == connection.ID)
						return c;
				}
			}

			return null;
		}

		public static string FindParentGroup(string currentGroup)
		{
			if (string.IsNullOrEmpty(currentGroup)) return currentGroup;

			var groupSplited = currentGroup.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);

			if (groupSplited.Length < 2)
			{
				return string.Empty;
			}

			var newGroup = new List<string>(groupSplited);
			newGroup.RemoveAt(newGroup.Count - 1);

			return StringUtils.Concat(newGroup.ToArray(), "\\");
		}

		public static Connection[] FindVPNLinkedConnections(Connection connection)
		{
			if (connection == null)
				return new Connection[0];

			return Connections.Where(c => c.VPN.ExistingSessionID == connection.ID.ToString()).ToArray();
		}

		public static void FocusConnection(Connection currentConnection)
		{
			if (currentConnection == null)
				return;

			OpenedConnectionManager.Focus(currentConnection.ID, currentConnection.ConnectionType, currentConnection.GroupMain);
		}

		public static string FormatCopyName(string connectionName, ConnectionType connectionType, string destinationGroup)
		{
			var newName = connectionName;
			var copyCount = 1;

			var dest = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.ConnectionsCache.Where(x => ((connectionType == ConnectionType.Group ? x.ParentGroupName : x.Group) == destinationGroup)).ToArray() : ConnectionsCache.Where(x => ((connectionType == ConnectionType.Group ? x.ParentGroupName : x.Group) == destinationGroup)).ToArray();

			while (dest.Count(x => x.Name == newName && x.ConnectionType == connectionType) > 0)
			{
				if (copyCount == 1)
				{
					newName = string.Format("{0}{1}", connectionName, VariableManager.ExpandEnvironmentVariables(OptionManager.Options.DuplicateEntrySuffix));
					copyCount++;
					continue;
				}

				newName = string.Format("{0}{1} ({2})", connectionName, VariableManager.ExpandEnvironmentVariables(OptionManager.Options.DuplicateEntrySuffix), copyCount++);
			}
			return newName;
		}

		public static string FormatDuplicateConnectionLabel(string connectionName)
		{
			return string.Format("{0}{1}", connectionName, VariableManager.ExpandEnvironmentVariables(OptionManager.Options.DuplicateEntrySuffix));
		}

		public static IConnectionTypeDescriptor[] GetDescriptors(ItemTypeEnum itemTypeEnum)
		{
			switch (itemTypeEnum)
			{
				case ItemTypeEnum.NoType:
					break;
				case ItemTypeEnum.DbConnection:
					return ConnectionTypeManager.Descriptors.ToArray();
				case ItemTypeEnum.ContactConnection:
					return ContactTypeManager.Descriptors.ToArray();
				case ItemTypeEnum.CredentialConnection:
					return CredentialTypeManager.Descriptors.ToArray();
				case ItemTypeEnum.DocumentConnection:
					return DocumentTypeManager.Descriptors.ToArray();
				case ItemTypeEnum.GroupConnection:
					return GroupConnectionTypeManager.Descriptors.ToArray();
				case ItemTypeEnum.DataEntryConnection:
					return DataEntryConnectionTypeManager.Descriptors.ToArray();
				case ItemTypeEnum.OpenSessionTool:
					return SessionToolTypeManager.Descriptors.ToArray();
				case ItemTypeEnum.SyncConnection:
					return SyncTypeManager.Descriptors.ToArray();
				case ItemTypeEnum.VPNConnection:
					return VPNManager.Descriptors.ToArray();
				case ItemTypeEnum.MacroConnection:
					break;
			}
			return new IConnectionTypeDescriptor[0];
		}

		public static int GetEntryCount(Connection[] connectionItems)
		{
			if (ArrayUtils.IsNullOrEmpty(connectionItems))
				return 0;

			return connectionItems.Count(connection => ConnectionDefinitionManager.IsSessionType(connection) || ConnectionDefinitionManager.IsDataEntryType(connection) || ConnectionDefinitionManager.IsCredentialType(connection));
		}

		public static string GetGroupName(object selectedItem)
		{
			var res = selectedItem as Connection;
			return res == null ? null : res.GroupMain;
		}

		public static string[] GetGroupTabs()
		{
			var tabs = new List<string>();
			foreach (var connection in ConnectionsCache)
			{
				if (!string.IsNullOrEmpty(connection.GroupTab) && tabs.IndexOf(connection.GroupTab) < 0)
				{
					tabs.Add(connection.GroupTab);
				}
			}

			return tabs.ToArray();
		}

		public static string GetId(object selectedItem)
		{
			var res = selectedItem as Connection;
			return res == null ? null : res.ID.ToString();
		}

		public static OpenSessionComment GetMessageOpenSession(Connection connection)
		{
			if (connection == null)
			{
				return null;
			}

			if (connection.Events.OpenCommentPrompt)
			{
				Core.ILogOpenConnectionComment dialog = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameLabel, connection.Events.OpenCommentIsRequired, connection.Events.TicketNumberIsRequiredOnOpen);

				if (dialog.Canceled)
				{
					throw new UserCancelConnectionException();
				}

				return new OpenSessionComment(dialog.Message, dialog.TicketNumber);
			}

			return null;
		}

		public static OpenSessionComment GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancel)
		{
			bool canceled = false;
			OpenSessionComment output = null;
			ThreadManager.Invoke(() =>
			{
				if (connection != null && connection.Events.OpenCommentPromptOnBrowserExtensionLink)
				{
					Core.ILogOpenConnectionComment dialog = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameFormatted, connection.Events.OpenCommentIsRequired, connection.Events.TicketNumberIsRequiredOnOpen);

					if (dialog.Canceled)
					{
						canceled = true;
						return;
					}

					output = new OpenSessionComment(dialog.Message, dialog.TicketNumber);
				}
			});

			cancel = canceled;
			return output;
		}

		public static OpenSessionComment GetMessagePasswordRevealed(Connection connection)
		{
			if (connection == null)
			{
				return null;
			}

			if (connection.Events.CredentialViewedPrompt)
			{
				Core.ILogOpenConnectionComment dialog = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameLabel, connection.Events.CredentialViewedCommentIsRequired, connection.Events.TicketNumberIsRequiredOnCredentialViewed, true);

				if (dialog.Canceled)
				{
					throw new UserCancelConnectionException();
				}

				return new OpenSessionComment(dialog.Message, dialog.TicketNumber);
			}

			return null;
		}

		public static OpenSessionComment GetMessagePasswordViewed(Connection connection)
		{
			if (connection == null)
			{
				return null;
			}

			var credentialID = connection.CredentialConnectionID;
			Connection credentialConnection = null;

			if (connection.ConnectionType == ConnectionType.DataEntry)
			{
				if (connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.DynamicCredential)) // Credential.
				{
					credentialID = connection.DataEntry.CredentialConnectionID;
				}
				else if (connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.KeySend))// Send key.
				{
					credentialID = connection.DataEntry.SendKeyCredentialConnectionID;
				}
			}

			if (!string.IsNullOrEmpty(credentialID))
			{
				credentialConnection = FindConnection(credentialID);
			}

			if (!string.IsNullOrEmpty(connection.CredentialPrivateVaultSearchString))
			{
				credentialConnection = PrivateConnectionManager.FindConnection(PrivateConnectionManager.FindConnectionIDByName(connection.CredentialPrivateVaultSearchString, ConnectionType.Credential).GetConnectionID());
			}

			if (credentialConnection != null)
			{
				if (!(connection.Events.CredentialViewedPrompt || credentialConnection.Events.CredentialViewedPrompt))
					return null;

				Core.ILogOpenConnectionComment dialog = UIService.ShowConnectionLogOpenConnectionCommentView(credentialConnection.NameFormatted, connection.Events.CredentialViewedCommentIsRequired, connection.Events.TicketNumberIsRequiredOnCredentialViewed, true);

				if (dialog.Canceled)
				{
					throw new UserCancelConnectionException();
				}

				return new OpenSessionComment(dialog.Message, dialog.TicketNumber);
			}
			else
			{
				if (!connection.Events.CredentialViewedPrompt)
					return null;

				Core.ILogOpenConnectionComment dialog = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameLabel, connection.Events.CredentialViewedCommentIsRequired, connection.Events.TicketNumberIsRequiredOnCredentialViewed, true);

				if (dialog.Canceled)
				{
					throw new UserCancelConnectionException();
				}

				return new OpenSessionComment(dialog.Message, dialog.TicketNumber);
			}

		}

		public static Connection[] GetProcessedMultiGroups(IEnumerable<Connection> connectionList)
		{
			return ProcessMultiGroups(connectionList);
		}

		public static Connection GetVirtualGroupConnection(string groupName)
		{
			var groupConnection = GetConnectionGroupThreadSafe(virtualGroupsDictionary, groupName);
			if (groupConnection != null)
				return groupConnection;

			groupConnection = CreateVirtualGroupConnection(groupName);
			SetConnectionThreadSafe(virtualGroupsDictionary, groupName, groupConnection);
			return groupConnection;
		}

		public static void InvokeConnectionChanged()
		{
			if (CurrentConnectionChanged != null)
				CurrentConnectionChanged();
		}

		public static bool IsExcludedType(string typeID)
		{
			if (OptionManager.Options.IsExludedType(typeID))
			{
				return true;
			}

			if (DataSourceManager.DataSourceSettings != null && DataSourceManager.DataSourceSettings.IsExludedType(typeID))
			{
				return true;
			}

			return false;
		}

		public static bool IsExcludedType(IConnectionTypeDescriptor descriptor)
		{
			if ((OptionManager.Options.IsExludedType(descriptor.TypeID)) || (!descriptor.IsSupported))
			{
				return true;
			}

			if (DataSourceManager.DataSourceSettings != null && DataSourceManager.DataSourceSettings.IsExludedType(descriptor.TypeID))
			{
				return true;
			}

			return false;
		}

		public static bool IsGroupAllowed(string group, List<Connection> badGroups)
		{
			var groupPlus = $"{@group};";

			if (badGroups.Any(g => groupPlus.StartsWith(g.Group + @"\")))
			{
				return false;
			}

			if (badGroups.Any(g => groupPlus.StartsWith(g.Group + ";")))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Indicate if the port 0, 22 or 23 are the default port a none modified port.
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		public static bool IsPuttyDefaultPort(Connection connection)
		{
			if (connection.Putty == null || connection.Putty.Port == 0
				|| (connection.SubMode == PuttyConnectionSubMode.Raw && connection.Putty.Port == 0) // Raw, Telnet and SSH use port 0 to be default;
				|| (connection.SubMode == PuttyConnectionSubMode.SSH && connection.Putty.Port == 22) // SSH Raw and Local use port 22 to be default port.
				|| (connection.SubMode == PuttyConnectionSubMode.SSHRaw && connection.Putty.Port == 22) // SSH Raw and Local use port 22 to be default port.
				|| (connection.SubMode == PuttyConnectionSubMode.Telnet && connection.Putty.Port == 23))// Telnet has use port 23 to be his default port.
			{
				return true;
			}
			return false;
		}

		public static bool IsVPNType(string connectionID, bool checkForTemplate = true)
		{
			return ConnectionDefinitionManager.IsVPNType(FindConnection(connectionID));
		}

		public static void LoadDataSourceSettingsFromOfflineIfNotYetLoaded(BaseConnectionDataSource dataSource)
		{
			DataSourceSettings = OfflineManager.GetDataSourceSettings(dataSource);
		}

		public static void Logoff()
		{
			ThreadManager.Invoke(() =>
			{
				DataSource.Logoff(true);
				IsReady = false;
				loadedDataSourceID = null;
				IsInLogOffState = true;
				try
				{
					UIService.RefreshView();
				}
				finally
				{
					IsInLogOffState = false;
				}
			});
		}

		public static ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode)
		{
			return OpenConnection(connection, new OpenConnectionParameter(mode));
		}
	}
}
