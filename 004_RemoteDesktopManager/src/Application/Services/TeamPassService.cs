/*
 * Fetches one TeamPass item's login and password, using the given host and API key, and returns
 * them as a one-row, two-column array.
 */
using System;
using System.Threading.Tasks;
using TeamPassManagement;

namespace Daldevel.RemoteDesktopManager.Services
{
	public class TeamPassService : ITeamPassService
	{
		#region ITeamPassService Members

		public string ServiceName { get { return "TeamPassService"; } }

		public string[,] GetItem(string host, string apikey, string id)
		{
			// Host and key are stored on TeamPassHelper's static properties just before the
			// lookup. They remain set after this call returns.
			TeamPassHelper.Uri = host;
			TeamPassHelper.ApiKey = apikey;

			// Task.Run moves the lookup onto a thread-pool thread, and .Result blocks the caller
			// until it completes. A failure there surfaces as an AggregateException.
			var item = System.Threading.Tasks.Task.Run(() => TeamPassHelper.GetItemInformation(id)).Result;
			// Only the first returned item is used. The result is [0,0] = login and [0,1] =
			// password.
			return new string[,]{{item[0].Login, item[0].Password}};
		}

		#endregion
	}
}
