/*
 * Maps a hub vault to and from the asset model's repository types, and can also project it as an
 * AssetFolder. The constructors copy fields from an AssetRepository or an AssetRepositorySummary.
 * ToAssetRepository either builds a new repository or overwrites an existing one, and
 * ToAssetFolder builds a folder that uses the folder key set instead of the vault key set.
 */
using System;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities
{
    public class HubVault
    {
        public HubVault()
        { }

        /// <summary>
        /// A null repository is tolerated. The method returns early and leaves every property at
        /// its default: an empty Guid, null strings and a zero Type.
        /// </summary>
        public HubVault(AssetRepository assetRepository)
        {
            if (assetRepository == null)
                return;

            ID = assetRepository.ID;
            Name = assetRepository.Name;
            Type = assetRepository.RepositoryTypeID;
            Description = assetRepository.Description;
            VaultSecurityRightKeys = assetRepository.SecurityRightKeys;
        }

        /// <summary>
        /// Copies the same five fields as the AssetRepository constructor, taken from the summary
        /// form.
        /// </summary>
        public HubVault(AssetRepositorySummary assetRepositorySummary)
        {
            if (assetRepositorySummary == null)
                return;

            ID = assetRepositorySummary.ID;
            Name = assetRepositorySummary.Name;
            Type = assetRepositorySummary.RepositoryTypeID;
            Description = assetRepositorySummary.Description;
            VaultSecurityRightKeys = assetRepositorySummary.SecurityRightKeys;
        }

        public string Description { get; set; }
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string[] VaultSecurityRightKeys { get; set; }
        /// <summary>
        /// No constructor sets this. Only ToAssetFolder reads it, so it stays null unless a caller
        /// assigns it.
        /// </summary>
        public string[] FolderSecurityRightKeys { get; set; }
        public AssetRepositoryType Type { get; set; }

        /// <summary>
        /// Builds a fresh repository, including ID, from the current property values.
        /// </summary>
        public AssetRepository ToAssetRepository()
        {
            AssetRepository assetRepository = new AssetRepository();
            assetRepository.ID = ID;
            assetRepository.Name = Name;
            assetRepository.Description = Description;
            assetRepository.RepositoryTypeID = Type;
            assetRepository.SecurityRightKeys = VaultSecurityRightKeys;

            return assetRepository;
        }

        /// <summary>
        /// Updates the given repository in place and returns that same instance. ID is not copied,
        /// so the target keeps its own identity. A null argument throws NullReferenceException.
        /// </summary>
        public AssetRepository ToAssetRepository(AssetRepository assetRepositoryToUpdate)
        {
            assetRepositoryToUpdate.Name = Name;
            assetRepositoryToUpdate.Description = Description;
            assetRepositoryToUpdate.SecurityRightKeys = VaultSecurityRightKeys;
            assetRepositoryToUpdate.RepositoryTypeID = Type;

            return assetRepositoryToUpdate;
        }

        /// <summary>
        /// Uses FolderSecurityRightKeys, not the vault keys, and does not carry Type.
        /// </summary>
        public AssetFolder ToAssetFolder()
        {
            return new AssetFolder
            {
                ID = ID,
                Name = Name,
                Description = Description,
                SecurityRightKeys = FolderSecurityRightKeys
            };
        }
    }
}
