using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>What a password that does not meet the complexity leads to.</summary>
    public enum PasswordComplexityValidation
    {
        Valid,
        AskOverride,
        ForceOverride,

        // The rule is inherited: the password is checked when the entry is opened.
        CheckOnConnection,
    }

    /// <summary>The kind of page a new handbook starts with.</summary>
    public enum HandbookTemplateType
    {
        Default,
        Empty
    }

    /// <summary>A handbook page kept as a template for new handbooks.</summary>
    public class HandbookTemplate
    {
        public string Data { get; set; } = string.Empty;

        public Guid ID { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = string.Empty;

        public int SortPriority { get; set; }
    }

    /// <summary>The entry security settings under their former name.</summary>
    public class SecurityConnection : ConnectionSecurity
    {
    }

    /// <summary>
    /// The restrictions set by the organisation's policy (none by default on Linux: there is no group policy store).
    /// </summary>
    public class PolicyInformation
    {
        public bool DisableDragAndDrop { get; set; }

        public bool DisableImportInPrivateVault { get; set; }

        public bool DisableMyPersonalCredentials { get; set; }

        public bool DisableRegisterProduct { get; set; }

        public bool DisableRevealPassword { get; set; }

        public bool EnableMergeCredentialListWithSessions { get; set; }

        public bool EnableMergeSessionToolListWithSessions { get; set; }

        /// <summary>The offline modes allowed (every mode by default).</summary>
        public OfflineMode OfflineMode { get; set; } = (OfflineMode)7;
    }
}

namespace Daldevel.RemoteDesktopManager.Managers
{
    using System.Collections.Generic;
    using System.Linq;
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>Why a user is checked for access (the client, the web client, sign-in, ...).</summary>
    public enum UserHasAccessMode
    {
        WindowsClient,
        WebClient,
        Login,
        WebLogin,
        Launcher,
        SecondChance
    }

    /// <summary>Whether entries may be edited: the entries that may not, and whether all could be seen.</summary>
    public class CanEditResult
    {
        public CanEditResult(IEnumerable<Connection> failedConnections, bool canAccess)
        {
            FailedConnections = failedConnections?.ToArray() ?? new Connection[0];
            CanAccess = canAccess;
        }

        /// <summary>Every entry could be seen.</summary>
        public bool CanAccess { get; }

        public Connection[] FailedConnections { get; }

        /// <summary>Every entry may be edited.</summary>
        public bool Result => CanAccess && FailedConnections.Length == 0;
    }

    /// <summary>Where a permission comes from when an entry inherits it: who has it and which folder sets it.</summary>
    public partial class InheritedRoleInfo
    {
        public static readonly InheritedRoleInfo Empty = new InheritedRoleInfo(string.Empty, string.Empty);

        public InheritedRoleInfo(SecurityRoleOverride roleOverride, string source)
            : this(LocalizationManager.GetEnumText(roleOverride), source)
        {
            Override = roleOverride;
        }

        public InheritedRoleInfo(string roles, string source)
        {
            Roles = roles ?? string.Empty;
            Source = source ?? string.Empty;
            Override = SecurityRoleOverride.Role;
        }

        public SecurityRoleOverride Override { get; }

        /// <summary>Who has the permission (roles, or the text of the override).</summary>
        public string Roles { get; }

        /// <summary>The folder the permission is inherited from (empty: the entry itself).</summary>
        public string Source { get; }

        public bool IsEmpty => string.IsNullOrEmpty(Roles) && string.IsNullOrEmpty(Source);

        public override string ToString()
        {
            return string.IsNullOrEmpty(Source) ? Roles : Roles + " (" + Source + ")";
        }
    }

    /// <summary>The state of a browser extension of the web login.</summary>
    public enum ExtensionStatus
    {
        NotInstalled,
        Installed,
        UpdateAvailable
    }

    /// <summary>A custom image of the entries, from an SVG file of the custom images folder.</summary>
    public class CustomImageSet
    {
        public string ImageMD5 { get; set; } = string.Empty;

        public string ImageName { get; set; } = string.Empty;

        public string SvgImagePath { get; set; } = string.Empty;

        public override string ToString()
        {
            return ImageName;
        }
    }

    /// <summary>The key sizes offered for a new certificate.</summary>
    public enum CertificateKeySize
    {
        Bit384,
        Bit512,
        Bit1024,
        Bit2048,
        Bit8192,
        Bit16384
    }

    /// <summary>A kind of criterion of the search through all vaults.</summary>
    public abstract class MultiVaultSearchDescriptor
    {
        protected MultiVaultSearchDescriptor(SearchItemType searchItemType, string name)
        {
            SearchItemType = searchItemType;
            Name = name;
        }

        public string Name { get; }

        public SearchItemType SearchItemType { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class SearchMultiVaultNameDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultNameDescriptor() : base(SearchItemType.Name, "Name")
        {
        }
    }

    public class SearchMultiVaultConnectionTypeDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultConnectionTypeDescriptor() : base(SearchItemType.ConnectionType, "Type")
        {
        }
    }

    public class SearchMultiVaultCreationDateDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultCreationDateDescriptor() : base(SearchItemType.CreationDate, "Creation date")
        {
        }
    }

    public class SearchMultiVaultLastUpdateDateDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultLastUpdateDateDescriptor() : base(SearchItemType.LastUpdateDate, "Last update date")
        {
        }
    }

    public class SearchMultiVaultGroupDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultGroupDescriptor() : base(SearchItemType.Group, "Folder")
        {
        }
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The root entry's settings under their former name.</summary>
    public class RootConnection : DataSourceSettings
    {
    }
}
