// Stands in for the password rules of the Remote Desktop Manager Server (Daldevel.Server.Managers): the counts of
// each kind of character in a password, which the program compares with a password complexity or template.
using System.Linq;

namespace Daldevel.Server.Managers
{
    public static class PasswordValidationManager
    {
        private const string Brackets = "()[]{}<>";

        public static void SetPasswordComplexityCounts(string password, out int totalLength, out int lowerCase, out int upperCase, out int numeric, out int symbol)
        {
            password = password ?? string.Empty;
            totalLength = password.Length;
            lowerCase = password.Count(char.IsLower);
            upperCase = password.Count(char.IsUpper);
            numeric = password.Count(char.IsDigit);
            symbol = password.Count(c => !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c));
        }

        /// <summary>
        /// Counts for a password template: symbols are the printable ASCII ones that are not letters, digits, '-',
        /// '_', brackets or space (those have their own counts); high ANSI are the characters past ASCII; custom and
        /// excluded characters are those listed in the template.
        /// </summary>
        public static void SetPasswordComplexityCountsFromPasswordTemplate(string password, string customCharacters, string excludedCharacters,
            out int totalLength, out int lowerCase, out int upperCase, out int numeric, out int symbol, out int highAnsi, out int minus,
            out int space, out int underline, out int brackets, out int customCount, out int excludedCount)
        {
            password = password ?? string.Empty;
            customCharacters = customCharacters ?? string.Empty;
            excludedCharacters = excludedCharacters ?? string.Empty;

            totalLength = password.Length;
            lowerCase = password.Count(c => c < 128 && char.IsLower(c));
            upperCase = password.Count(c => c < 128 && char.IsUpper(c));
            numeric = password.Count(c => c >= '0' && c <= '9');
            highAnsi = password.Count(c => c >= 128);
            minus = password.Count(c => c == '-');
            space = password.Count(c => c == ' ');
            underline = password.Count(c => c == '_');
            brackets = password.Count(c => Brackets.IndexOf(c) >= 0);
            symbol = password.Count(c => c > ' ' && c < 127 && !char.IsLetterOrDigit(c) && c != '-' && c != '_' && Brackets.IndexOf(c) < 0);
            customCount = password.Count(c => customCharacters.IndexOf(c) >= 0);
            excludedCount = password.Count(c => excludedCharacters.IndexOf(c) >= 0);
        }
    }
}
