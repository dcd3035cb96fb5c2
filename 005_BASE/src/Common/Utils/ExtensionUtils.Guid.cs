using System;

namespace Daldevel.Utils
{
    public static partial class ExtensionUtils
    {
        /// <summary>The Guid written in the text (any of the usual formats, braces or not); Guid.Empty when it holds none.</summary>
        public static Guid ToGuid(this string value)
        {
            // A null text is read as empty and gives Guid.Empty instead of throwing.
            return Guid.TryParse((value ?? string.Empty).Trim(), out Guid guid) ? guid : Guid.Empty;
        }

        /// <summary>The id itself (for ids already held as Guid where others are held as text).</summary>
        public static Guid ToGuid(this Guid value)
        {
            return value;
        }
    }
}
