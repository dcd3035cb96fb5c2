/*
 * Data transfer types that the Hub API sends and receives as JSON, with the enums their fields
 * use. Most are plain property bags. AssetEntry and AssetHandbookPage can also make a copy for
 * sending, and several collections start as empty arrays, so newly built objects carry no null
 * lists. Inheritance links summaries to full objects: AssetEntry extends AssetEntrySummary,
 * AssetElementSummary adds a folder flag, and AssetElementSecurity and AssetDataSourceSecurity
 * extend AssetRepositorySecurity.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Daldevel.Hub.Interoperability.Common
{
    public enum AssetCredentialsSource
    {
        /// <summary>
        /// Several names share a value: Credential equals Inline (0), Referenced and HubEntry equal
        /// Entry (1), and InheritsFromEntry equals InheritedAssetEntry (2). Comparisons cannot tell
        /// aliases apart, and converting the value back to a name may give any one of them.
        /// </summary>
        Inline = 0,
        Credential = Inline,
        Entry = 1,
        Referenced = Entry,
        HubEntry = Entry,
        InheritedAssetEntry = 2,
        InheritsFromEntry = InheritedAssetEntry
    }

    /// <summary>
    /// The values run from weakest to strongest. PasswordQualityHelper only returns VeryWeak
    /// through VeryStrong and never returns Always (0).
    /// </summary>
    public enum PasswordQualityEstimator
    {
        Always = 0,
        VeryWeak = 1,
        Weak = 2,
        Fair = 3,
        Strong = 4,
        VeryStrong = 5
    }

    public enum PasswordTemplateSelectionEnum
    {
        Default = 0,
        None = 1,
        SpecificTemplate = 2
    }

    public enum PasswordTemplateEnforcementEnum
    {
        Default = 0,
        None = 1,
        Warn = 2,
        Enforce = 3
    }

    public enum AssetRepositoryType
    {
        Default = 0,
        UserVault = 1
    }

    public enum SecurityRoleOverride
    {
        Default = 0,
        Inherit = 1,
        Override = 2
    }

    public class AssetPasswordTemplateSummary
    {
        public Guid ID { get; set; }

        public string Name { get; set; }
    }

    public class AssetCredentials
    {
        public AssetCredentialsSource Source { get; set; }

        public string Username { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// This is nullable so an unknown quality can be left out. RestClient serializes with null
        /// values ignored, so a null here is not sent at all.
        /// </summary>
        public PasswordQualityEstimator? PasswordQuality { get; set; }

        public AssetEntrySummary SourceEntry { get; set; }

        public AssetPasswordTemplateSummary PasswordTemplate { get; set; }

        public PasswordTemplateSelectionEnum PasswordTemplateSelection { get; set; }

        public PasswordTemplateEnforcementEnum PasswordTemplateEnforcement { get; set; }
    }

    public class AssetEntrySummary
    {
        public Guid ID { get; set; }

        public Guid? ParentFolderID { get; set; }

        public string EntryDefinitionKey { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string[] Tags { get; set; }
    }

    public class AssetDocument
    {
        public string Filename { get; set; }

        public string MediaType { get; set; }

        public byte[] Content { get; set; }
    }

    public class AssetEntry : AssetEntrySummary, ICloneableForSerialization
    {
        /// <summary>
        /// Credentials and Properties start as an empty object and an empty array, so code reading
        /// a newly built entry needs no null check. A JSON reply that carries an explicit null
        /// still replaces them.
        /// </summary>
        public AssetCredentials Credentials { get; set; } = new AssetCredentials();

        public AssetProperty[] Properties { get; set; } = new AssetProperty[0];

        public string[] SecurityRightKeys { get; set; }

        public AssetDocument DocumentWithContent { get; set; }

        /// <summary>
        /// JsonIgnore keeps this computed flag out of the JSON in both directions. It is true
        /// whenever DocumentWithContent is set.
        /// </summary>
        [JsonIgnore]
        public bool HasDocument => DocumentWithContent != null;

        /// <summary>
        /// Copy to send to the server: the document content travels apart, and immutable members are left out on request.
        /// </summary>
        public AssetEntry CloneForSerialization(bool ignoreImmutableProperties)
        {
            // The copy shares references with this entry: Credentials and the Tags and
            // SecurityRightKeys arrays are the same objects, so changing them through the clone
            // changes the original. Properties becomes a new array without its null slots, but its
            // elements are shared, and a null Properties stays null. DocumentWithContent is not
            // copied, so HasDocument is false on the clone.
            var clone = new AssetEntry
            {
                ParentFolderID = ParentFolderID,
                EntryDefinitionKey = EntryDefinitionKey,
                Name = Name,
                Description = Description,
                Tags = Tags,
                Credentials = Credentials,
                Properties = Properties?.Where(p => p != null).ToArray(),
                SecurityRightKeys = SecurityRightKeys
            };

            // When immutable members are to be ignored, the ID is not copied and the clone keeps
            // Guid.Empty.
            if (!ignoreImmutableProperties)
            {
                clone.ID = ID;
            }

            return clone;
        }

        /// <summary>
        /// The explicit implementation serves callers that hold only the interface; it forwards to
        /// the typed method above.
        /// </summary>
        object ICloneableForSerialization.CloneForSerialization(bool ignoreImmutableProperties)
        {
            return CloneForSerialization(ignoreImmutableProperties);
        }
    }

    public class AssetCredentialsResolved
    {
        public string Username { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }
    }

    public class AssetUserID
    {
        public Guid ID { get; set; }

        public string DisplayName { get; set; }
    }

    public class AssetRoleID
    {
        public Guid ID { get; set; }

        public string Name { get; set; }
    }

    public class AssetUser : AssetUserID
    {
        public bool IsAdministrator { get; set; }

        /// <summary>
        /// Roles starts as an empty array, so a user with no roles still has a list to iterate.
        /// </summary>
        public AssetRoleID[] Roles { get; set; } = new AssetRoleID[0];
    }

    public class AssetUserAccount
    {
        public AssetUser User { get; set; }
    }

    public class AssetLogin
    {
    }

    public class AssetLoginTokens
    {
        public AssetUserAccount UserAccount { get; set; }

        public string EncryptedCompanyKey { get; set; }
    }

    public class AssetServerInformation
    {
        public string Version { get; set; }
    }

    public class AssetRepositorySummary
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public AssetRepositoryType RepositoryTypeID { get; set; }

        public string[] SecurityRightKeys { get; set; }
    }

    public class AssetRepository : AssetRepositorySummary
    {
    }

    public class AssetFolder
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string[] SecurityRightKeys { get; set; }
    }

    public class AssetElementSummary : AssetEntrySummary
    {
        public bool IsFolder { get; set; }
    }

    public class AssetPermission
    {
        public string SecurityRightKey { get; set; }

        /// <summary>
        /// Roles and Users start as empty arrays, so a permission with nobody in it needs no null
        /// check.
        /// </summary>
        public AssetRoleID[] Roles { get; set; } = new AssetRoleID[0];

        public AssetUserID[] Users { get; set; } = new AssetUserID[0];

        public SecurityRoleOverride SecurityOverride { get; set; }
    }

    public class AssetRepositorySecurity
    {
        public AssetRepositorySecurity()
        {
        }

        /// <summary>
        /// The given array is stored as is. Passing null replaces the empty default with null.
        /// </summary>
        public AssetRepositorySecurity(AssetPermission[] permissions)
        {
            Permissions = permissions;
        }

        public AssetPermission[] Permissions { get; set; } = new AssetPermission[0];

        public string[] SecurityRightKeys { get; set; }
    }

    /// <summary>
    /// This adds one SecurityOverride for the element as a whole, besides the one that each
    /// AssetPermission carries.
    /// </summary>
    public class AssetElementSecurity : AssetRepositorySecurity
    {
        public AssetElementSecurity()
        {
        }

        public AssetElementSecurity(AssetPermission[] permissions) : base(permissions)
        {
        }

        public SecurityRoleOverride SecurityOverride { get; set; }
    }

    public class AssetDataSource
    {
        public Guid ID { get; set; }

        public string Name { get; set; }
    }

    public class AssetDataSourceSecurity : AssetRepositorySecurity
    {
    }

    public class AssetHandbookPageSummary
    {
        public Guid ID { get; set; }

        public string Title { get; set; }
    }

    public class AssetHandbookPage : AssetHandbookPageSummary
    {
        public string Content { get; set; }

        public AssetHandbookPage CloneForSerialization(bool ignoreImmutableProperties)
        {
            // Unlike AssetEntry, this sets the ID to Guid.Empty explicitly when immutable members
            // are ignored. The class does not implement ICloneableForSerialization, so code that
            // works through that interface does not reach this method.
            return new AssetHandbookPage { ID = ignoreImmutableProperties ? Guid.Empty : ID, Title = Title, Content = Content };
        }
    }

    public class AssetHandbookFile
    {
        public Guid ID { get; set; }

        public string Filename { get; set; }

        public int Size { get; set; }
    }

    public class HandbookFileDownload
    {
        public string Filename { get; set; }

        public string MediaType { get; set; }

        public byte[] Content { get; set; }
    }
}
