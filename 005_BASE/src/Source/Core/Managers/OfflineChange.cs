/*
 * Holds the live, offline and original versions of one connection, plus a nullable Accept choice.
 * Each version can be read as XML. Live and offline XML are built lazily from a deep clone
 * serialized with SharePoint disabled, then cached. OriginalXml is stored as given, and on its
 * first non-empty read it is deserialized and reserialized the same way, so all three strings use
 * one format.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class OfflineChange
	{
		private string liveXml;
		private string offlineXml;
		private bool originalConverted;
		private string originalXml;
		public bool? Accept { get; set; }

		public Connection Live { get; set; }

		public string LiveXml
		{
			get
			{
				// An empty result, such as when Live is null, is rebuilt on each read; once
				// cached, later changes to Live are not reflected.
				if (string.IsNullOrEmpty(this.liveXml))
				{
					if (this.Live == null)
					{
						this.liveXml = string.Empty;
					}
					else
					{
						this.liveXml = GetXmlString(this.Live);
					}
				}

				return this.liveXml;
			}
		}

		public Connection Offline { get; set; }

		public string OfflineXml
		{
			get
			{
				if (string.IsNullOrEmpty(this.offlineXml))
				{
					if (this.Offline == null)
					{
						this.offlineXml = string.Empty;
					}
					else
					{
						this.offlineXml = GetXmlString(this.Offline);
					}
				}

				return this.offlineXml;
			}
		}

		public string OriginalXml
		{
			get
			{
				if (this.originalConverted)
				{
					return this.originalXml;
				}

				// A null or empty original is returned unchanged and not marked converted.
				if (string.IsNullOrEmpty(this.originalXml))
				{
					return this.originalXml;
				}
				else
				{
					this.originalConverted = true;
					var obj = SerializationManager.LoadObjectFromString<Connection>(this.originalXml, true);
					this.originalXml = GetXmlString(obj);
				}

				return this.originalXml;
			}

			set => this.originalXml = value;
		}

		private static string GetXmlString(Connection connection)
		{
			if (connection == null)
			{
				return string.Empty;
			}

			// The clone keeps the mode change off the caller's connection.
			connection = connection.Clone(true, true);
			connection.SerializationMode = SerializationMode.DisableSharePoint;

			return SerializeConnection(connection);
		}

		private static string SerializeConnection(Connection connection)
		{
			var serialization = connection.SerializationMode;

			try
			{
				if (connection.SerializationMode == SerializationMode.Default)
				{
					connection.SerializationMode = SerializationMode.DisableCredentials;
				}

				return SerializationManager.SaveObjectToString(connection);
			}
			finally
			{
				// Restores the mode even when serialization throws.
				connection.SerializationMode = serialization;
			}
		}
	}
}
