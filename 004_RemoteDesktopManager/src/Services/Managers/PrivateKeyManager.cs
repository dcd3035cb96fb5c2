/*
 * Resolves the private key a connection should use. A PrivateKeyConnectionID reference is followed
 * to another connection, and then to that one's reference, until a connection without a reference
 * supplies its own key. ApplyPrivateKey copies that key onto the connection and drops the
 * reference.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class PrivateKeyManager
	{
		public static void ApplyPrivateKey(Connection connection)
		{
			if (connection == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(connection.PrivateKeyConnectionID))
			{
				return;
			}

			var privateKey = ResolvePrivateKey(connection);

			ConnectionTypeManager.SetPrivateKey(connection, privateKey);
			// Clearing the reference leaves the connection carrying the copied key itself, so it
			// no longer depends on the referenced entry.
			connection.PrivateKeyConnectionID = string.Empty;
		}

		public static DataPrivateKey ResolvePrivateKey(Connection connection)
		{
			if (connection == null)
			{
				return null;
			}

			if (string.IsNullOrEmpty(connection.PrivateKeyConnectionID))
			{
				return ConnectionTypeManager.GetPrivateKey(connection, false);
			}

			// The referenced connection goes through this same method, so its own reference is
			// followed too. If the lookup finds nothing, the chain ends with null.
			return ResolvePrivateKey(ConnectionManager.FindConnection(connection.PrivateKeyConnectionID));
		}

		/// <summary>
		/// Same as the single-argument overload, except the first reference is taken from the
		/// argument and not from the connection.
		/// </summary>
		public static DataPrivateKey ResolvePrivateKey(Connection connection, string privateKeyConnectionId)
		{
			if (connection == null)
			{
				return null;
			}

			if (string.IsNullOrEmpty(privateKeyConnectionId))
			{
				return ConnectionTypeManager.GetPrivateKey(connection, false);
			}

			return ResolvePrivateKey(ConnectionManager.FindConnection(privateKeyConnectionId));
		}

		public static bool SupportPrivateKey(Connection connection)
		{
			if (connection == null)
			{
				return false;
			}

			if (ConnectionTypeManager.Find(connection).SupportPrivateKey)
			{
				return true;
			}

			// Credential entries also qualify when their credential type is an SSH key, even if
			// their type definition does not support private keys.
			if (connection.ConnectionType == ConnectionType.Credential && connection.Credentials.CredentialType == CredentialResolverConnectionType.SshKey)
			{
				return true;
			}
			return false;
		}
	}
}
