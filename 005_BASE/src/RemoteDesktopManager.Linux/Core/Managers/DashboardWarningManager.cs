/*
 * Tracks which dashboard warnings are hidden, using two stores. A static in-memory list holds
 * warnings hidden only while the process runs, and the option extension's HiddenWarnings holds
 * warnings hidden persistently. Warnings are identified by string ids, and the Prefix constants
 * let RestoreWarning clear whole families of ids from both stores at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class DashboardWarningManager
    {
        /// <summary>
        /// Stays null until the first temporary hide, and every reader allows for that with ?.
        /// </summary>
        private static List<string> hiddenWarnings;

        /// <summary>
        /// Returns a copy of the temporary ids only; persisted hidden warnings are not included.
        /// </summary>
        public static string[] HiddenWarnigns => hiddenWarnings?.ToArray() ?? new string[0];

        public static void AddHiddenWarning(string warningId)
        {
            if (string.IsNullOrWhiteSpace(warningId))
            {
                return;
            }

            // This hide goes straight to the option extension, so it is persisted and never enters
            // the in-memory list.
            OptionManager.OptionExtension.AddHiddenWarning(warningId);
        }

        public static void AddTemporaryHiddenWarning(string warningId)
        {
            if (hiddenWarnings == null) hiddenWarnings = new List<string>();

            if (string.IsNullOrWhiteSpace(warningId))
            {
                return;
            }
            // Duplicates are not checked, so the same id may be added more than once.
            hiddenWarnings.Add(warningId);
        }

        /// <summary>
        /// Restore warning identified by prefix which was hidden using AddHiddenWarning
        /// </summary>
        public static void RestoreWarning(string idPrefix)
        {
            if (string.IsNullOrWhiteSpace(idPrefix))
            {
                return;
            }

            hiddenWarnings?.RemoveAll(x => x.StartsWith(idPrefix));

            foreach (string warn in OptionManager.OptionExtension.HiddenWarnings.Where(x => x.StartsWith(idPrefix)))
            {
                OptionManager.OptionExtension.RemoveHiddenWarning(warn);
            }

            // After each matching id is removed one by one, the stored array is also reassigned
            // without any id starting with the prefix.
            OptionManager.OptionExtension.HiddenWarnings = OptionManager.OptionExtension.HiddenWarnings.Where(x => !x.StartsWith(idPrefix)).ToArray();
        }


        public static bool WarningIsHidden(string warningId)
        {
            if (string.IsNullOrWhiteSpace(warningId))
            {
                return false;
            }

            // Requires an exact id match, unlike RestoreWarning's prefix match.
            bool isTempHidden = hiddenWarnings?.Contains(warningId) ?? false;
            return isTempHidden || OptionManager.OptionExtension.HiddenWarnings.Contains(warningId);
        }

        public const string Prefix_Http_Warning = "HttpWarning";
        public const string Prefix_License_Warning = "LicensesWarning";
        public const string Prefix_Licenses_Expired = "LicensesExpired";
        public const string Prefix_Licenses_Expiring = "LicensesExpiring";
    }
}
