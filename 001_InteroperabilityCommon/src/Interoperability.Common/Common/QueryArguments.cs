/*
 * Turns an arguments object into a query string by reflection. ToQueryString reads every public
 * property of the runtime type, skips the null ones and writes the rest as escaped name=value
 * pairs. The subclasses only declare nullable flags, so an argument that is left unset is simply
 * not sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldevel.Hub.Interoperability.Common
{
    /// <summary>
    /// Optional arguments of a Hub request, sent as a query string built from the public properties that are set.
    /// </summary>
    public abstract class QueryArguments
    {
        public static string ToQueryString(QueryArguments args)
        {
            if (args == null)
            {
                return string.Empty;
            }

            var parts = new List<string>();
            // Properties are sorted by name, so the same arguments always give the same string,
            // whatever order reflection returns.
            foreach (PropertyInfo property in args.GetType().GetProperties().OrderBy(p => p.Name))
            {
                object value = property.GetValue(args);
                if (value == null)
                {
                    continue;
                }

                // Booleans are written in lower case because Convert.ToString(true) would give
                // "True". The name's first letter is lowered too, so IncludeSensitiveData = true
                // becomes "includeSensitiveData=true".
                string text = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                string name = char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1);
                parts.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(text));
            }

            // When no property is set the result is an empty string, not a lone "?". One set flag
            // gives, for example, "?recursive=true".
            return parts.Count == 0 ? string.Empty : "?" + string.Join("&", parts);
        }
    }

    public class GetEntryQueryArguments : QueryArguments
    {
        public bool? IncludeSensitiveData { get; set; }
    }

    public class UpdateEntryQueryArguments : QueryArguments
    {
        public bool? KeepPasswordHistory { get; set; }
    }

    public class CreateEntryQueryArguments : QueryArguments
    {
        public bool? IncludeSensitiveData { get; set; }
    }

    public class GetFolderQueryArguments : QueryArguments
    {
        public bool? IncludeSecurity { get; set; }
    }

    public class GetChildElementsQueryArguments : QueryArguments
    {
        public bool? Recursive { get; set; }
    }
}
