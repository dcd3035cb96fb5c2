/*
 * Decides whether a remote command, or a batch of them, runs through a data source or in the local
 * dispatcher. GetExecutionPrerequisites fixes the route. With a connection, it looks up the
 * connection's own data source by DataSourceID, falls back to ConnectionService.DataSource, and
 * sets the mode to DataSource; without one, the mode is Local and no data source is used. Execute
 * and ExecuteRemoteCommands follow that mode and log which route they took. The Supports and
 * WillBeExecuted methods report the resolved data source's SupportRemoteCommandsThroughDataSource
 * flag.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.ProxyServer;
using Daldevel.RemoteDesktopManager.Kernel;
using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class RemoteCommandManager
	{
		#region Methods (and utility functions)

		public static bool SupportsRemoteCommands(Connection connection)
		{
			if (connection == null)
			{
				return false;
			}
			// Uses the same lookup as GetExecutionPrerequisites, so the answer refers to the data
			// source Execute would use.
			BaseConnectionDataSource dataSource =
				DataSourceService.FindDataSource(connection.DataSourceID)
				?? ConnectionService.DataSource;
		    
			return SupportsRemoteCommands(connection.RemoteCommand, dataSource);
		}

		public static bool SupportsRemoteCommands(RemoteCommandConnection remoteCommand, BaseConnectionDataSource dataSource)
		{
			if (remoteCommand == null)
			{
				return false;
			}
			// A connection without RemoteCommand settings never qualifies; otherwise the data
			// source's flag alone decides.
			return dataSource.SupportRemoteCommandsThroughDataSource;
		}

		public static bool CommandWillBeExecutedRemotely(Connection connection, ConnectionContext context)
		{
			if (connection == null)
			{
				return false;
			}

			GetExecutionPrerequisites(connection, context,
				out ClientApplicationInfo cliInfo,
				out BaseConnectionDataSource dataSource,
				out RemoteCommandMode mode,
				out RemoteManagementClient client);

			// For a non-null connection the mode is always DataSource, so this reduces to the data
			// source's support flag.
			return (mode == RemoteCommandMode.DataSource) && dataSource.SupportRemoteCommandsThroughDataSource;
		}

		public static T Execute<T, U>(Connection connection, string commandName, ConnectionContext context, U parameter)
		{
			// A null or empty command name returns default(T) before any data source lookup.
			if (string.IsNullOrEmpty(commandName))
			{
				return default(T);
			}

			GetExecutionPrerequisites(connection, context,
				out ClientApplicationInfo cliInfo,
				out BaseConnectionDataSource dataSource,
				out RemoteCommandMode mode,
				out RemoteManagementClient client);

			string userName = context?.HostUsername ?? string.Empty;

			// The branch depends only on the mode, so passing a null connection is the only way to
			// reach the local dispatcher.
			if (mode == RemoteCommandMode.DataSource)
			{
				LogManager.LogDebug($"RemoteCommand (DATASOURCE): Name={commandName} Mode={mode} Username={userName}", DebugLevel.Debug);
				return dataSource.ExecuteRemoteCommand<T, U>(commandName, context, parameter);
			}
			else
			{
				LogManager.LogDebug($"RemoteCommand (LOCAL): Name={commandName} Mode={mode} Username={userName}", DebugLevel.Debug);
				return RemoteCommandDispatcher.ExecuteCommand<T, U>(commandName, context, parameter, true);
			}
		}

		public static void ExecuteRemoteCommands(Connection connection, RemoteCommandBatchContext batch)
		{
			// A null batch does nothing, and its ConnectionContext supplies the user name for the
			// log line.
			if (batch == null)
			{
				return;
			}

			GetExecutionPrerequisites(connection, batch.ConnectionContext,
				out ClientApplicationInfo cliInfo,
				out BaseConnectionDataSource dataSource,
				out RemoteCommandMode mode,
				out RemoteManagementClient client);

			string userName = batch.ConnectionContext?.HostUsername ?? string.Empty;

			if (mode == RemoteCommandMode.DataSource)
			{
				LogManager.LogDebug($"BatchRemoteCommand (DATASOURCE): Mode={mode} Username={userName}", DebugLevel.Debug);
				dataSource.ExecuteBatchRemoteCommands(batch);
			}
			else
			{
				LogManager.LogDebug($"BatchRemoteCommand (LOCAL): Mode={mode} Username={userName}", DebugLevel.Debug);
				// The local route runs the batch itself through ExecuteAll.
				batch.ExecuteAll();
			}
		}

		#endregion

		#region Private

		private static void GetExecutionPrerequisites(Connection connection, ConnectionContext context,
			out ClientApplicationInfo cliInfo,
			out BaseConnectionDataSource dataSource,
			out RemoteCommandMode mode,
			out RemoteManagementClient client)
		{
			cliInfo = new ClientApplicationInfo()
			{
				Version = ApplicationService.Version,
				ApplicationPlatform = ApplicationService.Descriptor.ClientPlatform,
				ApplicationSource = ApplicationService.Descriptor.ClientApplication,
			};

			// client is always null here, and cliInfo is built from application-wide values
			// whatever the connection.
			client = null;

			if (connection == null)
			{
				dataSource = null;
				mode = RemoteCommandMode.Local;
			}
			else
			{
				dataSource = DataSourceService.FindDataSource(connection.DataSourceID) ?? ConnectionService.DataSource;
				mode = RemoteCommandMode.DataSource;		
			}
		}

		#endregion
	}
}
