/*
 * Describes a server-backed data source: callers set the server address, user name, password,
 * repository and authentication flags, read the client and server information it exposes, and ask
 * it for per-repository settings or per-connection credential details.
 */
using System;

using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Business.Results;

using Daldevel.Server.ApiWrapper.Models;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public interface IRDMSConnectionDataSource
    {
        IRDMSClient Client { get; }
        WebServerInfo ServerInfo { get; }

        String Server { get; set; }
        String UserName { get; set; }
        String Password { get; set; }
        String RepositoryID { get; set; }
        Boolean UseAzureADAuthentication { get; set; }
        Boolean UseWindowsAuthentication { get; set; }
        Boolean CanShowOffline { get; set; }

        /// <summary>
        /// Takes the repository ID as an argument instead of reading the RepositoryID property.
        /// </summary>
        DataSourceSettings GetDataSourceSettings(String repositoryID);
        CredentialEntryDetails GetCredentialEntryDetails(Guid connectionId);
    }
}
