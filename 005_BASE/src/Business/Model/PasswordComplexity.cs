/*
 * Holds the minimum counts a password must meet (length, lower case, upper case, digits, symbols),
 * plus an ID and a name that ToString shows. PasswordConfiguration.ToComplexity builds one from a
 * template.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    // Minimum counts a password must meet.
    [Serializable]
    public class PasswordComplexity
    {
        public string ID { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public int MinimumLengthCount { get; set; }

        public int MinimumLowerCaseCount { get; set; }

        public int MinimumUpperCaseCount { get; set; }

        public int MinimumNumericCount { get; set; }

        public int MinimumSymbolCount { get; set; }

        public PasswordComplexity Clone()
        {
            // Every member is a string or an int, so this shallow copy shares no changeable state
            // with the original.
            return (PasswordComplexity)this.MemberwiseClone();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
