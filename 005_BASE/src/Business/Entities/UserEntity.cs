using System;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>A data source user: account, profile and security (rights, vaults, custom security).</summary>
    [Serializable]
    public class UserEntity : ICloneable
    {
        /// <summary>The ids of the security groups of the user (see <see cref="GetGroups"/>).</summary>
        public string[] Groups { get; set; }

        /// <summary>The names or ids of the roles given to the user.</summary>
        public string[] Roles { get; set; }

        public UserAccountEntity UserAccount { get; set; } = new UserAccountEntity();

        public UserProfileEntity UserProfile { get; set; } = new UserProfileEntity();

        public UserSecurityEntity UserSecurity { get; set; } = new UserSecurityEntity();

        /// <summary>A new user with one new id shared by its account, profile and security.</summary>
        public static UserEntity Create()
        {
            var id = Guid.NewGuid();
            var now = DateTime.Now;
            return new UserEntity
            {
                UserAccount = new UserAccountEntity { ID = id, CreationDate = now, ModifiedDate = now },
                UserProfile = new UserProfileEntity { ID = id, UserID = id, CreationDate = now },
                UserSecurity = new UserSecurityEntity { ID = id, IsEnabled = true }
            };
        }

        public object Clone()
        {
            return new UserEntity
            {
                Groups = (string[])this.Groups?.Clone(),
                Roles = (string[])this.Roles?.Clone(),
                UserAccount = (UserAccountEntity)this.UserAccount?.Clone(),
                UserProfile = (UserProfileEntity)this.UserProfile?.Clone(),
                UserSecurity = (UserSecurityEntity)this.UserSecurity?.Clone()
            };
        }

        /// <summary>Loads (once) and returns the ids of the security groups the user belongs to.</summary>
        public string[] GetGroups()
        {
            if (this.Groups == null && this.UserSecurity != null)
            {
                this.Groups = GroupInfoManager.GetGroupInfos(this.UserSecurity.ID).Select(g => g.ID.ToString()).ToArray();
            }

            return this.Groups ?? new string[0];
        }

        public override string ToString()
        {
            return this.UserSecurity?.Name ?? string.Empty;
        }
    }

    [Serializable]
    public class UserAccountEntity : ICloneable
    {
        /// <summary>The user's overrides of entry settings, serialized.</summary>
        public string ConnectionOverrides { get; set; }

        public DateTime? CreationDate { get; set; }

        public string Email { get; set; }

        public string FullName { get; set; }

        public bool HasPrivateVault { get; set; }

        public Guid ID { get; set; }

        public bool IsChangePasswordAllowed { get; set; } = true;

        public DateTime? ModifiedDate { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [Serializable]
    public class UserProfileEntity : ICloneable
    {
        public DateTime? CreationDate { get; set; }

        public string FirstName { get; set; }

        public Guid ID { get; set; }

        public string LastName { get; set; }

        public string Phone { get; set; }

        public Guid UserID { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>The rights of a user or a role.</summary>
    [Serializable]
    public class UserSecurityEntity : ICloneable
    {
        public bool CanAdd { get; set; }

        public bool CanDelete { get; set; }

        public bool CanEdit { get; set; }

        /// <summary>The <c>CustomSecurity</c> settings, serialized as XML.</summary>
        public string CustomSecurity { get; set; }

        public bool HasAccessLauncher { get; set; } = true;

        public bool HasAccessRDM { get; set; } = true;

        public bool HasAccessWeb { get; set; } = true;

        public bool HasAccessWebLogin { get; set; } = true;

        public Guid ID { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsEnabled { get; set; } = true;

        public string LoginEmail { get; set; }

        public string Name { get; set; }

        /// <summary>The vaults the user or role has access to.</summary>
        public Repository[] Repositories { get; set; }

        public object Clone()
        {
            var clone = (UserSecurityEntity)this.MemberwiseClone();
            clone.Repositories = (Repository[])this.Repositories?.Clone();
            return clone;
        }

        /// <summary>The custom security read from <see cref="CustomSecurity"/>; default settings when there is none.</summary>
        public CustomSecurity GetCustomSecurityObject()
        {
            if (!string.IsNullOrEmpty(this.CustomSecurity))
            {
                var loaded = SerializationManager.LoadObjectFromString<CustomSecurity>(this.CustomSecurity);
                if (loaded != null)
                {
                    return loaded;
                }
            }

            return new CustomSecurity(this.IsAdministrator);
        }

        public Repository[] GetRepositories()
        {
            return this.Repositories ?? new Repository[0];
        }

        public void SaveRepositories(Repository[] repositories)
        {
            this.Repositories = repositories ?? new Repository[0];
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
