using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Helpers the business classes share: "host:port" strings (IPv6 addresses in brackets), outside processes,
    /// and the date ranges of the log filters.
    /// </summary>
    public static class BusinessHelper
    {
        /// <summary>"host:port"; the host alone when there is no port.</summary>
        public static string AddPortToHost(string host, int port)
        {
            return port > 0 ? BuildHost(host, port) : host;
        }

        public static string BuildHost(string host, int port)
        {
            host = TrimPort(host) ?? string.Empty;
            if (port <= 0)
            {
                return host;
            }

            // A bare IPv6 address needs brackets before a port can follow it.
            if (host.IndexOf(':') >= 0 && !host.StartsWith("[", StringComparison.Ordinal))
            {
                host = "[" + host + "]";
            }

            return host + ":" + port.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The port of "host:port", "[v6]:port" or a URL; -1 without one.</summary>
        public static int ExtractPort(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return -1;
            }

            host = host.Trim();
            if (host.Contains("://"))
            {
                return Uri.TryCreate(host, UriKind.Absolute, out var uri) && !uri.IsDefaultPort ? uri.Port : -1;
            }

            string portText;
            if (host.StartsWith("[", StringComparison.Ordinal))
            {
                int end = host.IndexOf(']');
                if (end < 0 || end + 1 >= host.Length || host[end + 1] != ':')
                {
                    return -1;
                }

                portText = host.Substring(end + 2);
            }
            else
            {
                int colon = host.LastIndexOf(':');
                // More than one colon without brackets: an IPv6 address, not a port.
                if (colon < 0 || host.IndexOf(':') != colon)
                {
                    return -1;
                }

                portText = host.Substring(colon + 1);
            }

            return int.TryParse(portText, NumberStyles.None, CultureInfo.InvariantCulture, out int port) && port > 0 && port <= 65535 ? port : -1;
        }

        /// <summary>The host of "host:port" or "[v6]:port" without the port (a URL is kept whole).</summary>
        public static string TrimPort(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return host;
            }

            host = host.Trim();
            if (host.Contains("://"))
            {
                return host;
            }

            if (host.StartsWith("[", StringComparison.Ordinal))
            {
                int end = host.IndexOf(']');
                return end > 0 ? host.Substring(1, end - 1) : host;
            }

            int colon = host.LastIndexOf(':');
            if (colon < 0 || host.IndexOf(':') != colon)
            {
                return host;
            }

            return int.TryParse(host.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out _) ? host.Substring(0, colon) : host;
        }

        /// <summary>Whether the process ended (true too for a process object no longer bound to a running program).</summary>
        public static bool HasExited(Process process)
        {
            if (process == null)
            {
                return true;
            }

            try
            {
                return process.HasExited;
            }
            catch (InvalidOperationException)
            {
                return true;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes the process start with administrator rights: through pkexec, which asks the user for the
        /// password with the desktop's own dialog.
        /// </summary>
        public static void SetProcessStartInfoForRunAsAdmin(ProcessStartInfo processStartInfo)
        {
            if (processStartInfo == null || string.Equals(processStartInfo.FileName, "pkexec", StringComparison.Ordinal))
            {
                return;
            }

            string program = processStartInfo.FileName;
            if (!program.StartsWith("\"", StringComparison.Ordinal) && program.IndexOf(' ') >= 0)
            {
                program = "\"" + program + "\"";
            }

            processStartInfo.Arguments = string.IsNullOrEmpty(processStartInfo.Arguments) ? program : program + " " + processStartInfo.Arguments;
            processStartInfo.FileName = "pkexec";
            processStartInfo.UseShellExecute = false;
        }

        /// <summary>
        /// Runs a command line through the shell. With <paramref name="pause"/> it runs in a terminal window that
        /// stays open until the user presses Enter. Waits up to <paramref name="timeout"/> seconds (0: no limit)
        /// when <paramref name="waitForExit"/>. Gives back the exit code, or -1 when not waited for or failed.
        /// </summary>
        public static int RunCommandLine(string commandLine, bool useDefaultWorkingDirectory, string workingDirectory, bool waitForExit, int timeout, bool showErrors, bool pause)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return -1;
            }

            try
            {
                ProcessStartInfo info = pause
                    ? Core.Console.TerminalLauncher.CreateStartInfo(commandLine, true)
                    : new ProcessStartInfo("/bin/sh", "-c " + Core.Console.TerminalLauncher.QuoteArgument(commandLine)) { UseShellExecute = false };

                if (!useDefaultWorkingDirectory && !string.IsNullOrEmpty(workingDirectory) && Directory.Exists(workingDirectory))
                {
                    info.WorkingDirectory = workingDirectory;
                }

                using (var process = Process.Start(info))
                {
                    if (process == null || !waitForExit)
                    {
                        return -1;
                    }

                    if (timeout > 0)
                    {
                        if (!process.WaitForExit(timeout * 1000))
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        process.WaitForExit();
                    }

                    return process.ExitCode;
                }
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is InvalidOperationException || e is IOException)
            {
                if (showErrors)
                {
                    Kernel.UIService.ShowErrorMessage(e.Message);
                }

                return -1;
            }
        }

        /// <summary>
        /// Start of the period a log date filter covers (null: no lower bound). The filter is the log views'
        /// date filter enum: "Today", "Yesterday", "Last7Days", "Last30Days", "ThisMonth", "LastMonth", "ThisYear",
        /// "DateRange" (from <paramref name="custom"/>) or no filter.
        /// </summary>
        public static DateTime? GetStartDate<TFilter>(TFilter dateFilter, DateTime? custom = null) where TFilter : struct, Enum
        {
            DateTime today = DateTime.Today;
            switch (dateFilter.ToString())
            {
                case "Today":
                    return today;
                case "Yesterday":
                    return today.AddDays(-1);
                case "Last7Days":
                    return today.AddDays(-7);
                case "Last30Days":
                    return today.AddDays(-30);
                case "ThisMonth":
                    return today.AddDays(1 - today.Day);
                case "LastMonth":
                    return today.AddDays(1 - today.Day).AddMonths(-1);
                case "ThisYear":
                    return today.AddDays(1 - today.DayOfYear);
                case "DateRange":
                    return custom?.Date;
                default:
                    return null;
            }
        }

        /// <summary>End of the period a log date filter covers (null: no upper bound).</summary>
        public static DateTime? GetEndDate<TFilter>(TFilter dateFilter, DateTime? custom = null) where TFilter : struct, Enum
        {
            DateTime today = DateTime.Today;
            switch (dateFilter.ToString())
            {
                case "Today":
                case "Last7Days":
                case "Last30Days":
                case "ThisMonth":
                case "ThisYear":
                    return today.AddDays(1).AddTicks(-1);
                case "Yesterday":
                    return today.AddTicks(-1);
                case "LastMonth":
                    return today.AddDays(1 - today.Day).AddTicks(-1);
                case "DateRange":
                    return custom?.Date.AddDays(1).AddTicks(-1);
                default:
                    return null;
            }
        }
    }
}
