using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using System;
    
    /// <summary>
    /// The interface of the Clipboard service.
    /// </summary>
    public interface IClipboardService : IService
    {
        /// <summary>
        /// Gets a value indicating whether this instance can paste.
        /// </summary>
        bool CanPaste { get; }

        /// <summary>
        /// Copies the specified connections.
        /// </summary>
        /// <param name="connections">The connections.</param>
        /// <param name="currentSelection">The current selection.</param>
        /// <param name="copyParameters">The copy parameters.</param>
        void Copy(Connection[] connections, Connection[] currentSelection, ConnectionCopyParameters copyParameters);

        /// <summary>
        /// Copies a value to the clipboard.
        /// </summary>
        /// <param name="value">The value to copy.</param>
        /// <returns>True/False</returns>
        bool Copy(string value);

        /// <summary>
        /// Copies the secure.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="showEmptyMessage">if set to <c>true</c> [show empty message].</param>
        /// <returns>System.Boolean.</returns>
        bool CopySecure(string value, bool showEmptyMessage = false);

        /// <summary>
        /// Gets the clipboard text.
        /// </summary>
        /// <returns>The clipboard text.</returns>
        string GetText();

        /// <summary>
        /// Pastes the specified group.
        /// </summary>
        /// <param name="currentGroup">The current group.</param>
        /// <returns>The pasted connections.</returns>
        Connection[] Paste(string currentGroup);

        /// <summary>
        /// Sets the clipboard text.
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <returns>True/False</returns>
        bool SetText(string value);
    }
}
