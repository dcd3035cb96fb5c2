/*
 * Answers questions about an entry's kind and address. GetBrowserExtensionMetaData picks the URL
 * and comparison mode from the settings block that matches the entry type. GetUrl builds on that
 * result and falls back to the entry's own Url or HostUrl for other types. Host lookup goes to
 * ConnectionTypeManager, and the type tests and default repository go to
 * ConnectionDefinitionManager.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>What kind of entry an entry is, and its address (see <see cref="ConnectionDefinitionManager"/>).</summary>
    public class ConnectionDefinitionService : IConnectionDefinitionService
    {
        public string ServiceName => nameof(ConnectionDefinitionService);

        public Guid DefaultRepositoryID => ConnectionDefinitionManager.DefaultRepositoryID;

        /// <summary>The URL of a web or credential entry and how the browser extension compares pages with it.</summary>
        public BrowserExtensionMetaData GetBrowserExtensionMetaData(Connection connection)
        {
            // A fresh object is returned for a null entry and for every type the switch does not
            // list, carrying BrowserExtensionMetaData's own defaults.
            var metaData = new BrowserExtensionMetaData();
            if (connection == null)
            {
                return metaData;
            }

            switch (connection.ConnectionType)
            {
                // Credential and data entries share one block: the account comparison mode is
                // chosen when the data entry's common type is Account, and the web mode otherwise.
                case ConnectionType.Credential:
                case ConnectionType.DataEntry:
                    // Each branch turns a null URL into "", so Url keeps its default only for null
                    // input or an unlisted type.
                    metaData.Url = connection.DataEntry.Url ?? string.Empty;
                    metaData.CompareType = connection.DataEntry.CommonConnectionType() == DataEntryConnectionType.Account
                        ? connection.DataEntry.BrowserExtensionLinkerCompareTypeAccount
                        : connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb;
                    break;
                case ConnectionType.WebBrowser:
                    metaData.Url = connection.WebBrowserUrl ?? string.Empty;
                    metaData.CompareType = connection.Web.BrowserExtensionLinkerCompareType;
                    break;
                case ConnectionType.WebDRAC:
                    metaData.Url = connection.IDrac.Url ?? string.Empty;
                    metaData.CompareType = connection.IDrac.BrowserExtensionLinkerCompareType;
                    break;
                case ConnectionType.WebILO:
                    metaData.Url = connection.ILO.Url ?? string.Empty;
                    metaData.CompareType = connection.ILO.BrowserExtensionLinkerCompareType;
                    break;
            }

            return metaData;
        }

        public string GetHost(Connection connection)
        {
            // A null host from the manager is returned as "", so callers can concatenate without a
            // null check.
            return ConnectionTypeManager.GetHost(connection) ?? string.Empty;
        }

        public string GetUrl(Connection connection)
        {
            string url = this.GetBrowserExtensionMetaData(connection).Url;
            // The metadata URL wins as soon as it is non-empty. A null entry returns the default
            // Url of an empty metadata object.
            if (!string.IsNullOrEmpty(url) || connection == null)
            {
                return url;
            }

            // The entry's own Url is preferred and HostUrl is used when it is empty, with null
            // turned into "". Example: a web browser entry with an empty WebBrowserUrl falls
            // through to here.
            return string.IsNullOrEmpty(connection.Url) ? connection.HostUrl ?? string.Empty : connection.Url;
        }

        public bool IsContactType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsContactType(connection, checkForTemplate);
        }

        public bool IsCredentialType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsCredentialType(connection, checkForTemplate);
        }

        public bool IsDataEntryType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsDataEntryType(connection, checkForTemplate);
        }

        public bool IsDocumentType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsDocumentType(connection, checkForTemplate);
        }

        /// <summary>
        /// The group test is the only one whose checkForTemplate defaults to false; the others
        /// require it to be passed.
        /// </summary>
        public bool IsGroupType(Connection connection, bool checkForTemplate = false)
        {
            return ConnectionDefinitionManager.IsGroupType(connection, checkForTemplate);
        }

        public bool IsSessionScriptToolType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsSessionScriptToolType(connection, checkForTemplate);
        }

        public bool IsSessionType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsSessionType(connection, checkForTemplate);
        }
    }
}
