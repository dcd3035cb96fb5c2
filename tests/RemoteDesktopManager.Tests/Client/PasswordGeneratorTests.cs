using System.Linq;
using Client.Linux;
using Client.Views.PasswordGenerator;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Xunit;

namespace RemoteDesktopManager.Tests.Client
{
    [Collection("Program")]
    public class PasswordGeneratorTests
    {
        // The generator window's way: the mode's view fills a configuration, which the generator makes passwords from.
        private static string[] Generate(PasswordGeneratorModeView view, PasswordConfiguration settings)
        {
            // The settings pass through the view and into a fresh configuration, so the generator
            // sees only what the view keeps.
            view.LoadPasswordConfigurationIntoView(settings);
            var configuration = new PasswordConfiguration();
            view.SaveToPasswordConfiguration(configuration);
            // Thirty passwords per mode, so a rule that only some random draws break is likely to
            // be caught.
            return Enumerable.Range(0, 30).Select(i => PasswordGeneratorHelper.Generate(configuration)).ToArray();
        }

        // Simple random: a kind of character is used only when its minimum is above 0. Advanced: the checked kinds,
        // less the excluded characters, each at least its minimum.
        [Fact]
        public void PasswordsFollowTheModesOptions()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();

            // The minimums cover 5 of the 12 characters (3 upper, 2 digits). The other 7 must
            // still be upper case or digits, because the lower case and special minimums are 0.
            var simple = new PasswordConfiguration { Length = 12, UpperCaseMin = 3, DigitsMin = 2, LowerCaseMin = 0, SpecialCharMin = 0 };
            foreach (string password in Generate(new PasswordGeneratorDefaultView(simple), simple))
            {
                Assert.Equal(12, password.Length);
                Assert.All(password, c => Assert.True(char.IsUpper(c) || char.IsDigit(c), password));
                Assert.True(password.Count(char.IsUpper) >= 3 && password.Count(char.IsDigit) >= 2, password);
            }

            // Excluding a–m and 0–5 leaves n–z and 6–9. Upper case is off, so every character must
            // be one of these or a special character.
            var advanced = new PasswordConfiguration
            {
                Length = 16, IncludeUpperCase = false, IncludeLowerCase = true, IncludeDigits = true, IncludeSpecialChar = true, SpecialCharMin = 2,
                CustomExcludeCharacters = "abcdefghijklm012345",
            };
            foreach (string password in Generate(new PasswordGeneratorAdvancedSettingsView(advanced), advanced))
            {
                Assert.Equal(16, password.Length);
                // The accepted special characters are written out here; a generated special
                // character outside this string fails the test.
                Assert.All(password, c => Assert.True((c >= 'n' && c <= 'z') || (c >= '6' && c <= '9') || "!\"#$%&'*+,./:;=?@\\^`|~".IndexOf(c) >= 0, password));
                // Every allowed letter and digit is ASCII, so the characters that are not letters
                // or digits are the special ones.
                Assert.True(password.Count(c => !char.IsLetterOrDigit(c)) >= 2, password);
            }
        }
    }
}
