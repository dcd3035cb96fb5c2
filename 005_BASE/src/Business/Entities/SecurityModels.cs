using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>Whether a user belongs to a role.</summary>
    [Serializable]
    public class RoleAssignment
    {
        public Guid RoleID { get; set; }

        public Guid UserID { get; set; }

        public string UserName { get; set; }

        public bool IsAssigned { get; set; }
    }

    /// <summary>Whether a user or role is given a security group (folder permissions set).</summary>
    [Serializable]
    public class SecurityGroupAssignment
    {
        public Guid SecurityGroupID { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public bool IsRole { get; set; }

        public bool IsAssigned { get; set; }
    }

    /// <summary>Which parts of a role are saved.</summary>
    [Flags]
    public enum SaveRoleElement
    {
        None = 0,
        Role = 1,
        Users = 2,
        All = Role | Users,
    }

    /// <summary>Which parts of a user are saved.</summary>
    [Flags]
    public enum SaveUserElement
    {
        None = 0,
        Account = 1,
        Profile = 2,
        Security = 4,
        Groups = 8,
        All = Account | Profile | Security | Groups,
    }

    /// <summary>Kinds of user accounts a server can create.</summary>
    public enum ServerUserType
    {
        Database = 0,
        ActiveDirectory = 1,
        Custom = 2,
        AzureAD = 3,
    }

    /// <summary>Which page of the server's web interface manages users and groups.</summary>
    public enum SecurityManagementOpenMode
    {
        Users = 0,
        UsersManagement = 1,
        GroupManagement = 2,
    }
}
