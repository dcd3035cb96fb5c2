/*
 * Writes indented lines of text to a stream for building HTML and CSS. PushIndent and PushTag
 * write an opening line, raise the indent level and return a context; disposing that context
 * lowers the level and writes the closing line. Nested using blocks therefore produce matching,
 * aligned tags, provided contexts are disposed in reverse order of creation.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Core
{
    public class HtmlWriter : IDisposable
    {
        private readonly char indentChar;

        private readonly int indentCharCount;

        private int currentIndent;

        private StreamWriter writer;

        public HtmlWriter(Stream stream, char indentChar = ' ', int indentCharCount = 4)
        {
            writer = new StreamWriter(stream);
            // AutoFlush pushes every write into the stream immediately, so callers can read the
            // stream's bytes before disposing the writer.
            writer.AutoFlush = true;
            this.indentChar = indentChar;
            this.indentCharCount = indentCharCount;
        }

        public void Dispose()
        {
            // Closing the StreamWriter also closes the underlying stream.
            writer.Close();
            writer = null;
        }

        public IDisposable PushBrackets()
        {
            return PushIndent("[", "]");
        }

        public IDisposable PushCurlyBraces()
        {
            return PushIndent("{", "}");
        }

        public IDisposable PushIndent(string start, string end)
        {
            WriteLine(start);
            ++currentIndent;
            return new IndentContext(this, end);
        }

        /// <summary>
        /// With attributes style="x" and class c, the join gives style="x" class="c", and the
        /// leading space produces the opening tag &lt;div style="x" class="c"&gt; and the closing
        /// tag &lt;/div&gt;; with neither, the result is &lt;div&gt;.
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

            return PushIndent($"<{tag}{attributes}>", $"</{tag}>");
        }

        /// <summary>
        /// Indentation is written on every call, so several Write calls on one line each add it.
        /// </summary>
        public void Write(string text)
        {
            WriteIndentation();
            writer.Write(text);
        }

        /// <summary>
        /// Writes only a line break, with no indentation.
        /// </summary>
        public void WriteLine()
        {
            writer.WriteLine();
        }

        public void WriteLine(string line)
        {
            WriteIndentation();
            writer.WriteLine(line);
        }

        public void WriteLines(params string[] lines)
        {
            WriteLines((IEnumerable<string>)lines);
        }

        public void WriteLines(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                WriteLine(line);
            }
        }

        private void PopIndent()
        {
            // The level never drops below zero, so an extra pop leaves it at zero.
            currentIndent = Math.Max(--currentIndent, 0);
        }

        private void WriteIndentation()
        {
            // With the default settings, level 2 writes 8 spaces.
            writer.Write(new string(indentChar, currentIndent * indentCharCount));
        }

        private class IndentContext : IDisposable
        {
            private readonly string endLine;

            private HtmlWriter writer;

            public IndentContext(HtmlWriter writer, string endLine)
            {
                this.writer = writer;
                this.endLine = endLine;
            }

            public void Dispose()
            {
                // The level is lowered before the end line is written, so the closing tag lines up
                // with its opening tag.
                writer?.PopIndent();
                writer.WriteLine(endLine);
                writer = null;
            }
        }
    }
}
