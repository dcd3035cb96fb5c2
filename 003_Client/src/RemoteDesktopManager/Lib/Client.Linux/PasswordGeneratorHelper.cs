/*
 * Produces random passwords from a generator configuration and spells passwords out word by word.
 * Generate picks one builder by mode: character groups with minimum counts, alternating consonants
 * and vowels, consonant-vowel-consonant syllables, a placeholder pattern, or a
 * regular-expression-like text. Every builder draws its characters through Pick, which gets its
 * index from RandomNumber, a cryptographic generator with rejection sampling, and Shuffle reorders
 * with the same source. Pattern and regex parsing share ExpandCustomSet, PatternSet and
 * ReadRepeat. SetSpecifiedSettings works separately: it only rewrites the character-group settings
 * that GenerateCharacters reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Linux
{
    /// <summary>
    /// The password generator: makes a password from a generator configuration (character sets with minimums,
    /// pronounceable or readable words, a pattern, a regular expression), fits a configuration to a password
    /// complexity, and spells a password out phonetically.
    /// </summary>
    public static class PasswordGeneratorHelper
    {
        private const string Brackets = "()[]{}<>";
        private const string Consonants = "bcdfghjklmnpqrstvwxz";
        private const string Digits = "0123456789";
        private const string HighAnsi = "¡¢£¤¥¦§¨©ª«¬®¯°±²³´µ¶·¸¹º»¼½¾¿ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿ";
        private const string LowerCase = "abcdefghijklmnopqrstuvwxyz";
        private const string Punctuation = ",.;:";
        private const string SpecialCharacters = "!\"#$%&'*+,./:;=?@\\^`|~";
        /// <summary>
        /// A const may name one declared below it, because C# orders constant evaluation by
        /// dependency rather than by position.
        /// </summary>
        private const string SshCharacters = LowerCase + UpperCase + Digits + "-_.";
        private const string UpperCase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Vowels = "aeiouy";
        private const string XmlUnsafe = "<>&'\"";
        /// <summary>
        /// Upper bound on repeats for the regex quantifiers * and +, while ? stays at one.
        /// </summary>
        private const int MaxRepeat = 8;

        /// <summary>
        /// Indexed by c - 'a', so it must hold the 26 words in alphabet order.
        /// </summary>
        private static readonly string[] PhoneticLetters =
        {
            "alpha", "bravo", "charlie", "delta", "echo", "foxtrot", "golf", "hotel", "india", "juliett", "kilo", "lima",
            "mike", "november", "oscar", "papa", "quebec", "romeo", "sierra", "tango", "uniform", "victor", "whiskey",
            "x-ray", "yankee", "zulu",
        };

        private static readonly string[] PhoneticDigits = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };

        /// <summary>
        /// A character with no entry here, such as a high-ANSI character, makes the phonetic
        /// spelling fail.
        /// </summary>
        private static readonly Dictionary<char, string> PhoneticSymbols = new Dictionary<char, string>
        {
            { '!', "exclamation mark" }, { '"', "double quote" }, { '#', "hash" }, { '$', "dollar" }, { '%', "percent" },
            { '&', "ampersand" }, { '\'', "single quote" }, { '(', "left parenthesis" }, { ')', "right parenthesis" },
            { '*', "asterisk" }, { '+', "plus" }, { ',', "comma" }, { '-', "minus" }, { '.', "period" }, { '/', "slash" },
            { ':', "colon" }, { ';', "semicolon" }, { '<', "less than" }, { '=', "equals" }, { '>', "greater than" },
            { '?', "question mark" }, { '@', "at" }, { '[', "left bracket" }, { '\\', "backslash" }, { ']', "right bracket" },
            { '^', "caret" }, { '_', "underscore" }, { '`', "backtick" }, { '{', "left brace" }, { '|', "vertical bar" },
            { '}', "right brace" }, { '~', "tilde" }, { ' ', "space" },
        };

        /// <summary>A password made as the configuration says; empty when the configuration allows no character.</summary>
        public static string Generate(PasswordConfiguration configuration)
        {
            // A null configuration yields an empty password rather than throwing.
            if (configuration == null)
            {
                return string.Empty;
            }

            switch (configuration.Mode)
            {
                case PasswordGeneratorMode.PronounceablePassword:
                    return GeneratePronounceable(configuration);
                case PasswordGeneratorMode.Readable:
                    return GenerateReadable(configuration);
                case PasswordGeneratorMode.Pattern:
                    // Pattern and regex modes both read the configuration's Pattern text, and only
                    // pattern mode may shuffle its result.
                    return GenerateFromPattern(configuration.Pattern, configuration.PatternShuffleCharacters);
                case PasswordGeneratorMode.Regex:
                    return GenerateFromRegex(configuration.Pattern);
                case PasswordGeneratorMode.SSH:
                    // SSH mode ignores the character options and draws uniformly from letters,
                    // digits and - _ . for at least one character.
                    return GenerateFromSet(SshCharacters, Math.Max(1, configuration.Length));
                default:
                    // Any other mode, including the plain character mode, goes through the
                    // character groups.
                    return GenerateCharacters(configuration);
            }
        }

        /// <summary>Spells the password out: NATO words for letters (capitals in upper case), digit names, symbol names. False when a character has no name.</summary>
        public static bool GetPhoneticRepresentationOfString(string value, out string representation)
        {
            var words = new List<string>();
            // A null value is spelled as empty and still counts as success.
            foreach (char c in value ?? string.Empty)
            {
                if (c >= 'a' && c <= 'z')
                {
                    // Lower and upper case share one word list, and capitals are told apart only
                    // by the upper-cased word.
                    words.Add(PhoneticLetters[c - 'a']);
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    words.Add(PhoneticLetters[c - 'A'].ToUpperInvariant());
                }
                else if (c >= '0' && c <= '9')
                {
                    words.Add(PhoneticDigits[c - '0']);
                }
                else if (PhoneticSymbols.TryGetValue(c, out string name))
                {
                    words.Add(name);
                }
                else
                {
                    // The out value must be set on every path, so a partial spelling is discarded.
                    representation = string.Empty;
                    return false;
                }
            }

            // For example, "aB3!" becomes "alpha - BRAVO - three - exclamation mark".
            representation = string.Join(" - ", words);
            return true;
        }

        /// <summary>Sets the character settings of the configuration so that its passwords meet the complexity.</summary>
        public static void SetSpecifiedSettings(PasswordComplexity complexity, PasswordConfiguration configuration)
        {
            if (complexity == null || configuration == null)
            {
                return;
            }

            // The lower-case, upper-case and digit classes are switched on even when the policy
            // asks for zero of them, and only symbols follow the policy's count.
            configuration.IncludeLowerCase = true;
            configuration.IncludeUpperCase = true;
            configuration.IncludeDigits = true;
            configuration.IncludeSpecialChar = complexity.MinimumSymbolCount > 0;
            configuration.LowerCaseMin = complexity.MinimumLowerCaseCount;
            configuration.UpperCaseMin = complexity.MinimumUpperCaseCount;
            configuration.DigitsMin = complexity.MinimumNumericCount;
            configuration.SpecialCharMin = complexity.MinimumSymbolCount;
            // Length is the largest of the policy's minimum length, the configuration's
            // RequiredChars and 1: for example, 12 and 4 give 12, and 0 and 0 give 1.
            configuration.Length = Math.Max(Math.Max(complexity.MinimumLengthCount, configuration.RequiredChars), 1);
            configuration.Complexity = complexity;
        }

        /// <summary>
        /// Removes from a character set every character of both exclusion lists, plus the
        /// XML-unsafe characters when XmlCompliant is set, and drops duplicates. For example,
        /// digits with ExcludeCharacters "01" leave "23456789".
        /// </summary>
        private static string Exclude(string characters, PasswordConfiguration configuration)
        {
            string excluded = (configuration.ExcludeCharacters ?? string.Empty) + (configuration.CustomExcludeCharacters ?? string.Empty);
            if (configuration.XmlCompliant)
            {
                excluded += XmlUnsafe;
            }

            return new string(characters.Where(c => excluded.IndexOf(c) < 0).Distinct().ToArray());
        }

        private static string GenerateCharacters(PasswordConfiguration configuration)
        {
            // Each group pairs its allowed characters with how many of them must appear.
            var groups = new List<KeyValuePair<string, int>>();
            void Add(bool include, string characters, int minimum)
            {
                string allowed = Exclude(characters, configuration);
                // A group that the exclusions leave empty is dropped together with its minimum, so
                // excluding every digit cancels a digit minimum instead of failing.
                if (include && allowed.Length > 0)
                {
                    groups.Add(new KeyValuePair<string, int>(allowed, Math.Max(0, minimum)));
                }
            }

            Add(configuration.IncludeLowerCase, LowerCase, configuration.LowerCaseMin);
            Add(configuration.IncludeUpperCase, UpperCase, configuration.UpperCaseMin);
            Add(configuration.IncludeDigits, Digits, configuration.DigitsMin);
            Add(configuration.IncludeSpecialChar, SpecialCharacters, configuration.SpecialCharMin);
            Add(configuration.IncludeHighAnsi, HighAnsi, configuration.HighAnsiMin);
            Add(configuration.IncludeMinus, "-", configuration.MinusMin);
            Add(configuration.IncludeUnderline, "_", configuration.UnderlineMin);
            Add(configuration.IncludeSpace, " ", configuration.SpaceMin);
            Add(configuration.IncludeBrackets, Brackets, configuration.BracketsMin);
            Add(!string.IsNullOrEmpty(configuration.CustomCharacters), configuration.CustomCharacters ?? string.Empty, configuration.CustomCharactersMin);

            // With no usable group, no character can be drawn.
            if (groups.Count == 0)
            {
                return string.Empty;
            }

            var characters = new List<char>();
            // Minimums are met first, and their sum is never cut back, so it can exceed Length and
            // give a longer password.
            foreach (var group in groups)
            {
                for (int i = 0; i < group.Value; i++)
                {
                    characters.Add(Pick(group.Key));
                }
            }

            // The fill pool joins the groups as they are, so a character that sits in two groups,
            // such as a custom character that is also a letter, is twice as likely.
            string all = string.Concat(groups.Select(g => g.Key));
            // For example, a lower-case minimum of 2, a digit minimum of 1 and a Length of 8 give
            // three forced characters and five drawn from the whole pool.
            while (characters.Count < configuration.Length)
            {
                characters.Add(Pick(all));
            }

            // Shuffling spreads out the forced characters, which were added group by group at the
            // front.
            return new string(Shuffle(characters).ToArray());
        }

        /// <summary>
        /// Reads the pattern left to right, where each item is a character set followed by an
        /// optional repeat, and draws that many characters from the set. For example, "u{2}d{3}"
        /// gives two upper-case letters and then three digits.
        /// </summary>
        private static string GenerateFromPattern(string pattern, bool shuffle)
        {
            var result = new List<char>();
            string text = pattern ?? string.Empty;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i++];
                string set;
                // A backslash makes the next character literal, and a backslash at the very end
                // falls through and is kept as itself.
                if (c == '\\' && i < text.Length)
                {
                    set = text[i++].ToString();
                }
                else if (c == '[')
                {
                    // Without a closing bracket, the custom set runs to the end of the pattern.
                    int end = text.IndexOf(']', i);
                    if (end < 0)
                    {
                        end = text.Length;
                    }

                    set = ExpandCustomSet(text.Substring(i, end - i));
                    // Skips past the ']', or stops at the end when there was none.
                    i = Math.Min(text.Length, end + 1);
                }
                else
                {
                    set = PatternSet(c) ?? c.ToString();
                }

                int count = ReadRepeat(text, ref i, 1);
                // An empty set, such as the one from "[]", adds nothing however large the count.
                for (int n = 0; n < count && set.Length > 0; n++)
                {
                    result.Add(Pick(set));
                }
            }

            // When shuffled, the pattern still fixes how many characters of each kind appear, but
            // not where they go.
            return new string((shuffle ? Shuffle(result) : result).ToArray());
        }

        /// <summary>
        /// Reads a regular-expression-like text as a row of sets with counts. Anchors and
        /// parentheses are skipped, while '.', bracket classes, escapes and literals each give a
        /// set, and a following quantifier or brace repeat says how many characters to draw from
        /// it.
        /// </summary>
        private static string GenerateFromRegex(string expression)
        {
            var result = new StringBuilder();
            string text = expression ?? string.Empty;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i++];
                string set;
                switch (c)
                {
                    case '^':
                    case '$':
                    case '(':
                    case ')':
                        continue;
                    case '.':
                        // '.' draws from letters, digits and the special characters, not from
                        // every character.
                        set = LowerCase + UpperCase + Digits + SpecialCharacters;
                        break;
                    case '[':
                        int end = text.IndexOf(']', i);
                        if (end < 0)
                        {
                            end = text.Length;
                        }

                        set = ExpandCustomSet(text.Substring(i, end - i));
                        i = Math.Min(text.Length, end + 1);
                        break;
                    // \d, \w and \s map to digits, word characters and a space, and any other
                    // escaped character is taken literally. A backslash at the end reaches the
                    // default case and is kept.
                    case '\\' when i < text.Length:
                        char escaped = text[i++];
                        set = escaped == 'd' ? Digits
                            : escaped == 'w' ? LowerCase + UpperCase + Digits + "_"
                            : escaped == 's' ? " "
                            : escaped.ToString();
                        break;
                    default:
                        set = c.ToString();
                        break;
                }

                int count = 1;
                if (i < text.Length && (text[i] == '?' || text[i] == '*' || text[i] == '+'))
                {
                    char quantifier = text[i++];
                    // Quantifier ranges are: ? gives 0 or 1, * gives 0 to MaxRepeat, and + gives 1
                    // to MaxRepeat. For +, the count is 1 + RandomNumber(8), which lands in 1 to
                    // 8.
                    int minimum = quantifier == '+' ? 1 : 0;
                    int maximum = quantifier == '?' ? 1 : MaxRepeat;
                    count = minimum + RandomNumber(maximum - minimum + 1);
                }
                else
                {
                    // With no quantifier, a {n} or {n,m} repeat is read, and the count defaults to
                    // one.
                    count = ReadRepeat(text, ref i, 1);
                }

                for (int n = 0; n < count && set.Length > 0; n++)
                {
                    result.Append(Pick(set));
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Precondition: characters must be non-empty whenever length is above zero.
        /// </summary>
        private static string GenerateFromSet(string characters, int length)
        {
            var result = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                result.Append(Pick(characters));
            }

            return result.ToString();
        }

        private static string GeneratePronounceable(PasswordConfiguration configuration)
        {
            var result = new StringBuilder();
            // The first character is a consonant or a vowel with even odds.
            bool consonant = RandomNumber(2) == 0;
            // Digits, when included, and the custom characters form an extra pool, and
            // concatenating a null CustomCharacters adds nothing.
            string extra = (configuration.IncludeDigits ? Digits : string.Empty) + configuration.CustomCharacters;
            // Length is at least one, and each pass adds exactly one character, so the result has
            // exactly that length.
            while (result.Length < Math.Max(1, configuration.Length))
            {
                // One draw in four comes from the extra pool when it has characters, and the
                // consonant-vowel rhythm still advances after such a draw.
                char c = extra.Length > 0 && RandomNumber(4) == 0 ? Pick(extra) : Pick(consonant ? Consonants : Vowels);
                // Modes other than the two handled here leave characters lower case, and digits
                // are unchanged by upper-casing. Mixed case capitalises about one character in
                // three.
                switch (configuration.PronounceableCaseMode)
                {
                    case PronounceableCaseMode.UpperCase:
                        c = char.ToUpperInvariant(c);
                        break;
                    case PronounceableCaseMode.MixCase:
                        c = RandomNumber(3) == 0 ? char.ToUpperInvariant(c) : c;
                        break;
                }

                result.Append(c);

                // Consonants and vowels alternate; a less pronounceable password sometimes repeats one kind.
                consonant = configuration.MorePronounceable || RandomNumber(4) != 0 ? !consonant : consonant;
            }

            return result.ToString();
        }

        /// <summary>
        /// Joins capitalised consonant-vowel-consonant syllables, then Numerics digits, then
        /// Symbols special characters, in that fixed order without shuffling. For example, 2
        /// syllables, 1 numeric and 1 symbol give a shape like "BagTov7!".
        /// </summary>
        private static string GenerateReadable(PasswordConfiguration configuration)
        {
            var parts = new List<string>();
            // At least one syllable is made, even when Syllables is zero or negative.
            for (int i = 0; i < Math.Max(1, configuration.Syllables); i++)
            {
                string syllable = string.Concat(Pick(Consonants), Pick(Vowels), Pick(Consonants));
                parts.Add(char.ToUpperInvariant(syllable[0]) + syllable.Substring(1));
            }

            for (int i = 0; i < Math.Max(0, configuration.Numerics); i++)
            {
                parts.Add(Pick(Digits).ToString());
            }

            for (int i = 0; i < Math.Max(0, configuration.Symbols); i++)
            {
                // Only the symbols honour the exclusion lists, while syllables and digits ignore
                // them.
                parts.Add(Pick(Exclude(SpecialCharacters, configuration)).ToString());
            }

            return string.Concat(parts);
        }

        /// <summary>
        /// Expands the inside of brackets: "x-y" adds every character from x through y, and any
        /// other character goes through PatternSet, so a lone 'd' means all digits rather than the
        /// letter d. For example, "a-cd" gives "abc0123456789".
        /// </summary>
        private static string ExpandCustomSet(string definition)
        {
            var set = new StringBuilder();
            for (int i = 0; i < definition.Length; i++)
            {
                // A '-' needs a character on both sides to form a range, so a leading or trailing
                // '-' is literal, and a range whose end is below its start adds nothing.
                if (i + 2 < definition.Length && definition[i + 1] == '-')
                {
                    for (char c = definition[i]; c <= definition[i + 2]; c++)
                    {
                        set.Append(c);
                    }

                    i += 2;
                }
                else
                {
                    set.Append(PatternSet(definition[i]) ?? definition[i].ToString());
                }
            }

            // Duplicates are removed, so overlapping ranges do not weight any character.
            return new string(set.ToString().Distinct().ToArray());
        }

        // The character class of a pattern placeholder (KeePass-style), null for a literal.
        private static string PatternSet(char placeholder)
        {
            // Placeholders are case-sensitive, and 'Z' and 'z' give only upper-case vowels and
            // upper-case consonants.
            switch (placeholder)
            {
                case 'a': return LowerCase + Digits;
                case 'A': return LowerCase + UpperCase + Digits;
                case 'U': return UpperCase + Digits;
                case 'd': return Digits;
                case 'h': return Digits + "abcdef";
                case 'H': return Digits + "ABCDEF";
                case 'l': return LowerCase;
                case 'L': return LowerCase + UpperCase;
                case 'u': return UpperCase;
                case 'v': return Vowels;
                case 'V': return Vowels + Vowels.ToUpperInvariant();
                case 'Z': return Vowels.ToUpperInvariant();
                case 'c': return Consonants;
                case 'C': return Consonants + Consonants.ToUpperInvariant();
                case 'z': return Consonants.ToUpperInvariant();
                case 'p': return Punctuation;
                case 'b': return Brackets;
                case 's': return SpecialCharacters + Brackets + "-_";
                case 'S': return LowerCase + UpperCase + Digits + SpecialCharacters + Brackets + "-_";
                case 'x': return HighAnsi;
                default: return null;
            }
        }

        /// <summary>
        /// Picks uniformly, but the string must not be empty, which is why the generators check set
        /// lengths before drawing.
        /// </summary>
        private static char Pick(string characters)
        {
            return characters[RandomNumber(characters.Length)];
        }

        /// <summary>
        /// Returns a value from 0 to exclusiveMaximum - 1 from a cryptographic generator, and a
        /// maximum of 1 or less returns 0 without drawing.
        /// </summary>
        private static int RandomNumber(int exclusiveMaximum)
        {
            if (exclusiveMaximum <= 1)
            {
                return 0;
            }

            var bytes = new byte[4];
            // A generator is created and disposed for each number.
            using (var random = RandomNumberGenerator.Create())
            {
                // Rejection sampling avoids modulo bias, because values at or above the largest
                // multiple of the range are redrawn. For 10, uint.MaxValue % 10 is 5, so the limit
                // is 4294967290 and only the top six values are redrawn.
                uint limit = uint.MaxValue - (uint.MaxValue % (uint)exclusiveMaximum);
                uint value;
                do
                {
                    random.GetBytes(bytes);
                    value = BitConverter.ToUInt32(bytes, 0);
                }
                while (value >= limit);

                return (int)(value % (uint)exclusiveMaximum);
            }
        }

        // A repeat count "{n}" after a placeholder; the default when there is none.
        private static int ReadRepeat(string text, ref int index, int defaultCount)
        {
            // The index is left unchanged when no repeat follows, so the caller's next item starts
            // there.
            if (index >= text.Length || text[index] != '{')
            {
                return defaultCount;
            }

            int end = text.IndexOf('}', index);
            if (end < 0)
            {
                // An unclosed brace is not consumed, so the '{' is next read as an ordinary
                // character.
                return defaultCount;
            }

            string[] bounds = text.Substring(index + 1, end - index - 1).Split(',');
            // The repeat is consumed before parsing, so a non-numeric "{x}" disappears and yields
            // the default.
            index = end + 1;
            if (!int.TryParse(bounds[0], out int minimum))
            {
                return defaultCount;
            }

            // {n} gives n, and {n,m} gives n to m; for example, {2,4} is 2 + RandomNumber(3). {n,}
            // and an m not above n give n, and a negative n makes the caller's loop draw nothing.
            int maximum = bounds.Length > 1 && int.TryParse(bounds[1], out int parsed) ? parsed : minimum;
            return maximum > minimum ? minimum + RandomNumber(maximum - minimum + 1) : minimum;
        }

        private static List<char> Shuffle(List<char> characters)
        {
            // Fisher–Yates: each position from the end swaps with a uniformly chosen position at
            // or before it, and the list is shuffled in place and returned.
            for (int i = characters.Count - 1; i > 0; i--)
            {
                int j = RandomNumber(i + 1);
                char swap = characters[i];
                characters[i] = characters[j];
                characters[j] = swap;
            }

            return characters;
        }
    }
}
