namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// The interface of the Connection Override service.
    /// </summary>
    public interface IConnectionOverrideService : IService
    {
        /// <summary>
        /// Gets a value indicating whether [connection local override enabled].
        /// </summary>
        bool ConnectionLocalOverrideEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether [connection user override enabled].
        /// </summary>
        bool ConnectionUserOverrideEnabled { get; }

        /// <summary>
        /// Gets or sets the connection user overrides saver string.
        /// </summary>
        string ConnectionUserOverridesSaverString { get; set; }

        /// <summary>
        /// Adds the connection override.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="connectionOverride">The connection override.</param>
        /// <param name="overrideMode">The override mode.</param>
        void AddConnectionOverride(Connection connection, BaseConnectionOverride connectionOverride, OverrideMode overrideMode);

        /// <summary>
        /// Applies the override.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="applyCredentials">if set to <c>true</c> [apply credentials].</param>
        void ApplyOverride(Connection connection, OverrideMode mode, bool applyCredentials = true);

        /// <summary>
        /// Edits the connection override.
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <param name="overrideMode">The override mode.</param>
        void EditConnectionOverride(Connection currentConnection, OverrideMode overrideMode);

        /// <summary>
        /// Gets the connection override.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>The connection override.</returns>
        BaseConnectionOverride GetConnectionOverride(Connection connection, OverrideMode mode);

        /// <summary>
        /// Gets the override mode.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The override mode.</returns>
        ConnectionSettingOverrideMode GetOverrideMode(Connection connection);

        /// <summary>
        /// Determines whether this instance [has credentials override] the specified connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>true if this instance [has credentials override] the specified connection; otherwise, false.</returns>
        bool HasCredentialsOverride(Connection connection, OverrideMode mode = OverrideMode.Both);

        /// <summary>
        /// Determines whether this instance [has override] the specified connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>true if this instance [has override] the specified connection; otherwise, false.</returns>
        bool HasOverride(Connection connection, OverrideMode mode = OverrideMode.Both);
    }
}
