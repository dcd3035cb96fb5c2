/*
 * Holds the registry of session-tool connection type descriptors, filled once when the type is
 * initialized. Each question about a connection is routed to the descriptor matched by tool
 * connection type and subtype. When the connection is null, is not a session tool, or has no
 * registered descriptor, the lookups return a neutral answer (null, false or OnMouseOver). Prepare
 * builds a copy of a session tool with its variables resolved and with the target connection's
 * credentials. Run asks the matched descriptor for a runner and executes it.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Daldevel.RemoteDesktopManager;
	using Daldevel.RemoteDesktopManager.Business;
	using Daldevel.RemoteDesktopManager.Services;
	using global::RemoteDesktopManager.AddOn;
	using Utils;

	public static class SessionToolTypeManager
	{
		private static readonly List<SessionToolConnectionTypeDescriptor> descriptors;

		static SessionToolTypeManager()
		{
			descriptors = new List<SessionToolConnectionTypeDescriptor>();

			Load();
		}

		#region #Singleton

		public static SessionToolConnectionTypeDescriptor[] Descriptors
		{
			get => descriptors.ToArray();
		}

		#endregion #Singleton

		#region #Methodss

		/// <summary>
		/// Linear search that returns the first descriptor whose type matches and whose subtype
		/// equals the given one, ignoring case, with null treated as empty. So a descriptor with a
		/// null SubType matches a null or empty subtype.
		/// </summary>
		public static SessionToolConnectionTypeDescriptor Find(SessionToolConnectionType sessionToolConnectionType, string connectionSubType)
		{
			foreach (SessionToolConnectionTypeDescriptor descriptor in descriptors)
			{
				if (descriptor.ConnectionType == sessionToolConnectionType && StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper())
				{
					return descriptor;
				}
			}

			return null;
		}

		public static MacroScriptToolVisibility GetDefaultVisibility(Connection sessionToolConnection)
		{
			if (sessionToolConnection is null) { return MacroScriptToolVisibility.OnMouseOver; }

			SessionToolConnectionTypeDescriptor descriptor = Find(sessionToolConnection.Tools.ConnectionType, sessionToolConnection.Tools.ConnectionSubType);
			if (descriptor is null) { return MacroScriptToolVisibility.OnMouseOver; }

			return descriptor.DefaultVisibility;
		}

		/// <summary>
		/// Always appends the subtype. A null subtype adds nothing, and the result is then
		/// "MacroScript" followed by the enum name.
		/// </summary>
		public static string GetNameID(SessionToolConnectionType connectionType, string connectionSubType)
		{
			return "MacroScript" + connectionType.ToString() + connectionSubType;
		}

		public static string GetTypeID(Connection connection)
		{
			if (connection is null) { return null; }

			return GetTypeID(connection.Tools.ConnectionType, connection.ConnectionSubType);
		}

		/// <summary>
		/// With subtype "A", the result is the enum name followed by "A". With a null or empty
		/// subtype, it is the enum name alone.
		/// </summary>
		public static string GetTypeID(SessionToolConnectionType connectionType, string connectionSubType)
		{
			if (string.IsNullOrEmpty(connectionSubType))
			{
				return connectionType.ToString();
			}
			else
			{
				return connectionType.ToString() + connectionSubType;
			}
		}

		public static QuickScriptMessage GetQuickScriptMessage(Connection connection)
		{
			if (connection is null) { return null; }
			if (connection.ConnectionType != ConnectionType.SessionTool) { return null; }

			SessionToolConnectionTypeDescriptor descriptor = Find(connection.Tools.ConnectionType, connection.Tools.ConnectionSubType);
			if (descriptor is null) { return null; }

			return descriptor.GetQuickScriptMessage(connection);
		}

		public static bool IsQuickScriptSupported(Connection connection)
		{
			if (connection is null) { return false; }
			if (connection.ConnectionType != ConnectionType.SessionTool) { return false; }

			SessionToolConnectionTypeDescriptor descriptor = Find(connection.Tools.ConnectionType, connection.Tools.ConnectionSubType);
			if (descriptor is null) { return false; }

			return descriptor.IsQuickScriptSupported;
		}

		/// <summary>
		/// Needs both a registered descriptor and approval from SupportManager. The overload below
		/// checks registration only.
		/// </summary>
		public static bool IsSupported(ToolConnection connection)
		{
			SessionToolConnectionTypeDescriptor descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);

			return descriptor != null && SupportManager.IsSupported(descriptor);
		}

		public static bool IsSupported(SessionToolConnectionType type, string subType)
		{
			return Find(type, subType) != null;
		}

		/// <summary>
		/// Returns null when no tool is given or when the substituted XML does not load back into a
		/// Connection.
		/// </summary>
		public static Connection Prepare(Connection sessionTool, Connection connection)
		{
			if (sessionTool is null) { return null; }

			// Captured from the original tool before the serialization round trip, and reapplied
			// to the deserialized copy through Restore.
			ConnectionSubData subData = new ConnectionSubData(sessionTool);

			//this fix a big performance problem serializing/deserializing a large document.
			string xml = SerializationManager.SaveObjectToString(sessionTool);
			// The first pass resolves variables against the target connection. Tools that have a
			// Parent then get a second pass against the tool itself.
			xml = VariableManager.ReplaceVariables(xml, connection, 0, true);

			if (sessionTool.Parent != null)
			{
				//a session tool that reside in the session has access to parent variable group
				xml = VariableManager.ReplaceVariables(xml, sessionTool, 0, true);
			}
			Connection connectionAlteredSessionTool = SerializationManager.LoadObjectFromString<Connection>(xml, false);

			if (connectionAlteredSessionTool is null)
			{
				return null;
			}
			subData.Restore(connectionAlteredSessionTool);


#pragma warning disable 0612
			// Keep DupplicatePassword until final upgrade.
			connectionAlteredSessionTool.Tools.UserName = connection.Tools.UserName;
			// Together with the user name above, the copy takes the target connection's domain and
			// password, replacing the tool's own values.
			connectionAlteredSessionTool.Tools.Domain = connection.Tools.Domain;
			connectionAlteredSessionTool.Tools.Password = connection.Tools.Password;
#pragma warning restore 0612

			if (sessionTool.Parent != null)
			{
				// A tool that has a Parent gives its own ID to the prepared copy.
				connectionAlteredSessionTool.ID = sessionTool.ID;
			}

			return connectionAlteredSessionTool;
		}

		/// <summary>
		/// Returns null when no descriptor matches or when the descriptor yields no runner.
		/// sessionTool must not be null, because its Tools are read directly.
		/// </summary>
		public static ToolExecuteResult Run(Connection sessionTool, Connection currentConnection)
		{
			SessionToolConnectionTypeDescriptor descriptor = Find(sessionTool.Tools.ConnectionType, sessionTool.Tools.ConnectionSubType);
			if (descriptor is null)
			{
				return null;
			}

			BaseSessionToolRunner runner = descriptor.CreateRunner();
			if (runner is null)
			{
				return null;
			}

			return runner.Execute(sessionTool, currentConnection);
		}

		/// <summary>
		/// Registration order matters because Find returns the first match. A descriptor added
		/// later with the same type and subtype would never be found.
		/// </summary>
		private static void Load()
		{
			descriptors.Add(new CommandLineSessionToolConnectionTypeDescriptor());
			descriptors.Add(new TemplateSessionToolConnectionTypeDescriptor());
			descriptors.Add(new PSExecSessionToolConnectionTypeDescriptor());
			descriptors.Add(new PowerShellSessionToolConnectionTypeDescriptor());
			descriptors.Add(new PowerShellLocalSessionToolConnectionTypeDescriptor());
			descriptors.Add(new VBScriptSessionToolConnectionTypeDescriptor());
			descriptors.Add(new MacroSessionToolConnectionTypeDescriptor());
			descriptors.Add(new JitbitMarcoRecorderSessionToolConnectionTypeDescriptor());
			descriptors.Add(new AutoITSessionToolConnectionTypeDescriptor());
			descriptors.Add(new AutoHotKeySessionToolConnectionTypeDescriptor());
			descriptors.Add(new WaspSessionToolConnectionTypeDescriptor());
			descriptors.Add(new WMISessionToolConnectionTypeDescriptor());
			descriptors.Add(new DatabaseQuerySessionToolConnectionTypeDescriptor());
			descriptors.Add(new AppleScriptSessionToolConnectionTypeDescriptor());
			descriptors.Add(new SSHCommandLineSessionToolConnectionTypeDescriptor());
		}

		#endregion #Methodss
	}
}
