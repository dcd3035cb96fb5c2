/*
 * Checks whether a password meets complexity rules and works out which rules apply to a
 * connection. Rules come either as a PasswordComplexity with five minimum counts or as a
 * PasswordConfiguration template, and templates are looked up by ID in the data source settings.
 * Complexity IDs use the sentinel strings "<<Inherited>>", "<<Custom>>" and "<<None>>", which the
 * Is... predicates classify. ResolvePasswordComplexity turns a sentinel into concrete rules by
 * reading the connection's custom minimums or by walking its inherited groups, and the Check
 * methods compare counted character classes against those minimums. Usage and pwned-check settings
 * go through the same group walk and fall back to the data source settings.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PasswordComplexityManager
    {
        /// <summary>
        /// Counts the password's character classes and requires each count to reach the matching
        /// minimum. For example, with minimums of length 8, lower 1, upper 1, numeric 1 and symbol
        /// 2, a password counted as length 10, lower 5, upper 2, numeric 2, symbol 1 fails on the
        /// symbol count alone.
        /// </summary>
        public static bool CheckPasswordComplexity(string password, PasswordComplexity passwordComplexity)
        {
            // An empty or null password is reported as passing; there is nothing to count.
            if (string.IsNullOrEmpty(password))
            {
                return true;
            }

            // The forbidden-password check runs before the null-rules check, so a forbidden
            // password is rejected even when no rules are given.
            if (PasswordQualityHelper.IsForbiddenPassword(password))
            {
                return false;
            }

            // With no rules, any non-empty password that is not forbidden passes.
            if (passwordComplexity == null)
            {
                return true;
            }

            int totalLength;
            int lowerCase;
            int upperCase;
            int numeric;
            int symbol;
            global::Daldevel.Server.Managers.PasswordValidationManager.SetPasswordComplexityCounts(password,
                out totalLength, out lowerCase, out upperCase,
                out numeric, out symbol);

            return totalLength >= passwordComplexity.MinimumLengthCount &&
                   lowerCase >= passwordComplexity.MinimumLowerCaseCount &&
                   upperCase >= passwordComplexity.MinimumUpperCaseCount &&
                   numeric >= passwordComplexity.MinimumNumericCount && !(symbol < passwordComplexity.MinimumSymbolCount);
        }

        /// <summary>
        /// Template counterpart of CheckPasswordComplexity: it checks every minimum the template
        /// holds, including high ANSI, minus, space, underline, bracket and custom-character
        /// counts. It reads the Min values directly and ignores the template's Include flags.
        /// </summary>
        public static bool CheckPasswordComplexityFromTemplate(string password, PasswordConfiguration passwordTemplate)
        {
            if (string.IsNullOrEmpty(password))
            {
                return true;
            }

            if (PasswordQualityHelper.IsForbiddenPassword(password))
            {
                return false;
            }

            if (passwordTemplate == null)
            {
                return true;
            }

            int totalLength;
            int lowerCase;
            int upperCase;
            int numeric;
            int symbol;
            int highAnsi;
            int minus;
            int space;
            int underline;
            int brackets;
            int customCharacters;
            int excludedCharacters;
            // The template's custom and excluded character sets are passed in so the counts for
            // those two groups are measured against them.
            global::Daldevel.Server.Managers.PasswordValidationManager.SetPasswordComplexityCountsFromPasswordTemplate(password, passwordTemplate.CustomCharacters, passwordTemplate.CustomExcludeCharacters,
                out totalLength, out lowerCase, out upperCase,
                out numeric, out symbol, out highAnsi, out minus, out space,
                out underline, out brackets, out customCharacters, out excludedCharacters);

            // Length is treated as a minimum, and a single excluded character is enough to fail
            // the check, whatever the other counts are.
            return totalLength >= passwordTemplate.Length
                   && lowerCase >= passwordTemplate.LowerCaseMin
                   && upperCase >= passwordTemplate.UpperCaseMin
                   && numeric >= passwordTemplate.DigitsMin
                   && symbol >= passwordTemplate.SpecialCharMin
                   && highAnsi >= passwordTemplate.HighAnsiMin
                   && minus >= passwordTemplate.MinusMin
                   && space >= passwordTemplate.SpaceMin
                   && underline >= passwordTemplate.UnderlineMin
                   && brackets >= passwordTemplate.BracketsMin
                   && customCharacters >= passwordTemplate.CustomCharactersMin
                   && excludedCharacters < 1;
        }

        /// <summary>
        /// Returns null when the data source has no default template ID or when no template carries
        /// that ID; otherwise the matching template's ToComplexity result.
        /// </summary>
        public static PasswordComplexity GetDefaultPasswordComplexity()
        {
            if (string.IsNullOrEmpty(DataSourceService.DataSourceSettings.DefaultPasswordTemplate))
            {
                return null;
            }
            var foundConfig = DataSourceService.DataSourceSettings.PasswordConfigurationTemplates.FirstOrDefault(x => x.ID == DataSourceService.DataSourceSettings.DefaultPasswordTemplate);
            if (foundConfig == null)
            {
                return null;
            }
            return foundConfig.ToComplexity();
        }

        /// <summary>
        /// Maps a complexity ID to rules. The inherited and custom sentinels produce placeholder
        /// objects that set only ID and Name, so they carry no real minimums until
        /// ResolvePasswordComplexity fills them. Any other non-empty ID except
        /// "&lt;&lt;None&gt;&gt;" is looked up as a template ID. Null, empty,
        /// "&lt;&lt;None&gt;&gt;" and unknown IDs all give null.
        /// </summary>
        public static PasswordComplexity GetPasswordComplexity(string id)
        {
            if (IsPasswordComplexityInherited(id))
            {
                return new PasswordComplexity { ID = "<<Inherited>>", Name = "<<Inherited>>"};
            }
            else if (IsPasswordComplexityCustom(id))
            {
                return new PasswordComplexity { ID = "<<Custom>>", Name = "<<Custom>>" };
            }
            else if (IsPasswordComplexityList(id))
            {
                var foundConfig = DataSourceService.DataSourceSettings.PasswordConfigurationTemplates.FirstOrDefault(x => x.ID == id);
                if (foundConfig == null)
                {
                    return null;
                }

                return foundConfig.ToComplexity();
            }

            return null;
        }

        /// <summary>
        /// Describes the rules that actually apply to the connection. resolveCustom is true here,
        /// so a custom setting shows the connection's own minimums rather than an empty
        /// placeholder.
        /// </summary>
        public static string GetPasswordComplexityRuleDetails(Connection connection)
        {
            if (string.IsNullOrEmpty(connection.Security.PasswordComplexityId))
            {
                return string.Empty;
            }

            var passwordComplexity = GetPasswordComplexity(connection.Security.PasswordComplexityId);
            passwordComplexity = ResolvePasswordComplexity(connection, passwordComplexity, connection.Security.ComplexityInheritedMode, true);

            return GetPasswordComplexityRuleDetailsString(passwordComplexity);
        }

        /// <summary>
        /// Builds one formatted line per minimum, joined with CRLF. The symbol line comes last and
        /// gets no trailing line break. Null rules give an empty string.
        /// </summary>
        public static string GetPasswordComplexityRuleDetailsString(PasswordComplexity passwordComplexity)
        {
            if (passwordComplexity == null)
            {
                return string.Empty;
            }

            var minLengthCount = string.Format(UIResources.lblMinimumLengthX,
                passwordComplexity.MinimumLengthCount);
            minLengthCount = !string.IsNullOrEmpty(minLengthCount) ? minLengthCount + "\r\n" : string.Empty;

            var minLowerCount = string.Format(UIResources.lblMinimumLowercaseCharactersX,
                passwordComplexity.MinimumLowerCaseCount);
            minLowerCount = !string.IsNullOrEmpty(minLowerCount) ? minLowerCount + "\r\n" : string.Empty;

            var minUpperCount = string.Format(UIResources.lblMinimumUppercaseCharactersX,
                passwordComplexity.MinimumUpperCaseCount);
            minUpperCount = !string.IsNullOrEmpty(minUpperCount) ? minUpperCount + "\r\n" : string.Empty;

            var minNumericCount = string.Format(UIResources.lblMinimumNumericCharactersX,
                passwordComplexity.MinimumNumericCount);
            minNumericCount = !string.IsNullOrEmpty(minNumericCount) ? minNumericCount + "\r\n" : string.Empty;

            var minSymbolCount = string.Format(UIResources.lblMinimumSymbolCharactersX,
                passwordComplexity.MinimumSymbolCount);
            minSymbolCount = !string.IsNullOrEmpty(minSymbolCount) ? minSymbolCount : string.Empty;

            return minLengthCount + minLowerCount + minUpperCount + minNumericCount + minSymbolCount;
        }

        /// <summary>
        /// Reports the measured character counts of the connection's current password rather than a
        /// pass or fail result. The password is taken from the resolved credential when there is
        /// one, otherwise from the host password.
        /// </summary>
        public static string GetPasswordComplexityValueDetails(Connection connection)
        {
            int totalLength, lowerCase, upperCase, numeric, symbol;

            // The PersonalConnectionID change below is made on the object returned by Clone, not
            // on the connection passed in.
            var currentConnection = connection.Clone(false, true);

            // For this fixed credential ID, variables in the search string are expanded, a
            // credential connection with that name is looked up, and its ID is set as the personal
            // connection before the credential is resolved.
            if (currentConnection.CredentialConnectionID == "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC")
            {
                var usernameResult = VariableManager.ReplaceVariables(currentConnection.CredentialPrivateVaultSearchString, currentConnection);

                var currentResult = PrivateConnectionService.FindConnectionIDByName(usernameResult, ConnectionType.Credential);
                currentConnection.PersonalConnectionID = currentResult.GetConnectionID(false);
            }

            string password;

            // A Hub2 entry takes its credential ID from its DataEntry and resolves it against the
            // DataEntry repository destination; all other types use the connection's own
            // credential ID.
            var isHub2 = currentConnection.ConnectionType == ConnectionType.Hub2;

            var credential = CredentialTypeManager.GetCredentialResolved(currentConnection, isHub2 ? currentConnection.DataEntry.CredentialConnectionID : currentConnection.CredentialConnectionID, isHub2 ? CredentialRepositoryDestination.DataEntry : CredentialRepositoryDestination.Default);

            if (credential != null)
            {
                password = credential.Password;
            }
            else
            {
                password = currentConnection.HostPassword;
            }

            global::Daldevel.Server.Managers.PasswordValidationManager.SetPasswordComplexityCounts(password, out totalLength, out lowerCase, out upperCase,
                out numeric, out symbol);

            var totalLengthString = string.Format(UIResources.lblPasswordLengthX,
                totalLength);

            var lowerCount = string.Format(UIResources.lblLowercaseCharacterCountX,
                lowerCase);

            var upperCount = string.Format(UIResources.lblUppercaseCharacterCountX,
                upperCase);

            var numericCount = string.Format(UIResources.lblNumericCharacterCountX,
                numeric);

            var symbolCount = string.Format(UIResources.lblSymbolCharacterCountX,
                symbol);

            return totalLengthString + "\r\n" + lowerCount + "\r\n" + upperCount + "\r\n" + numericCount + "\r\n" +
                   symbolCount;
        }

        public static bool IsPasswordComplexityCustom(string passwordComplexityID)
        {
            return passwordComplexityID == "<<Custom>>";
        }

        /// <summary>
        /// Only the exact empty string counts as default here; null does not.
        /// </summary>
        public static bool IsPasswordComplexityDefault(string passwordComplexityID)
        {
            return passwordComplexityID == string.Empty;
        }

        public static bool IsPasswordComplexityFromDataSource(string passwordComplexityID)
        {
            return passwordComplexityID != "<<Custom>>" &&
                   passwordComplexityID != "<<Inherited>>" &&
                   !IsPasswordComplexityList(passwordComplexityID) &&
                   passwordComplexityID != "<<None>>" &&
                   !string.IsNullOrEmpty(passwordComplexityID);
        }

        public static bool IsPasswordComplexityInherited(string passwordComplexityID)
        {
            return passwordComplexityID == "<<Inherited>>";
        }

        /// <summary>
        /// Any non-empty ID that is not one of the three sentinels is treated as a template ID,
        /// whether or not such a template exists.
        /// </summary>
        public static bool IsPasswordComplexityList(string passwordComplexityID)
        {
            return !IsPasswordComplexityInherited(passwordComplexityID) &&
                   !IsPasswordComplexityCustom(passwordComplexityID) &&
                   passwordComplexityID != "<<None>>" &&
                   !string.IsNullOrEmpty(passwordComplexityID);
        }

        /// <summary>
        /// Converts a generator template into complexity minimums. A character class the template
        /// does not include gets a minimum of 0 whatever its Min value, so IncludeDigits false with
        /// DigitsMin 2 gives MinimumNumericCount 0. The result has no ID set. Other generator modes
        /// give null.
        /// </summary>
        public static PasswordComplexity PasswordTemplateToDefaultComplexity(PasswordConfiguration template)
        {
            // Only generate complexity check for character mode and classic mode
            if (template.Mode !=PasswordGeneratorMode.CharacterMode && template.Mode != PasswordGeneratorMode.ClassicMode)
            {
                return null;
            }

            return new PasswordComplexity()
            {
                Name = template.Name,
                MinimumLengthCount = template.Length,
                MinimumLowerCaseCount = template.IncludeLowerCase ? template.LowerCaseMin : 0,
                MinimumUpperCaseCount = template.IncludeUpperCase ? template.UpperCaseMin : 0,
                MinimumNumericCount = template.IncludeDigits ? template.DigitsMin : 0,
                MinimumSymbolCount = template.IncludeSpecialChar ? template.SpecialCharMin: 0
            };
        }

        /// <summary>
        /// Walks the inherited groups in reverse of the order GetInheritedGroups returns them, and
        /// the first group whose setting is not Inherited decides. That group's Inherit value
        /// defers to the data source setting, and any other value is returned as is.
        /// </summary>
        public static PasswordPwnedUsage ResolveInheritedPwnedUsage(Connection connection)
        {
            var inheritedList = GroupConnectionTypeManager.GetInheritedGroups(connection).Reverse().ToArray();
            foreach (var inheritedGroup in inheritedList)
            {
                if (inheritedGroup.Security.PasswordPwnedUsage != PasswordPwnedUsage.Inherited)
                {
                    if (inheritedGroup.Security.PasswordPwnedUsage == PasswordPwnedUsage.Inherit)
                    {
                        return ConnectionService.DataSourceSettings.PasswordPwnedUsage;
                    }

                    return inheritedGroup.Security.PasswordPwnedUsage;
                }
            }

            // At this stage, this is the root group or an inherit at some point, so we have to goto the data source
            if (ConnectionService.DataSourceSettings.PasswordPwnedUsage == PasswordPwnedUsage.Inherit)
            {
                return PasswordPwnedUsage.CheckOnConnection;
            }
            
            return ConnectionService.DataSourceSettings.PasswordPwnedUsage;
        }

        /// <summary>
        /// Same walk as ResolveInheritedPwnedUsage, applied to the complexity usage override.
        /// InheritFromStoredOnly asks GetInheritedGroups not to check the parent group.
        /// </summary>
        public static PasswordComplexityUsage ResolveInheritedUsage(Connection connection, CredentialInheritedMode inheritedMode)
        {
            bool checkParentGroup = true;

            switch (inheritedMode)
            {
                case CredentialInheritedMode.InheritFromStoredOrParent:
                    break;

                case CredentialInheritedMode.InheritFromStoredOnly:
                    checkParentGroup = false;
                    break;
            }

            var inheritedList = GroupConnectionTypeManager.GetInheritedGroups(connection, checkParentGroup).Reverse().ToArray();
            foreach (var inheritedGroup in inheritedList)
            {
                if (inheritedGroup.Security.PasswordComplexityUsageOverride != PasswordComplexityUsage.Inherited)
                {
                    if (inheritedGroup.Security.PasswordComplexityUsageOverride == PasswordComplexityUsage.Inherit)
                    {
                        return ConnectionService.DataSourceSettings.PasswordComplexityUsage;
                    }

                    return inheritedGroup.Security.PasswordComplexityUsageOverride;
                }
            }

            // At this stage, this is the root group or an inherit at some point, so we have to goto the data source
            if (ConnectionService.DataSourceSettings.PasswordComplexityUsage == PasswordComplexityUsage.Inherit)
            {
                return PasswordComplexityUsage.Off;
            }
            
            return ConnectionService.DataSourceSettings.PasswordComplexityUsage;
        }

        /// <summary>
        /// A usage that is not Inherited is converted directly. Otherwise the first group with a
        /// non-Inherited override decides through ToComplexityValidation. If no group decides, the
        /// result is Valid, and the data source setting is not consulted on that path.
        /// </summary>
        public static PasswordComplexityValidation ResolveInheritedValidation(Connection connection, PasswordComplexityUsage usage)
        {
            if (usage != PasswordComplexityUsage.Inherited)
            {
                return ToComplexityValidation(usage);
            }

            var inheritedList = GroupConnectionTypeManager.GetInheritedGroups(connection).Reverse().ToArray();
            foreach (var inheritedGroup in inheritedList)
            {
                if (inheritedGroup.Security.PasswordComplexityUsageOverride != PasswordComplexityUsage.Inherited)
                {
                    if (inheritedGroup.Security.PasswordComplexityUsageOverride == PasswordComplexityUsage.Inherit)
                    {
                        return ToComplexityValidation(ConnectionService.DataSourceSettings.PasswordComplexityUsage);
                    }

                    return ToComplexityValidation(inheritedGroup.Security.PasswordComplexityUsageOverride);
                }
            }

            return PasswordComplexityValidation.Valid;
        }

        public static PasswordComplexityValidation ResolveInheritedValidation(Connection connection, SecurityConnection security)
        {
           return ResolveInheritedValidation(connection, security.PasswordComplexityUsageOverride);
        }

        /// <summary>
        /// Turns possibly placeholder rules into concrete ones. Null rules fall back to the data
        /// source's default template. For example, a group whose ID is "&lt;&lt;None&gt;&gt;"
        /// yields null from GetPasswordComplexity, which then resolves to the default template's
        /// rules, or null if there is none. Template IDs are looked up again. Custom fills in the
        /// connection's minimums only when resolveCustom is set, and Inherited is taken from the
        /// groups.
        /// </summary>
        public static PasswordComplexity ResolvePasswordComplexity(Connection connection, PasswordComplexity passwordComplexity, CredentialInheritedMode inheritedMode,
            bool resolveCustom = false)
        {
            if (passwordComplexity == null)
            {
                return GetPasswordComplexity(DataSourceService.DataSourceSettings.DefaultPasswordTemplate);
            }

            if (IsPasswordComplexityList(passwordComplexity.ID))
            {
                return GetPasswordComplexity(passwordComplexity.ID);
            }

            // Later changes go to a clone, so the rules object passed in keeps its placeholder
            // values.
            var newPasswordComplexity = passwordComplexity.Clone();

            if (IsPasswordComplexityFromDataSource(newPasswordComplexity.ID))
            {
                newPasswordComplexity = GetPasswordComplexity(newPasswordComplexity.ID);
            }

            if (IsPasswordComplexityCustom(newPasswordComplexity.ID) && resolveCustom)
            {
                // Without a connection, the custom placeholder comes back without the connection's
                // minimums filled in.
                if (connection != null)
                {
                    newPasswordComplexity.MinimumLengthCount = connection.Security.PasswordComplexityCustomMinimumLength;
                    newPasswordComplexity.MinimumLowerCaseCount = connection.Security.PasswordComplexityCustomMinimumLowerCase;
                    newPasswordComplexity.MinimumUpperCaseCount = connection.Security.PasswordComplexityCustomMinimumUpperCase;
                    newPasswordComplexity.MinimumNumericCount = connection.Security.PasswordComplexityCustomMinimumNumeric;
                    newPasswordComplexity.MinimumSymbolCount = connection.Security.PasswordComplexityCustomMinimumSymbol;
                }
                return newPasswordComplexity;
            }

            if (IsPasswordComplexityInherited(newPasswordComplexity.ID))
            {
                bool checkParentGroup = true;

                switch (inheritedMode)
                {
                    case CredentialInheritedMode.InheritFromStoredOrParent:
                        break;

                    case CredentialInheritedMode.InheritFromStoredOnly:
                        checkParentGroup = false;
                        break;
                }

                // The first group, in reverse of the order returned, whose ID is neither Inherited
                // nor empty supplies the rules. The recursive call uses that group as the
                // connection and sets resolveCustom to true, so a custom setting on the group
                // reads that group's own minimums.
                var inheritedList = GroupConnectionTypeManager.GetInheritedGroups(connection, checkParentGroup).Reverse().ToArray();
                foreach (var inheritedGroup in inheritedList)
                {
                    // Avoid infinite loop
                    if (inheritedGroup.ID == connection.ID)
                    {
                        continue;
                    }

                    if (!IsPasswordComplexityInherited(inheritedGroup.Security.PasswordComplexityId) &&
                        !IsPasswordComplexityDefault(inheritedGroup.Security.PasswordComplexityId))
                    {
                        var inheritedPasswordComplexity = GetPasswordComplexity(inheritedGroup.Security.PasswordComplexityId);
                        return ResolvePasswordComplexity(inheritedGroup, inheritedPasswordComplexity, inheritedMode, resolveCustom: true);
                    }
                }

                // No group chose explicit rules, so the data source's default template applies;
                // the result is null if there is no default template.
                return GetDefaultPasswordComplexity();
            }

            return newPasswordComplexity;
        }

        /// <summary>
        /// Maps usage onto a validation outcome: Off gives Valid, Ask gives AskOverride,
        /// ForceOverride gives ForceOverride and Inherited gives CheckOnConnection. Inherit
        /// consults the data source setting, where Inherit or Ask gives AskOverride, ForceOverride
        /// gives ForceOverride and anything else gives Valid.
        /// </summary>
        public static PasswordComplexityValidation ToComplexityValidation(PasswordComplexityUsage usage)
        {
            switch (usage)
            {
                case PasswordComplexityUsage.Off:
                    return PasswordComplexityValidation.Valid;
                case PasswordComplexityUsage.Inherit:
                    {
                        var settingValue = ConnectionService.DataSourceSettings.PasswordComplexityUsage;
                        switch (settingValue)
                        {
                            case PasswordComplexityUsage.Inherit:
                            case PasswordComplexityUsage.Ask:
                                {
                                    return PasswordComplexityValidation.AskOverride;
                                }
                            case PasswordComplexityUsage.ForceOverride:
                                {
                                    return PasswordComplexityValidation.ForceOverride;
                                }
                            default:
                            {
                                return PasswordComplexityValidation.Valid;
                            }
                        }
                    }
                case PasswordComplexityUsage.Ask:
                    return PasswordComplexityValidation.AskOverride;
                case PasswordComplexityUsage.ForceOverride:
                    return PasswordComplexityValidation.ForceOverride;
                case PasswordComplexityUsage.Inherited:
                    return PasswordComplexityValidation.CheckOnConnection;
            }

            // Values not named in the switch are treated as Valid.
            return PasswordComplexityValidation.Valid;
        }
    }
}
