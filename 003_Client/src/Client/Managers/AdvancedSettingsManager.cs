/*
 * Holds public constant strings only, with no methods or state; each value is keyword text as it
 * is written into a connection string, while the constant names are just handles for code that
 * builds or reads those strings.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The keywords of the advanced connection settings a database data source may add to its connection string
    /// (SqlClient connection string keywords), offered in the advanced settings window.
    /// </summary>
    public static class AdvancedSettingsManager
    {
        public const string CONNECTION_SQLSERVER_CONNECT_RETRY_COUNT_KEY = "ConnectRetryCount";
        public const string CONNECTION_SQLSERVER_CONNECT_RETRY_INTERVAL_KEY = "ConnectRetryInterval";
        public const string CONNECTION_SQLSERVER_ENABLED_PROTOCOLS_KEY = "Network Library";
        public const string CONNECTION_SQLSERVER_ENCRYPT_KEY = "Encrypt";
        public const string CONNECTION_SQLSERVER_HOST_NAME_IN_CERTIFICATE_KEY = "HostNameInCertificate";
        public const string CONNECTION_SQLSERVER_PACKET_SIZE_KEY = "Packet Size";
        /// <summary>
        /// A keyword that also appears below with spaces between its words, as "Trust Server
        /// Certificate", in a separate constant.
        /// </summary>
        public const string CONNECTION_SQLSERVER_TRUST_SERVER_CERTIFICATE_KEY = "TrustServerCertificate";
        public const string SQL_CONNECTION_POOLING = "Pooling";
        public const string SQL_CONNECTION_REJOIN_DTC_TRNAS_REQUEST_BI_LKUP_ENABLED = "Enlist";
        public const string SQL_CONNECTION_RESET = "Connection Reset";
        public const string SQL_CONNECTION_TIMEOUT = "Connect Timeout";
        public const string SQL_CONNECTION_TRUSTED_CONNECTION_KEY = "Trusted_Connection";
        /// <summary>
        /// The spaced spelling of the TrustServerCertificate keyword above; both constants exist
        /// side by side, so code matching keywords may need to check each.
        /// </summary>
        public const string SQL_CONNECTION_TRUST_SERVER_CERTIFICATES = "Trust Server Certificate";
        public const string SQL_INTEGRATED_SECURITY = "Integrated Security";
        public const string SQL_MARS_CONNECTION_ENABLED = "MultipleActiveResultSets";
        /// <summary>
        /// Spaced spelling of the keyword in the constant just above, kept as its own value.
        /// </summary>
        public const string SQL_MARS_CONNECTION_ENABLED_ALTERNATE = "Multiple Active Result Sets";
        public const string SQL_TWO_PART_NAME = "Application Name";
    }
}
