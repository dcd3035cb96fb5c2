/*
 * Wraps an asset user for the hub security layer. It is built either from an AssetUserID (ID and
 * display name) or from an AssetUser (which also supplies the administrator flag and roles), and
 * ToAssetUserId converts it back. SecurityRights is left out of JSON and is set elsewhere; the
 * security override classes read its rights lists.
 */
using System;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Security.RoleModels;
using Newtonsoft.Json;

namespace Daldevel.Hub.Interoperability.Entities
{
    public class HubUser
    {
        /// <summary>
        /// Leaves IsAdministrator false and Roles null.
        /// </summary>
        public HubUser(AssetUserID assetUserId)
        {
            ID = assetUserId.ID;
            DisplayName = assetUserId.DisplayName;
        }
        public HubUser(AssetUser assetUser)
        {
            ID = assetUser.ID;
            DisplayName = assetUser.DisplayName;
            IsAdministrator = assetUser.IsAdministrator;
            Roles = assetUser.Roles;
        }

        #region Properties
        public string DisplayName { get; set; }
        public Guid ID { get; set; }
        public bool IsAdministrator { get; set; }
        /// <summary>
        /// Neither constructor assigns this, so it stays 0 unless a caller sets it.
        /// </summary>
        public int RoleCount { get; set; }
        public AssetRoleID[] Roles { get; set; }
        [JsonIgnore]
        public CustomRole SecurityRights { get; set; }
        #endregion

        /// <summary>
        /// Only ID and display name survive the conversion; the administrator flag, roles and
        /// rights are dropped.
        /// </summary>
        public AssetUserID ToAssetUserId()
        {
            return new AssetUserID
            {
                DisplayName = this.DisplayName,
                ID = this.ID
            };
        }
    }
}
