/*
 * Scores passwords from 3 to 99 by two formulas after a shared check. SpecialScore returns 0 for
 * an empty password, Forbidden for one on the forbidden list file, Popular for a built-in common
 * password, and -1 otherwise, which sends the password on to the formula. Every formula result
 * goes through Clamp. The forbidden file is read again on each check and overwritten by
 * SaveForbiddenPasswords.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Helpers
{
    /// <summary>
    /// Password strength on a 0..100 scale, as the strength meters show it: 2 for a password of the forbidden list, 1 for
    /// a very common one, otherwise at least 3 (up to 10 very weak, 30 weak, 50 good, 70 strong, below 100 very strong).
    /// The forbidden list is a text file of the user's data folder, one password a line.
    /// </summary>
    public static class PasswordQualityHelper
    {
        public const int Forbidden = 2;
        public const int Popular = 1;

        /// <summary>
        /// Matched ignoring case, so "PASSWORD" also counts as popular.
        /// </summary>
        private static readonly HashSet<string> popularPasswords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "123456", "123456789", "12345678", "12345", "1234567", "1234567890", "111111", "000000", "123123", "654321",
            "password", "password1", "qwerty", "qwerty123", "abc123", "iloveyou", "admin", "welcome", "letmein", "monkey",
            "dragon", "football", "baseball", "master", "sunshine", "princess", "login", "passw0rd", "starwars", "trustno1"
        };

        /// <summary>A score from length and the kinds of characters used (upper, lower, digits, symbols), less repetitions and sequences.</summary>
        public static int EstimatePasswordWithGoogleMethod(string password)
        {
            int special = SpecialScore(password);
            if (special >= 0)
            {
                return special;
            }

            int length = password.Length;
            int upper = password.Count(char.IsUpper);
            int lower = password.Count(char.IsLower);
            int digits = password.Count(char.IsDigit);
            int symbols = password.Count(c => !char.IsLetterOrDigit(c));
            int kinds = (upper > 0 ? 1 : 0) + (lower > 0 ? 1 : 0) + (digits > 0 ? 1 : 0) + (symbols > 0 ? 1 : 0);

            // Example "Abc12345": length 8, 1 upper, 2 lower, 5 digits and 3 kinds give 32 + 14 +
            // 12 + 20 + 6 = 84. It has no repetitions and three sequences (123, 234, 345), so the
            // score is 84 - 9 = 75.
            int score = length * 4 + (upper > 0 ? (length - upper) * 2 : 0) + (lower > 0 ? (length - lower) * 2 : 0)
                + digits * 4 + symbols * 6 + (length >= 8 && kinds >= 3 ? kinds * 2 : 0);

            // A password made only of letters, or only of digits, loses one point per character.
            if (upper + lower == length || digits == length)
            {
                score -= length;
            }

            score -= Repetitions(password) * 2 + Sequences(password) * 3;
            return Clamp(score);
        }

        /// <summary>A score from the entropy of the password (length times the bits of the character pool, repeated characters counting less).</summary>
        public static int EstimatePasswordWithZxcvbnMethod(string password)
        {
            int special = SpecialScore(password);
            if (special >= 0)
            {
                return special;
            }

            int pool = (password.Any(char.IsLower) ? 26 : 0) + (password.Any(char.IsUpper) ? 26 : 0)
                + (password.Any(char.IsDigit) ? 10 : 0) + (password.Any(c => !char.IsLetterOrDigit(c)) ? 33 : 0);
            int distinct = password.Distinct().Count();
            // Example "Abc12345": the pool is 62, about 5.95 bits per character. 8 distinct
            // characters give 47.6 bits, and three sequences subtract 6, leaving 41.6, which
            // scales to 32. Max keeps the logarithm defined when the letters are neither upper nor
            // lower case and the pool is 0.
            double entropy = distinct * Math.Log(Math.Max(pool, 2), 2) + (password.Length - distinct) - Sequences(password) * 2;

            // 128 bits and more: 99; 28 bits: 10.
            return Clamp((int)Math.Round(entropy * 99 / 128.0));
        }

        public static string[] GetForbiddenPasswords()
        {
            string fileName = FileManager.ForbiddenPasswordFileName;
            if (!File.Exists(fileName))
            {
                return new string[0];
            }

            // Lines are trimmed, and blanks and duplicates are dropped. A missing file means an
            // empty list.
            return File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0).Distinct().ToArray();
        }

        public static bool IsForbiddenPassword(string password)
        {
            // Matching is exact and case-sensitive, unlike the popular list.
            return !string.IsNullOrEmpty(password) && GetForbiddenPasswords().Contains(password);
        }

        public static void SaveForbiddenPasswords(string[] passwords)
        {
            // Overwrites the whole file, and a null array writes an empty one. Entries aren't
            // trimmed here but are trimmed on reading.
            FileManager.WriteAllText(FileManager.ForbiddenPasswordFileName, string.Join(Environment.NewLine, (passwords ?? new string[0]).Where(p => !string.IsNullOrEmpty(p)).Distinct()));
        }

        private static int Clamp(int score)
        {
            // The floor of 3 keeps every scored password above the Forbidden and Popular codes.
            return Math.Max(3, Math.Min(99, score));
        }

        /// <summary>
        /// Counts neighbouring equal characters, so "aaa" counts 2.
        /// </summary>
        private static int Repetitions(string password)
        {
            int count = 0;
            for (int i = 1; i < password.Length; i++)
            {
                if (password[i] == password[i - 1])
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts overlapping runs of three consecutive character codes, rising or falling, so
        /// "1234" counts 2 and "cba" counts 1.
        /// </summary>
        private static int Sequences(string password)
        {
            int count = 0;
            for (int i = 2; i < password.Length; i++)
            {
                int a = password[i - 2], b = password[i - 1], c = password[i];
                if ((b - a == 1 && c - b == 1) || (a - b == 1 && b - c == 1))
                {
                    count++;
                }
            }

            return count;
        }

        private static int SpecialScore(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return 0;
            }

            if (IsForbiddenPassword(password))
            {
                return Forbidden;
            }

            return popularPasswords.Contains(password) ? Popular : -1;
        }
    }
}
