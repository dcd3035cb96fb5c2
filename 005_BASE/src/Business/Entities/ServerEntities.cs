using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>An entry as a data source server stores it: its serialized content and its place.</summary>
    [Serializable]
    public class ConnectionInfoEntity
    {
        public string ConnectionType { get; set; }
        public string Data { get; set; }
        public string GroupName { get; set; }
        public Guid ID { get; set; }
        public string Name { get; set; }
        public Guid? RepositoryID { get; set; }
    }

    /// <summary>A user's override of settings of one entry, as a data source server stores it.</summary>
    [Serializable]
    public class ConnectionOverrideInfoEntity
    {
        public Guid ConnectionID { get; set; }
        public string Data { get; set; }
        public Guid ID { get; set; }
        public Guid UserID { get; set; }
    }

    /// <summary>A scheduled backup of a data source.</summary>
    [Serializable]
    public class BackupJobEntity
    {
        public string Destination { get; set; }
        public Guid ID { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime? LastRun { get; set; }
        public string Name { get; set; }
        public string Schedule { get; set; }
    }

    /// <summary>One run of a backup job.</summary>
    [Serializable]
    public class BackupLogEntity
    {
        public DateTime EndDate { get; set; }
        public int ID { get; set; }
        public Guid JobID { get; set; }
        public string Message { get; set; }
        public DateTime StartDate { get; set; }
        public bool Success { get; set; }
    }

    /// <summary>The data source settings as a server stores them (serialized).</summary>
    [Serializable]
    public partial class DataSourceSettingsEntity
    {
        public string Data { get; set; }
        public Guid ID { get; set; }
    }

    /// <summary>A former version of the data source settings.</summary>
    [Serializable]
    public class DataSourceSettingHistoryEntity
    {
        public string Data { get; set; }
        public int ID { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedUsername { get; set; }
    }

    /// <summary>What a data source server tells about itself.</summary>
    [Serializable]
    public class DataSourceInfoEntity
    {
        public string DatabaseVersion { get; set; }
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string ServerVersion { get; set; }
    }

    /// <summary>A former version of a user.</summary>
    [Serializable]
    public class UserInfoHistoryEntity
    {
        public string Data { get; set; }
        public int ID { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedUsername { get; set; }
        public Guid UserID { get; set; }
    }

    /// <summary>A former version of a security group.</summary>
    [Serializable]
    public class GroupInfoHistoryEntity
    {
        public string Data { get; set; }
        public Guid GroupInfoID { get; set; }
        public int ID { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedUsername { get; set; }
    }

    /// <summary>A licence serial given to a user.</summary>
    [Serializable]
    public class LicenseAssignmentEntity
    {
        public bool IsAssigned { get; set; }
        public string Serial { get; set; }
        public Guid UserID { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>Whether a user or a role has access to a vault.</summary>
    [Serializable]
    public class RepositoryAssignmentEntity
    {
        public Guid ID { get; set; }
        public bool IsAssigned { get; set; }
        public string Name { get; set; }
        public Guid RepositoryID { get; set; }
    }

    /// <summary>A to-do item attached to an entry.</summary>
    [Serializable]
    public class TodoEntity
    {
        public Guid ConnectionID { get; set; }
        public string Description { get; set; }
        public DateTime? DueDate { get; set; }
        public Guid ID { get; set; }
        public bool IsCompleted { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The two-factor state of a user at sign-in.</summary>
    [Serializable]
    public class TwoFactorEntity
    {
        public string Data { get; set; }
        public bool IsConfigured { get; set; }
        public bool IsRequired { get; set; }
        public string Type { get; set; }
    }

    /// <summary>The AuthAnvil settings of a data source.</summary>
    [Serializable]
    public class AuthAnvilSettingsEntity
    {
        public string Host { get; set; }
        public int SiteID { get; set; }
        public bool UseAuthAnvil { get; set; }
    }

    /// <summary>The account of the signed-in user, as a server gives it.</summary>
    [Serializable]
    public class AccountInfoEntity
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public Guid ID { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>Changes of the signed-in user's account to save.</summary>
    [Serializable]
    public class SaveAccountInfoEntity
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
