using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using System;

    /// <summary>
    /// The interface of the connection definition service.
    /// </summary>
    /// <seealso cref="Daldevel.RemoteDesktopManager.Services.IService" />
    public interface IConnectionDefinitionService : IService
    {
        /// <summary>
        /// Gets the default repository identifier.
        /// </summary>
        Guid DefaultRepositoryID { get; }

        /// <summary>
        /// Gets the browser extension metadata.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The BrowserExtensionMetaData.</returns>
        BrowserExtensionMetaData GetBrowserExtensionMetaData(Connection connection);

        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The host.</returns>
        string GetHost(Connection connection);

        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The URL.</returns>
        string GetUrl(Connection connection);

        /// <summary>
        /// Determines whether the specified connection is contact type.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="checkForTemplate">if set to <c>true</c> [check for template].</param>
        /// <returns>
        ///   <c>true</c> if the specified connection is contact type; otherwise, <c>false</c>.
        /// </returns>
        bool IsContactType(Connection connection, bool checkForTemplate);

        /// <summary>
        /// Determines whether the specified connection is credential type.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="checkForTemplate">if set to <c>true</c> [check for template].</param>
        /// <returns>
        ///   <c>true</c> if the specified connection is credential type; otherwise, <c>false</c>.
        /// </returns>
        bool IsCredentialType(Connection connection, bool checkForTemplate);

        /// <summary>
        /// Determines whether the specified connection is data entry type.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="checkForTemplate">if set to <c>true</c> [check for template].</param>
        /// <returns>
        ///   <c>true</c> if the specified connection is data entry type; otherwise, <c>false</c>.
        /// </returns>
        bool IsDataEntryType(Connection connection, bool checkForTemplate);

        /// <summary>
        /// Determines whether the specified connection is document type.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="checkForTemplate">if set to <c>true</c> [check for template].</param>
        /// <returns>
        ///   <c>true</c> if the specified connection is document type; otherwise, <c>false</c>.
        /// </returns>
        bool IsDocumentType(Connection connection, bool checkForTemplate);

        /// <summary>
        /// Determines whether the specified connection is group type.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="checkForTemplate">if set to <c>true</c> [check for template].</param>
        /// <returns>
        ///   <c>true</c> if the specified connection is group type; otherwise, <c>false</c>.
        /// </returns>
        bool IsGroupType(Connection connection, bool checkForTemplate = false);

        /// <summary>
        /// Determines whether the specified connection is session script tool type.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="checkForTemplate">if set to <c>true</c> [check for template].</param>
        /// <returns>
        ///   <c>true</c> if the specified connection is session script tool type; otherwise, <c>false</c>.
        /// </returns>
        bool IsSessionScriptToolType(Connection connection, bool checkForTemplate);

        /// <summary>
        /// Determines whether the specified connection is session type.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="checkForTemplate">if set to <c>true</c> [check for template].</param>
        /// <returns>
        ///   <c>true</c> if the specified connection is session type; otherwise, <c>false</c>.
        /// </returns>
        bool IsSessionType(Connection connection, bool checkForTemplate);
    }
}
