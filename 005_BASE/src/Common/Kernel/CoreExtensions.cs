using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>Extension methods seen by all code in the Daldevel.RemoteDesktopManager namespaces.</summary>
    public static class CoreExtensions
    {
        /// <summary>The display text of an enum value in the user's language (see ILocalizationService.GetEnumText).</summary>
        public static string GetEnumText<T>(this T value)
            where T : struct, Enum
        {
            return Kernel.LocalizationService.GetEnumText(value);
        }

        /// <summary>
        /// The items of the array in reverse order, as a new sequence (the array is left as it is). With C# 14 an
        /// array's <c>Reverse()</c> would otherwise bind to MemoryExtensions.Reverse(Span), which reverses it in place
        /// and returns nothing; this keeps the LINQ meaning the code is written for.
        /// </summary>
        public static IEnumerable<T> Reverse<T>(this T[] array)
        {
            return Enumerable.Reverse(array);
        }
    }
}
