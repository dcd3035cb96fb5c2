using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Managers
{
    [Collection("Program")]
    public class PasswordComplexityManagerTests
    {
        /// <summary>
        /// At least 8 characters, 2 lower case, 1 upper case, 1 digit and 1 symbol.
        /// </summary>
        private static readonly PasswordComplexity Rule = new PasswordComplexity { MinimumLengthCount = 8, MinimumLowerCaseCount = 2, MinimumUpperCaseCount = 1, MinimumNumericCount = 1, MinimumSymbolCount = 1 };

        [Fact]
        public void PasswordMustHaveEachKindOfCharacterAndNotBeForbidden()
        {
            // 9 characters, 5 lower case, S, two digits and '-': every minimum is met.
            Assert.True(PasswordComplexityManager.CheckPasswordComplexity("Secret-42", Rule));
            // No symbol.
            Assert.False(PasswordComplexityManager.CheckPasswordComplexity("Secret42", Rule));
            // Only one lower case letter ('a'), below the 2 required.
            Assert.False(PasswordComplexityManager.CheckPasswordComplexity("SECRET-4a", Rule));

            // The forbidden list is saved, so the finally empties it for later tests.
            PasswordQualityHelper.SaveForbiddenPasswords(new[] { "Secret-42" });
            try
            {
                // With no rule at all, the forbidden list alone rejects the password.
                Assert.False(PasswordComplexityManager.CheckPasswordComplexity("Secret-42", null));
            }
            finally
            {
                PasswordQualityHelper.SaveForbiddenPasswords(new string[0]);
            }
        }

        [Fact]
        public void TemplateRefusesItsExcludedCharacters()
        {
            var template = new PasswordConfiguration { Length = 6, CustomExcludeCharacters = "0O" };

            // 6 characters, none of them '0' or 'O'.
            Assert.True(PasswordComplexityManager.CheckPasswordComplexityFromTemplate("aB3$xy", template));
            // Has the excluded '0'.
            Assert.False(PasswordComplexityManager.CheckPasswordComplexityFromTemplate("aB0$xy", template));
            // 5 characters, shorter than the template's length of 6.
            Assert.False(PasswordComplexityManager.CheckPasswordComplexityFromTemplate("aB3$x", template));
        }

        [Fact]
        public void InheritedRuleAndUsageComeFromTheEntrysFolder()
        {
            // A unique folder name keeps this folder apart from folders other tests add to the
            // shared data source.
            string name = "Rules" + Guid.NewGuid().ToString("N");
            var folder = new Connection { ConnectionType = ConnectionType.Group, Name = name, Group = name };
            folder.Security.PasswordComplexityId = "<<Custom>>";
            folder.Security.PasswordComplexityCustomMinimumLength = 14;
            folder.Security.PasswordComplexityUsageOverride = PasswordComplexityUsage.ForceOverride;
            var entry = new Connection { ConnectionType = ConnectionType.Putty, Name = "ssh", Group = name };
            // The inherited entry gets the folder's custom minimum of 14 and its ForceOverride
            // usage.
            entry.Security.PasswordComplexityId = "<<Inherited>>";
            ProgramState.Add(folder, entry);

            PasswordComplexity rule = PasswordComplexityManager.ResolvePasswordComplexity(entry, PasswordComplexityManager.GetPasswordComplexity(entry.Security.PasswordComplexityId), CredentialInheritedMode.InheritFromStoredOrParent);

            Assert.Equal(14, rule.MinimumLengthCount);
            Assert.Equal(PasswordComplexityUsage.ForceOverride, PasswordComplexityManager.ResolveInheritedUsage(entry, CredentialInheritedMode.InheritFromStoredOrParent));
            // An Inherited usage resolves to the folder's validation.
            Assert.Equal(PasswordComplexityValidation.ForceOverride, PasswordComplexityManager.ResolveInheritedValidation(entry, PasswordComplexityUsage.Inherited));
        }
    }
}
