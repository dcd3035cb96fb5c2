/*
 * Describes how a connection type is exported to HTML and which connector opens it. ExportToHtml
 * writes one item block through HtmlExportService. The block holds the host row, the alternate
 * hosts and, when the descriptor supports credentials, the user name, domain and password from
 * GetCredentialInfo. Subclasses add rows through ExportToHtmlCustom. Server URLs, when present, go
 * in a second block. SelectConnector and CreateConnector share one rule: an explicit External or
 * Embedded mode wins, and otherwise the connection's OpenEmbedded flag decides.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class ConnectionConnectorDescriptor : IConnectionConnectorDescriptor
	{
		public ConnectionTypeDescriptor Descriptor { get; set; }

		/// <summary>
		/// The connection type name followed by the subtype is used as the style name of every item
		/// block this class writes.
		/// </summary>
		public string HtmlStyleName
		{
			get
			{                
				return Descriptor.ConnectionType.ToString() + Descriptor.SubType;
			}
		}		

#region Methods

		public virtual void AfterClose(ConnectionResult connectionResult)
		{
		}

		public void AfterConnect(Connection connection)
		{
		}

		public BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode)
		{
			return CreateConnector(Kernel.ConnectorFactory.Instance, connection, openConnectionMode);
		}

		public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			int port = Descriptor.GetHostPort(connection);

			var div = new System.Text.StringBuilder();

			HtmlExportService.WriteItemContentStart(HtmlStyleName, div);

			// A negative port, or one equal to the descriptor's default port, shows the bare host.
			// Any other port uses the host-with-port form.
			HtmlExportService.WriteRow("Host", UIResources.lblHost, (port < 0 || port == Descriptor.GetDefaultPort(connection)) ? Descriptor.GetHost(connection) : Descriptor.GetHostWithPort(connection), div);
			HtmlExportService.WriteRowTags("AlternateHost", Daldevel.RemoteDesktopManager.Properties.UIResources.lblHost, connection.AlternateHostList, div);

			if (Descriptor.SupportCredentials)
			{
				CredentialInfo credential = GetCredentialInfo(connection, parameters.Mode);
				if (credential != null)
				{
					HtmlExportService.WriteRow("UserName", UIResources.lblUserName, credential.UserName, div);
					HtmlExportService.WriteRow("Domain", UIResources.lblDomain, credential.Domain, div);
					// The password may be revealed only when revealing is not disabled globally
					// and SecurityManager also allows it for this connection.
					bool allowRevealPassword = !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(connection);
					HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, credential.Password, parameters, div, allowRevealPassword);
				}
			}

			// Subclass rows go here, inside the first block and before the URL block.
			ExportToHtmlCustom(connection, parameters, div);

			// If either URL is set, the first block is closed and a second block with the same
			// style is opened. Both link rows are then written into it.
			if (!string.IsNullOrWhiteSpace(connection.MetaInformation.ServerHomePageUrl) || !string.IsNullOrWhiteSpace(connection.MetaInformation.ServerRemoteManagementUrl))
			{
				HtmlExportService.WriteItemContentEnd(div);
				HtmlExportService.WriteItemContentStart(HtmlStyleName, div);
				HtmlExportService.WriteRowHref("ServerHomePageUrl", UIResources.mnuServerHomePage, connection.MetaInformation.ServerHomePageUrl, div, SvgNames.Home);
				HtmlExportService.WriteRowHref("ServerRemoteManagementUrl", UIResources.mnuServerRemoteManagement, connection.MetaInformation.ServerRemoteManagementUrl, div, SvgNames.HomeManagement);
			}

			HtmlExportService.WriteItemContentEnd(div);
			return div.ToString();
		}

		/// <summary>
		/// Builds the credentials shown in the export. In Overview mode, when the data source
		/// resolves credentials there, it returns the processed credentials. For an
		/// integrated-login credential type it returns an empty CredentialInfo, so no user name is
		/// shown. Otherwise it takes the host user name, domain and password from
		/// ConnectionTypeService.
		/// </summary>
		public CredentialInfo GetCredentialInfo(Connection connection, HtmlExportMode exportMode)
		{
			CredentialInfo info = new CredentialInfo();
			if (exportMode == HtmlExportMode.Overview && DataSourceService.DataSourceSettings.ResolveCredentialsInOverview)
			{
				info = CredentialTypeManager.GetProcessedCredentials(connection, DataEntryConnectionType.None);
				return info;
			}

			var credentialsDescriptor = CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
			if (credentialsDescriptor != null && credentialsDescriptor.Category == CredentialCategory.IntegratedLogin)
			{
				return info;
			}

			info.UserName = ConnectionTypeService.GetHostUserName(connection, false);
			info.Domain = ConnectionTypeService.GetHostDomain(connection, false);
			info.Password = ConnectionTypeService.GetHostPassword(connection, false);
			return info;
		}

		/// <summary>
		/// The explicit mode returns its connector directly. Any other mode falls back to the
		/// connection's OpenEmbedded setting.
		/// </summary>
		public BaseConnector SelectConnector(Connection connection, OpenConnectionMode openConnectionMode, BaseConnector externalConnector, BaseConnector embeddedConnector)
		{
			switch (openConnectionMode)
			{
				case OpenConnectionMode.External:
					return externalConnector;
				case OpenConnectionMode.Embedded:
					return embeddedConnector;
			}

			if (connection.OpenEmbedded == false) return externalConnector;
			return embeddedConnector;
		}

#endregion Methods

#region Virtual methods

		/// <summary>
		/// Asks the factory for an embedded connector when the mode is not External and either the
		/// connection opens embedded or the mode is Embedded. Example: mode Embedded with
		/// OpenEmbedded false gives true, and mode External gives false whatever OpenEmbedded is.
		/// </summary>
		protected virtual BaseConnector CreateConnector(IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode) {
			return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, openConnectionMode != OpenConnectionMode.External && (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded));
		}

		/// <summary>
		/// A no-op hook. Overrides append extra rows to the StringBuilder while the first item
		/// block is still open.
		/// </summary>
		protected virtual void ExportToHtmlCustom(Connection connection, HtmlExportParameters parameters, System.Text.StringBuilder div)
		{
		}
		#endregion Virtual methods		
	}
}
