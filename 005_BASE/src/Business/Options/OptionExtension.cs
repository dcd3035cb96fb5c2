/*
 * Holds the options that change while the application runs, saved as XML, where the public
 * read-write properties are written and the private counter and IsSaveStatesDisabled are not. The
 * hidden-warning and LastPass token helpers keep their collections free of duplicates.
 * DisableSaveStates and EnableSaveStates form a nesting counter, so callers must pair each disable
 * with an enable for saving to resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// The options that change while the application runs (filters, prompts, hidden warnings, ...), saved in a
    /// separate file next to the options (see <see cref="Managers.OptionManager.SaveOptionExtension"/>).
    /// </summary>
    public class OptionExtension
    {
        /// <summary>
        /// Nesting depth of DisableSaveStates calls: after two disables, saving resumes only after
        /// two enables.
        /// </summary>
        private int saveStatesDisabled;

        public string ConnectionLocalOverrides { get; set; } = string.Empty;

        public List<string> Filters { get; set; } = new List<string>();

        public bool FrmViewPasswordMaskPassword { get; set; } = true;

        /// <summary>
        /// Kept as an array, so the add and remove helpers build a new array each time instead of
        /// changing it in place.
        /// </summary>
        public string[] HiddenWarnings { get; set; } = new string[0];

        /// <summary>The key the browser extensions must send to the HTTP linker; made on first use.</summary>
        public string HttpBrowserLinkerApplicationKey { get; set; } = Guid.NewGuid().ToString("N");

        public List<IgnoredSystemMessageInfo> IgnoredSystemMessageList { get; set; } = new List<IgnoredSystemMessageInfo>();

        /// <summary>True while the tree states must not be saved (a data source loads).</summary>
        [XmlIgnore]
        public bool IsSaveStatesDisabled => saveStatesDisabled > 0;

        public string KeeperEncryptedConfiguration { get; set; } = string.Empty;

        public MruTextList LastClosePromptMru { get; set; } = new MruTextList();

        public List<LastPassTrustDeviceToken> LastPassTrustDeviceTokens { get; set; } = new List<LastPassTrustDeviceToken>();

        public MruTextList LastOpenPromptMru { get; set; } = new MruTextList();

        public string MarkdownDefaultEmbeddedLanguage { get; set; } = string.Empty;

        public List<OpenedNodeList> OpenedNodeListByDataSource { get; set; } = new List<OpenedNodeList>();

        public HostValue SelectHostByOptionMac { get; set; }

        public List<Guid> UserFavorites { get; set; } = new List<Guid>();

        public void AddHiddenWarning(string warningId)
        {
            // Empty ids and ids already present (ordinal, case-sensitive comparison) are ignored,
            // and a null array counts as empty.
            if (string.IsNullOrEmpty(warningId) || (HiddenWarnings ?? new string[0]).Contains(warningId))
            {
                return;
            }

            HiddenWarnings = (HiddenWarnings ?? new string[0]).Concat(new[] { warningId }).ToArray();
        }

        public void AddLastPassTrustDeviceToken(string username, string token)
        {
            // One token per account: any earlier token for the same name, compared ignoring case,
            // is dropped before the new one is added, so "Admin" replaces "admin".
            LastPassTrustDeviceTokens.RemoveAll(t => string.Equals(t.UserName, username, StringComparison.OrdinalIgnoreCase));
            LastPassTrustDeviceTokens.Add(new LastPassTrustDeviceToken { UserName = username ?? string.Empty, Token = token ?? string.Empty });
        }

        public void DisableSaveStates()
        {
            saveStatesDisabled++;
        }

        public void EnableSaveStates()
        {
            // Extra enables are ignored, so the counter never goes below zero.
            if (saveStatesDisabled > 0)
            {
                saveStatesDisabled--;
            }
        }

        public string GetLastPassTwoFactorTrustToken(string username)
        {
            // Null when no token is stored for that name.
            return LastPassTrustDeviceTokens.FirstOrDefault(t => string.Equals(t.UserName, username, StringComparison.OrdinalIgnoreCase))?.Token;
        }

        public void RemoveHiddenWarning(string warningId)
        {
            // Drops every copy of the id using ordinal comparison, and a null array becomes empty.
            HiddenWarnings = (HiddenWarnings ?? new string[0]).Where(w => w != warningId).ToArray();
        }
    }
}
