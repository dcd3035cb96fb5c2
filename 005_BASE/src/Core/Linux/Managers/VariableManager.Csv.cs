using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class VariableManager
    {
        /// <summary>A comma-separated values table (RFC 4180) written by <see cref="DumpVariables"/>.</summary>
        private class Csv
        {
            private readonly List<string[]> rows = new List<string[]>();

            public void AddRow(params string[] values)
            {
                // A null row is kept as a row with no values, which writes an empty line.
                rows.Add(values ?? new string[0]);
            }

            /// <summary>Writes the rows as UTF-8 text, one line a row; a value holding a comma, a quote or a line break is quoted.</summary>
            public void WriteToFile(string fileName)
            {
                var text = new StringBuilder();
                foreach (string[] row in rows)
                {
                    // Lines end with CR+LF, as RFC 4180 asks, the last line included.
                    text.Append(string.Join(",", row.Select(Escape))).Append("\r\n");
                }

                // Encoding.UTF8 writes a byte order mark first. An existing file is overwritten.
                File.WriteAllText(fileName, text.ToString(), Encoding.UTF8);
            }

            private static string Escape(string value)
            {
                // Null and empty both write an empty field, so the two cannot be told apart in the
                // file.
                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }

                // Quotes inside are doubled. For example, a,"b" becomes "a,""b""" and plain text
                // stays as it is.
                return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
            }
        }
    }
}
