using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Types a key sequence (SendKeys syntax: plain characters, {KEY} names, +^% modifiers, ( ) groups) into the
    /// focused window, after replacing the entry's variables ($USERNAME$, $PASSWORD$ only when allowed, ...).
    /// </summary>
    public static class SendKeyManager
    {
        /// <summary>
        /// Sends <paramref name="sequence"/> one key at a time, waiting <paramref name="delay"/> ms between keys and
        /// <paramref name="commandDelay"/> ms after each command (an {ENTER} or a new line).
        /// </summary>
        public static void Send(string sequence, int delay, int commandDelay, Connection connection, bool includePassword)
        {
            if (string.IsNullOrEmpty(sequence))
            {
                return;
            }

            // Variables are replaced before tokenizing, so a value holding + ^ % { or ( is read as
            // SendKeys syntax, not typed as is.
            string keys = connection == null ? sequence : VariableManager.ReplaceVariables(sequence, connection, 0, includePassword);
            foreach (string token in Tokenize(keys))
            {
                SendKeys.SendWait(token);
                // Each key is pushed through before the next one and before the pause.
                SendKeys.Flush();
                // "~" is the SendKeys name of ENTER. Only a bare ENTER matches, so "+{ENTER}"
                // waits the plain key delay.
                bool isCommandEnd = token == "{ENTER}" || token == "~";
                Wait(isCommandEnd ? commandDelay : delay);
            }
        }

        public static void SendEnter()
        {
            SendKeys.SendWait("{ENTER}");
        }

        /// <summary>Splits a SendKeys sequence into its keystrokes, each with its modifiers; a new line becomes {ENTER}.</summary>
        private static IEnumerable<string> Tokenize(string keys)
        {
            var modifiers = new StringBuilder();
            int i = 0;
            while (i < keys.Length)
            {
                char c = keys[i];
                string token;
                // A carriage return is dropped so that "\r\n" gives one {ENTER}, not two.
                if (c == '\r')
                {
                    i++;
                    continue;
                }

                // Modifiers collect until the next key and go with it. Modifiers at the very end
                // are never sent.
                if (c == '+' || c == '^' || c == '%')
                {
                    modifiers.Append(c);
                    i++;
                    continue;
                }

                if (c == '\n')
                {
                    token = "{ENTER}";
                    i++;
                }
                else if (c == '{')
                {
                    // "{}}" is a literal brace; otherwise up to the next closing brace.
                    int end = keys.IndexOf('}', i + 2 <= keys.Length ? i + 2 : i + 1);
                    // An unclosed brace takes the rest of the sequence as one token.
                    end = end < 0 ? keys.Length - 1 : end;
                    token = keys.Substring(i, end - i + 1);
                    i = end + 1;
                }
                else if (c == '(')
                {
                    // A group runs to the first ')', e.g. "+(ab)" is sent as one token "+(ab)".
                    int end = keys.IndexOf(')', i);
                    end = end < 0 ? keys.Length - 1 : end;
                    token = keys.Substring(i, end - i + 1);
                    i = end + 1;
                }
                else
                {
                    token = c.ToString();
                    i++;
                }

                yield return modifiers + token;
                // Cleared after each key so that "^ab" holds Ctrl for "a" only.
                modifiers.Clear();
            }
        }

        /// <summary>
        /// Zero or a negative delay means no pause.
        /// </summary>
        private static void Wait(int milliseconds)
        {
            if (milliseconds > 0)
            {
                Thread.Sleep(milliseconds);
            }
        }
    }
}
