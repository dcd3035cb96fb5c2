using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Core.Console
{
    /// <summary>
    /// Runs a command line (ssh, sftp, a script) in the desktop's terminal window: the one named by $TERMINAL,
    /// else the first found of x-terminal-emulator, gnome-terminal, konsole, xfce4-terminal, mate-terminal, xterm.
    /// </summary>
    public static class TerminalLauncher
    {
        private static readonly string[] KnownTerminals = { "x-terminal-emulator", "gnome-terminal", "konsole", "xfce4-terminal", "mate-terminal", "xterm" };

        /// <summary>The terminal program to use; null when none is installed.</summary>
        public static string FindTerminal()
        {
            string configured = Environment.GetEnvironmentVariable("TERMINAL");
            if (!string.IsNullOrWhiteSpace(configured) && FindInPath(configured) != null)
            {
                return FindInPath(configured);
            }

            return KnownTerminals.Select(FindInPath).FirstOrDefault(p => p != null);
        }

        /// <summary>
        /// How to start the terminal running <paramref name="commandLine"/> through the shell; with
        /// <paramref name="pause"/> the window waits for Enter once the command ended.
        /// </summary>
        public static ProcessStartInfo CreateStartInfo(string commandLine, bool pause, string title = null)
        {
            string terminal = FindTerminal() ?? throw new InvalidOperationException("No terminal program was found (set $TERMINAL or install xterm).");
            string script = pause ? commandLine + "; printf '\\n[Press Enter to close]'; read _" : commandLine;
            string shellCommand = "/bin/sh -c " + QuoteArgument(script);
            string name = Path.GetFileName(terminal);
            string arguments;
            switch (name)
            {
                case "gnome-terminal":
                case "mate-terminal":
                    arguments = (string.IsNullOrEmpty(title) ? string.Empty : "--title=" + QuoteArgument(title) + " ") + "-- " + shellCommand;
                    break;
                case "xfce4-terminal":
                    arguments = (string.IsNullOrEmpty(title) ? string.Empty : "--title=" + QuoteArgument(title) + " ") + "-x " + shellCommand;
                    break;
                case "xterm":
                    arguments = (string.IsNullOrEmpty(title) ? string.Empty : "-T " + QuoteArgument(title) + " ") + "-e " + shellCommand;
                    break;
                default:
                    arguments = "-e " + shellCommand;
                    break;
            }

            return new ProcessStartInfo(terminal, arguments) { UseShellExecute = false };
        }

        /// <summary>Starts the terminal running the command; the terminal's process, or null when it could not start.</summary>
        public static Process Run(string commandLine, bool pause, string title = null)
        {
            return Process.Start(CreateStartInfo(commandLine, pause, title));
        }

        /// <summary>The argument in single quotes for /bin/sh (a quote inside becomes '\'').</summary>
        public static string QuoteArgument(string argument)
        {
            return "'" + (argument ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        private static string FindInPath(string program)
        {
            if (string.IsNullOrEmpty(program))
            {
                return null;
            }

            if (program.Contains("/"))
            {
                return File.Exists(program) ? program : null;
            }

            foreach (string folder in (Environment.GetEnvironmentVariable("PATH") ?? "/usr/bin:/bin").Split(':'))
            {
                if (string.IsNullOrEmpty(folder))
                {
                    continue;
                }

                string candidate = Path.Combine(folder, program);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }

            return null;
        }
    }
}
