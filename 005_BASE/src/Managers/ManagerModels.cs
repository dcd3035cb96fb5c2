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
        ForceOverride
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
