/*
 * Holds one password generator template: the mode, the length, which character sets to include
 * with a minimum count for each, extra and excluded characters, and the options of the
 * pronounceable, readable and pattern modes. The constructor gives a new template a random ID and
 * a 12-character simple random setup that requires each of the four common sets once.
 * RequiredChars adds up the minimums of the enabled sets. ToComplexity turns the length and the
 * four common sets into a PasswordComplexity. Clone copies the template and gives the copy its own
 * Complexity.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    // Settings of the password generator; saved as templates in the options and in the data source settings.
    [Serializable]
    public class PasswordConfiguration
    {
        public PasswordConfiguration()
        {
            // Each template made here gets a fresh GUID string as its ID; Clone keeps the ID, so a
            // clone and its source share it.
            this.ID = Guid.NewGuid().ToString();
            this.Name = string.Empty;
            this.Mode = PasswordGeneratorMode.SimpleRandomPassword;
            this.Length = 12;
            this.IncludeLowerCase = true;
            this.IncludeUpperCase = true;
            this.IncludeDigits = true;
            this.IncludeSpecialChar = true;
            // With these defaults RequiredChars is 4 (one from each of the four sets), which fits
            // in the Length of 12.
            this.LowerCaseMin = 1;
            this.UpperCaseMin = 1;
            this.DigitsMin = 1;
            this.SpecialCharMin = 1;
            this.Syllables = 3;
            this.Numerics = 1;
            this.Symbols = 1;
            this.PronounceableCaseMode = PronounceableCaseMode.MixCase;
        }

        public string ID { get; set; }

        public string Name { get; set; }

        // Template shared through the data source settings.
        [DefaultValue(false)]
        public bool IsShared { get; set; }

        public PasswordGeneratorMode Mode { get; set; }

        public int Length { get; set; }

        public bool IncludeLowerCase { get; set; }

        public bool IncludeUpperCase { get; set; }

        public bool IncludeDigits { get; set; }

        public bool IncludeSpecialChar { get; set; }

        public bool IncludeHighAnsi { get; set; }

        public bool IncludeMinus { get; set; }

        public bool IncludeUnderline { get; set; }

        public bool IncludeSpace { get; set; }

        public bool IncludeBrackets { get; set; }

        public int LowerCaseMin { get; set; }

        public int UpperCaseMin { get; set; }

        public int DigitsMin { get; set; }

        public int SpecialCharMin { get; set; }

        public int HighAnsiMin { get; set; }

        public int MinusMin { get; set; }

        public int UnderlineMin { get; set; }

        public int SpaceMin { get; set; }

        public int BracketsMin { get; set; }

        public string CustomCharacters { get; set; } = string.Empty;

        /// <summary>
        /// RequiredChars counts this minimum only when CustomCharacters is not empty; unlike the
        /// named sets, there is no include flag for it.
        /// </summary>
        public int CustomCharactersMin { get; set; }

        public string CustomExcludeCharacters { get; set; } = string.Empty;

        public string ExcludeCharacters { get; set; } = string.Empty;

        // Avoid characters that must be escaped in XML.
        public bool XmlCompliant { get; set; }

        // Pronounceable mode.
        public PronounceableCaseMode PronounceableCaseMode { get; set; }

        public bool MorePronounceable { get; set; }

        // Readable mode: number of syllables, digits and symbols.
        public int Syllables { get; set; }

        public int Numerics { get; set; }

        public int Symbols { get; set; }

        // Pattern mode.
        public string Pattern { get; set; } = string.Empty;

        public bool PatternShuffleCharacters { get; set; }

        // Complexity the generated password must meet (simple random mode).
        public PasswordComplexity Complexity { get; set; }

        // Number of characters the minimums of the advanced mode require.
        [XmlIgnore]
        public int RequiredChars
        {
            get
            {
                var total = 0;
                // Only enabled sets count. For example, lower 2, upper 2 and digits 1, with
                // special characters off and SpecialCharMin 3, gives 5, because the 3 is skipped.
                if (this.IncludeLowerCase) total += this.LowerCaseMin;
                if (this.IncludeUpperCase) total += this.UpperCaseMin;
                if (this.IncludeDigits) total += this.DigitsMin;
                if (this.IncludeSpecialChar) total += this.SpecialCharMin;
                if (this.IncludeHighAnsi) total += this.HighAnsiMin;
                if (this.IncludeMinus) total += this.MinusMin;
                if (this.IncludeUnderline) total += this.UnderlineMin;
                if (this.IncludeSpace) total += this.SpaceMin;
                if (this.IncludeBrackets) total += this.BracketsMin;
                if (!string.IsNullOrEmpty(this.CustomCharacters)) total += this.CustomCharactersMin;
                // The total is not compared with Length here, so it can be larger than the length.
                return total;
            }
        }

        // Complexity check derived from this template (character based modes only).
        public PasswordComplexity ToComplexity()
        {
            // Every mode other than simple random and advanced settings returns null, so callers
            // get no complexity for pronounceable, readable or pattern templates.
            if (this.Mode != PasswordGeneratorMode.SimpleRandomPassword && this.Mode != PasswordGeneratorMode.AdvancedSettings)
            {
                return null;
            }

            // Only the four common sets carry over, each as 0 when its set is off; the high ANSI,
            // minus, underline, space, bracket and custom minimums are dropped. The defaults give
            // length 12 and 1 for each count.
            return new PasswordComplexity
            {
                ID = this.ID,
                Name = this.Name,
                MinimumLengthCount = this.Length,
                MinimumLowerCaseCount = this.IncludeLowerCase ? this.LowerCaseMin : 0,
                MinimumUpperCaseCount = this.IncludeUpperCase ? this.UpperCaseMin : 0,
                MinimumNumericCount = this.IncludeDigits ? this.DigitsMin : 0,
                MinimumSymbolCount = this.IncludeSpecialChar ? this.SpecialCharMin : 0,
            };
        }

        public PasswordConfiguration Clone()
        {
            // MemberwiseClone copies values and string references. Complexity is the only
            // changeable reference member, so it is cloned again to keep edits to the copy's
            // Complexity from reaching this one; a null Complexity stays null.
            var clone = (PasswordConfiguration)this.MemberwiseClone();
            clone.Complexity = this.Complexity?.Clone();
            return clone;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
