/*
 * Gives the core a read view of the application options: which entry fields the quick filter
 * searches, how the filter compares and how many items it keeps, the offline cache engine and its
 * security, logging and debug levels, notification lead times and the default actions for group
 * and credential entries. Only four members can also be set through it: the favourites-only filter
 * flag, the offline password, the offline security and the offline access prompt. Every other
 * member is read-only here.
 */
using System.Collections.Generic;
using System.Security;
using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The application options as the core reads them through the option service (the Option class of the option
    /// manager implements it): filter, offline, log, notification and default action settings.
    /// </summary>
    public interface IOption
    {
        bool AutomaticallyOpenFileLocationAfterSessionRecording { get; }

        bool CaseSensitiveFilter { get; }

        CredentialEntryAction DefaultCredentialEntryAction { get; }

        GroupEntryAction DefaultGroupEntryAction { get; }

        List<string> DeleteOnStartUp { get; }

        bool DisableHttpLinker { get; }

        bool DisableHttpLinkerPrivateVault { get; }

        bool DisableOfflineMultiThread { get; }

        bool DisableStackTrace { get; }

        bool EnableOfflineReadWriteLocks { get; }

        bool FilterIgnoreDiacriticalMarks { get; }

        int FilterMaxItem { get; }

        NavigationFilterMode FilterMode { get; }

        bool IncludeAddressInFilter { get; }

        bool IncludeAlternateHostInFilter { get; }

        bool IncludeCellInFilter { get; }

        bool IncludeCityInFilter { get; }

        bool IncludeCompanyInFilter { get; }

        bool IncludeContactNameInFilter { get; }

        bool IncludeContactReferenceInFilter { get; }

        bool IncludeContactsInFilter { get; }

        bool IncludeCountryInFilter { get; }

        bool IncludeCredentialsInFilter { get; }

        bool IncludeCustomerNumberInFilter { get; }

        bool IncludeDataEntryInFilter { get; }

        bool IncludeDescriptionInFilter { get; }

        bool IncludeDocumentsInFilter { get; }

        bool IncludeDomainInFilter { get; }

        bool IncludeEmailInFilter { get; }

        bool IncludeFaxInFilter { get; }

        bool IncludeGroupContentInFilter { get; }

        bool IncludeGroupInFilter { get; }

        bool IncludeHostInFilter { get; }

        bool IncludeInformationDomainInFilter { get; }

        bool IncludeInformationIPInFilter { get; }

        bool IncludeInformationNotesInFilter { get; }

        bool IncludeInformationSiteInFilter { get; }

        bool IncludeKeywordInFilter { get; }

        /// <summary>
        /// The one filter flag with a setter, so a caller can turn favourites-only filtering on or
        /// off through this interface.
        /// </summary>
        bool IncludeOnlyFavoriteOnlyInFilter { get; set; }

        bool IncludePhoneInFilter { get; }

        bool IncludeSerialInFilter { get; }

        bool IncludeServiceTagInFilter { get; }

        bool IncludeSessionToolsInFilter { get; }

        bool IncludeSessionsInFilter { get; }

        bool IncludeShortcutsInFilter { get; }

        bool IncludeStateInFilter { get; }

        bool IncludeSubConnectionsInFilter { get; }

        bool IncludeSyncInFilter { get; }

        bool IncludeTypeInFilter { get; }

        bool IncludeUrlInFilter { get; }

        bool IncludeUserNameInFilter { get; }

        bool IncludeVPNInFilter { get; }

        bool IncludeWorkPhoneInFilter { get; }

        bool IncludeZipCodeInFilter { get; }

        LocalLogRecordType LocalLogRecord { get; }

        LogConnectionType LogConnection { get; }

        int MRUMaxItem { get; }

        int NotificationExpiringSoftwareRenewalDays { get; }

        int NotificationExpiringWarrantyDays { get; }

        OfflineEngineType OfflineEngineType { get; }

        /// <summary>
        /// Held as a SecureString, so the offline password is not kept as a plain managed string.
        /// It can be replaced through this interface.
        /// </summary>
        SecureString OfflinePassword { get; set; }

        /// <summary>
        /// Settable alongside the offline password and the prompt, so the offline setup can be
        /// changed from the core.
        /// </summary>
        OfflineSecurity OfflineSecurity { get; set; }

        bool PromptForCredentialsOnEmptyPrivateVaultSearchResult { get; }

        /// <summary>
        /// Settable, so a caller can turn off the prompt for offline access once it has been
        /// answered.
        /// </summary>
        bool PromptForOfflineAccess { get; set; }

        bool SearchForSimilarCredentialsOnEmptyPrivateVaultSearchResult { get; }

        OptionVariable[] VariablesArray { get; }

        /// <summary>
        /// Takes a level and answers for that one level, unlike the flags above, which are plain
        /// values.
        /// </summary>
        bool IsDebugLevel(DebugLevel level);
    }
}
