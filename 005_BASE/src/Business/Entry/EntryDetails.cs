using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The settings of a folder entry (folder kinds: plain folder, computer, database, domain, ...).</summary>
    public class GroupConnection
    {
        public GroupConnectionType GroupType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;

        public GroupEntryAction DefaultAction { get; set; }

        public bool AllowAddEntryInGroup { get; set; } = true;

        public bool IsCredendialOnly { get; set; }

        public bool IsSessionToolOnly { get; set; }

        /// <summary>True for a folder made up for a path that has no folder entry.</summary>
        public bool IsVirtual { get; set; }

        public string Host { get; set; } = string.Empty;

        public string IP { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public string Domain { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string ConnectionString { get; set; } = string.Empty;

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public DataConnectionString ToDataConnectionString()
        {
            return new DataConnectionString
            {
                ConnectionString = ConnectionString,
                DataProviderType = DataProviderType,
                DataSourceType = DataSourceType,
            };
        }

        public void SetConnectionString(DataConnectionString connectionString)
        {
            if (connectionString == null)
            {
                return;
            }

            ConnectionString = connectionString.ConnectionString ?? string.Empty;
            DataProviderType = connectionString.DataProviderType;
            DataSourceType = connectionString.DataSourceType;
        }
    }

    /// <summary>Counts kept by a data source about an entry (not stored with it).</summary>
    public class ConnectionStats
    {
        public int AttachmentCount { get; set; }

        public int AttachmentPrivateCount { get; set; }

        public int HandbookCount { get; set; }

        public int TodoOpenCount { get; set; }

        public ConnectionStats Clone()
        {
            return (ConnectionStats)MemberwiseClone();
        }
    }

    /// <summary>How an entry created from a template uses the template.</summary>
    public class ConnectionTemplate
    {
        public bool UseCredentialsFromTemplate { get; set; }
    }

    /// <summary>Document content waiting to be stored as an attachment of the entry.</summary>
    public class EmbeddedDataInfo
    {
        public EmbeddedDataInfo()
        {
        }

        public EmbeddedDataInfo(string path, string subType)
        {
            Path = path ?? string.Empty;
            SubType = subType ?? string.Empty;
        }

        public string Path { get; set; } = string.Empty;

        public string SubType { get; set; } = nameof(PrivateAttachmentType.Document);

        public byte[] Data { get; set; }
    }

    /// <summary>What a host availability check needs.</summary>
    public class IsOnlineParameter
    {
        public string Host { get; set; } = string.Empty;

        public int Port { get; set; }

        public PingConnectionMethod Method { get; set; }
    }

    /// <summary>Options of a copy of entries.</summary>
    public class ConnectionCopyParameters
    {
        /// <summary>The copy leaves its folders, so that it can be placed in a single one.</summary>
        public bool ResetGroupName { get; set; }
    }
}
