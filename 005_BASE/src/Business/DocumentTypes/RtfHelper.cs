using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Plain text of an RTF document: its visible text, paragraphs and tabs kept, formatting dropped.</summary>
    public static class RtfHelper
    {
        // Groups whose content is not text of the document.
        private static readonly HashSet<string> skippedDestinations = new HashSet<string>(StringComparer.Ordinal)
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "objdata", "themedata", "colorschememapping",
            "datastore", "latentstyles", "listtable", "listoverridetable", "rsidtbl", "generator", "xmlnstbl", "header",
            "footer", "headerl", "headerr", "footerl", "footerr", "fldinst", "filetbl", "revtbl", "pgdsctbl", "mmathPr",
        };

        /// <summary>
        /// Example: "{\rtf1 Hello\par World}" gives "Hello", a newline, then "World". The space
        /// after \rtf1 and \par is consumed as a delimiter, and the unknown word rtf produces
        /// nothing.
        /// </summary>
        public static string ToText(string rtf)
        {
            // Null, empty, or text that does not begin with "{\rtf" after leading whitespace comes
            // back unchanged, null included.
            if (string.IsNullOrEmpty(rtf) || !rtf.TrimStart().StartsWith("{\\rtf", StringComparison.Ordinal))
            {
                return rtf;
            }

            var text = new StringBuilder();
            // Consecutive \'hh bytes collect here and are decoded together, so a character
            // spanning several bytes in the code page decodes as one.
            var bytes = new List<byte>();
            var states = new Stack<(bool Skip, int UnicodeSkip)>();
            bool skip = false;
            int unicodeSkip = 1;
            int pendingSkip = 0;
            // Code page 1252 applies until \ansicpg names another.
            Encoding encoding = GetEncoding(1252);
            int i = 0;

            // Decodes buffered bytes with the encoding in force. It runs before any other output
            // and at every brace, so the bytes keep their place in the text.
            void FlushBytes()
            {
                if (bytes.Count > 0)
                {
                    text.Append(encoding.GetString(bytes.ToArray()));
                    bytes.Clear();
                }
            }

            // Flushes first so decoded bytes stay ahead of this value. While skipping, nothing is
            // added.
            void Append(string value)
            {
                FlushBytes();
                if (!skip)
                {
                    text.Append(value);
                }
            }

            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (pendingSkip > 0 && c != '{' && c != '}')
                {
                    // Characters standing in for the last \u character.
                    pendingSkip--;
                    i += c == '\\' && i + 1 < rtf.Length && rtf[i + 1] == '\'' ? 4 : 1;
                    continue;
                }

                switch (c)
                {
                    case '{':
                        FlushBytes();
                        states.Push((skip, unicodeSkip));
                        i++;
                        // A group opening with "\*" is ignorable, so everything in it is skipped
                        // until its own '}' restores the saved flag.
                        if (rtf.Length > i + 1 && rtf[i] == '\\' && rtf[i + 1] == '*')
                        {
                            skip = true;
                            i += 2;
                        }

                        break;
                    case '}':
                        FlushBytes();
                        // A surplus '}' with an empty stack leaves the current state as it is.
                        if (states.Count > 0)
                        {
                            (skip, unicodeSkip) = states.Pop();
                        }

                        i++;
                        break;
                    case '\\':
                        i = ReadControl(rtf, i + 1, out string word, out int? parameter, out char symbol);
                        if (word == null)
                        {
                            if (symbol == '\'')
                            {
                                // Needs two hex digits. If they are missing or not hex, no byte is
                                // added and only the quote has been consumed.
                                if (i + 2 <= rtf.Length && int.TryParse(rtf.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int value))
                                {
                                    if (!skip)
                                    {
                                        bytes.Add((byte)value);
                                    }

                                    i += 2;
                                }
                            }
                            else if (symbol == '~')
                            {
                                Append("\u00A0");
                            }
                            else if (symbol == '-' || symbol == '_')
                            {
                                // An optional hyphen (\-) is dropped, and a non-breaking hyphen
                                // (\_) becomes U+2011.
                                Append(symbol == '_' ? "\u2011" : string.Empty);
                            }
                            else if (symbol == '\n' || symbol == '\r')
                            {
                                // A backslash before a raw line break counts as a paragraph break.
                                Append(Environment.NewLine);
                            }
                            else
                            {
                                // Other symbols, such as \\, \{ and \}, yield the character
                                // itself.
                                Append(symbol.ToString());
                            }

                            break;
                        }

                        if (skippedDestinations.Contains(word))
                        {
                            // Skipping lasts for the rest of the current group, since the flag is
                            // restored at its '}'.
                            skip = true;
                            break;
                        }

                        // Words not listed here, such as formatting words, produce no text.
                        switch (word)
                        {
                            case "ansicpg":
                                encoding = GetEncoding(parameter ?? 1252);
                                break;
                            case "par":
                            case "line":
                            case "row":
                            case "sect":
                            case "page":
                                Append(Environment.NewLine);
                                break;
                            case "tab":
                            case "cell":
                                Append("\t");
                                break;
                            case "emdash":
                                Append("\u2014");
                                break;
                            case "endash":
                                Append("\u2013");
                                break;
                            case "bullet":
                                Append("\u2022");
                                break;
                            case "lquote":
                                Append("\u2018");
                                break;
                            case "rquote":
                                Append("\u2019");
                                break;
                            case "ldblquote":
                                Append("\u201C");
                                break;
                            case "rdblquote":
                                Append("\u201D");
                                break;
                            case "uc":
                                unicodeSkip = parameter ?? 1;
                                break;
                            case "u":
                                int code = parameter ?? 0;
                                Append(((char)(code < 0 ? code + 65536 : code)).ToString());
                                // The next unicodeSkip non-brace characters are the fallback for
                                // readers without Unicode, so they are dropped.
                                pendingSkip = unicodeSkip;
                                break;
                        }

                        break;
                    case '\r':
                    // Raw line breaks in the RTF source are not text. Only control words make
                    // newlines.
                    case '\n':
                        i++;
                        break;
                    default:
                        FlushBytes();
                        if (!skip)
                        {
                            text.Append(c);
                        }

                        i++;
                        break;
                }
            }

            FlushBytes();
            // Trailing line breaks are trimmed, so a final \par leaves no empty line.
            return text.ToString().TrimEnd('\r', '\n');
        }

        /// <summary>Reads a control word and its parameter, or a control symbol, after a backslash; gives the index after it.</summary>
        private static int ReadControl(string rtf, int i, out string word, out int? parameter, out char symbol)
        {
            word = null;
            parameter = null;
            symbol = '\0';
            // A backslash at the very end of the input gives no word and the symbol '\0'.
            if (i >= rtf.Length)
            {
                return i;
            }

            if (!char.IsLetter(rtf[i]))
            {
                symbol = rtf[i];
                return i + 1;
            }

            int start = i;
            while (i < rtf.Length && char.IsLetter(rtf[i]))
            {
                i++;
            }

            word = rtf.Substring(start, i - start);
            int numberStart = i;
            if (i < rtf.Length && rtf[i] == '-')
            {
                i++;
            }

            while (i < rtf.Length && char.IsDigit(rtf[i]))
            {
                i++;
            }

            if (i > numberStart && int.TryParse(rtf.Substring(numberStart, i - numberStart), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                parameter = value;
            }

            // One space ends the control word and belongs to it.
            if (i < rtf.Length && rtf[i] == ' ')
            {
                i++;
            }

            return i;
        }

        /// <summary>
        /// Code page numbers that are invalid, or unknown to the runtime, throw ArgumentException
        /// (or a subclass of it) or NotSupportedException. Both fall back to code page 28591.
        /// </summary>
        private static Encoding GetEncoding(int codePage)
        {
            try
            {
                return Encoding.GetEncoding(codePage);
            }
            catch (ArgumentException)
            {
                return Encoding.GetEncoding(28591);
            }
            catch (NotSupportedException)
            {
                return Encoding.GetEncoding(28591);
            }
        }
    }
}
