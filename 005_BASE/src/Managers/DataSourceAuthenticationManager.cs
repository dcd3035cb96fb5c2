/*
 * Keeps a session-wide list of data sources that have authenticated, keyed by the string form of
 * their ID. A successful authentication is not repeated until Logoff removes that ID. Sources
 * without authentication support pass at once.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class DataSourceAuthenticationManager
	{
		public static bool Authenticate(BaseConnectionDataSource dataSource)
		{
			if (dataSource == null)
				return false;

			if (!dataSource.IsAuthenticateSupported)
				return true;

			if (IsAuthenticated(dataSource))
			{
                dataSource.IsLogged = true;
                return true;
			}

			// Only a successful call records the ID. A failure leaves the list unchanged, so the
			// next call tries the data source again.
			if (dataSource.Authenticate() == false)
				return false;

			authenticatedDataSource.Add(dataSource.ID.ToString());
            dataSource.IsLogged = true;
            return true;
		}

		public static bool IsAuthenticated(BaseConnectionDataSource dataSource)
		{
			if (dataSource == null)
				return false;

			return authenticatedDataSource.Any(id => id == dataSource.ID.ToString());
		}

		public static void Logoff(BaseConnectionDataSource dataSource)
		{
			authenticatedDataSource.RemoveAll(s => s == dataSource.ID.ToString());
		}

		private static readonly List<string> authenticatedDataSource = new List<string>();
	}
}
