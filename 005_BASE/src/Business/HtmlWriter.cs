/*
 * Writes indented HTML text to a stream. PushTag and PushIndent write an opening line, raise the
 * indent level and return a handle. Disposing the handle lowers the level and writes the closing
 * line, so nested using blocks produce nested, indented tags. Write, WriteLine(string) and
 * WriteLines prefix the current indentation; the parameterless WriteLine does not.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class HtmlWriter : IDisposable
    {
        #region Fields
        private readonly char indentChar;
        private readonly int indentCharCount;
        private int currentIndent;
        private StreamWriter writer;
        #endregion

        #region Constructors and Destructors
        public HtmlWriter(Stream stream, char indentChar = ' ', int indentCharCount = 4)
        {
            // AutoFlush sends each write to the stream at once, so output is complete even before
            // Dispose.
            this.writer = new StreamWriter(stream) { AutoFlush = true };
            this.indentChar = indentChar;
            this.indentCharCount = indentCharCount;
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            // Closing the StreamWriter also closes the underlying stream. Nulling the field makes
            // later writes throw NullReferenceException.
            this.writer.Close();
            this.writer = null;
        }

        public IDisposable PushIndent(string start, string end)
        {
            this.WriteLine(start);
            this.currentIndent++;
            return new IndentContext(this, end);
        }

        /// <summary>
        /// Example: PushTag("div", "id=\"a\"") writes &lt;div id="a"&gt; at the current level and
        /// indents what follows. Disposing the result writes &lt;/div&gt; one level back.
        /// </summary>
        public IDisposable PushTag(string tag, string attributes = null, string @class = null)
        {
            attributes = attributes ?? string.Empty;

            if (@class != null)
            {
                attributes = string.Join(" ", attributes, $"class=\"{@class}\"");
            }

            if (!string.IsNullOrEmpty(attributes))
            {
                attributes = " " + attributes;
            }

            return this.PushIndent($"<{tag}{attributes}>", $"</{tag}>");
        }

        /// <summary>
        /// Indentation is written before the text on every call, even when the line already has
        /// text on it.
        /// </summary>
        public void Write(string text)
        {
            this.WriteIndentation();
            this.writer.Write(text);
        }

        public void WriteLine()
        {
            this.writer.WriteLine();
        }

        public void WriteLine(string line)
        {
            this.WriteIndentation();
            this.writer.WriteLine(line);
        }

        public void WriteLines(params string[] lines)
        {
            this.WriteLines((IEnumerable<string>)lines);
        }

        public void WriteLines(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                this.WriteLine(line);
            }
        }

        private void PopIndent()
        {
            // Clamped at zero, so extra pops cannot make the level negative.
            this.currentIndent = Math.Max(this.currentIndent - 1, 0);
        }

        private void WriteIndentation()
        {
            // Width is the level times the character count, e.g. level 2 with the default four
            // spaces gives eight spaces.
            this.writer.Write(new string(this.indentChar, this.currentIndent * this.indentCharCount));
        }
        #endregion

        private class IndentContext : IDisposable
        {
            private readonly string endLine;
            private HtmlWriter writer;

            public IndentContext(HtmlWriter writer, string endLine)
            {
                this.writer = writer;
                this.endLine = endLine;
            }

            /// <summary>
            /// The level drops before the closing line is written, so the end tag lines up with its
            /// start tag. Nulling the writer makes a second Dispose do nothing.
            /// </summary>
            public void Dispose()
            {
                this.writer?.PopIndent();
                this.writer?.WriteLine(this.endLine);
                this.writer = null;
            }
        }
    }
}
