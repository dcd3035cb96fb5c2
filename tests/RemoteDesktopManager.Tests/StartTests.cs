using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace RemoteDesktopManager.Tests
{
    // Starts the built program as a user does, under its own Xvfb with fresh home/configuration/data folders.
    public class StartTests
    {
        private const string MainWindowName = "Remote Desktop Manager";

        [Fact]
        public void FirstStartCreatesAndOpensTheLocalDataSourceAndClosingTheWindowEndsTheProgram()
        {
            string home = Path.Combine(Path.GetTempPath(), "rdm-start-" + Guid.NewGuid().ToString("N"));
            string display = FreeDisplay();
            Process xvfb = null, app = null;
            try
            {
                xvfb = Run("Xvfb", display + " -screen 0 1280x900x24 -nolisten tcp", null);
                // Xvfb creates this socket once it accepts clients; Substring drops the leading
                // ':'.
                Wait(() => File.Exists("/tmp/.X11-unix/X" + display.Substring(1)), 20, "Xvfb did not start");

                string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(StartTests).Assembly.CodeBase).LocalPath), "RemoteDesktopManager.exe");
                app = Run("mono", "--debug \"" + exe + "\"", new Dictionary<string, string>
                {
                    ["DISPLAY"] = display, ["HOME"] = home, ["XDG_CONFIG_HOME"] = home + "/.config",
                    ["XDG_DATA_HOME"] = home + "/.local/share", ["XDG_CACHE_HOME"] = home + "/.cache"
                });

                // The licence check stays in force: the registration dialog comes first and the user cancels it.
                string mainWindow = null;
                // Each pass dismisses a visible registration dialog and fails at once if the
                // program has ended.
                Wait(() =>
                {
                    Assert.False(app.HasExited, "the program ended at start");
                    string registration = XdoTool(display, "search --onlyvisible --name ^Registration$");
                    if (registration != "")
                        XdoTool(display, "windowfocus --sync " + registration.Split('\n')[0] + " key Escape");
                    mainWindow = XdoTool(display, "search --onlyvisible --name \"^" + MainWindowName + "$\"");
                    return mainWindow != "";
                }, 120, "the main window did not open");

                string optionFile = Path.Combine(home, ".config/RemoteDesktopManager/RemoteDesktopManager.cfg");
                string database = Path.Combine(home, ".local/share/RemoteDesktopManager/Connections.db");
                Wait(() => File.Exists(optionFile) && File.Exists(database), 30, "options file or Connections.db missing");

                // The options hold one data source: the local SQLite one on that file; the start opened it (made its tables).
                XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
                var dataSource = Assert.Single(XDocument.Load(optionFile).Root.Element("DataSources").Elements());
                Assert.Equal("SQLiteConnectionDataSource", (string)dataSource.Attribute(xsi + "type"));
                Assert.Equal(database, (string)dataSource.Element("Database"));
                Assert.Contains("Connections", Tables(database));
                Assert.Contains("DatabaseInfo", Tables(database));

                // Closing the main window (the window manager's close) ends the program.
                CloseWindow(display, long.Parse(mainWindow.Split('\n')[0]));
                Assert.True(app.WaitForExit(30000), "the program did not end when its window was closed");
            }
            finally
            {
                // The program is stopped before Xvfb, since it uses that display. If SIGTERM does
                // not work within 5 s, Kill sends SIGKILL.
                foreach (var process in new[] { app, xvfb }.Where(p => p != null))
                {
                    if (!process.HasExited)
                        kill(process.Id, 15); // SIGTERM: Xvfb then removes its lock and socket
                    if (!process.WaitForExit(5000))
                        process.Kill();
                }

                // Cleanup errors are ignored so they cannot hide the test's own result.
                try { Directory.Delete(home, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        private static string FreeDisplay()
        {
            // This uses displays 80 to 99, skipping any with a socket or lock file. First throws
            // if all are taken.
            int number = Enumerable.Range(80, 20).First(n => !File.Exists("/tmp/.X11-unix/X" + n) && !File.Exists("/tmp/.X" + n + "-lock"));
            return ":" + number;
        }

        private static Process Run(string file, string arguments, Dictionary<string, string> environment, Action<string> output = null)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var pair in environment ?? new Dictionary<string, string>())
                info.EnvironmentVariables[pair.Key] = pair.Value;

            var process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) output?.Invoke(e.Data); };
            // Standard error is read and discarded so that a full pipe cannot block the child.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static string XdoTool(string display, string arguments)
        {
            var output = new StringBuilder();
            var process = Run("xdotool", arguments, new Dictionary<string, string> { ["DISPLAY"] = display }, line => { lock (output) output.AppendLine(line); });
            // After a kill, the parameterless WaitForExit also waits for the redirected output to
            // end, so no late line is lost.
            if (!process.WaitForExit(10000))
                process.Kill();
            process.WaitForExit();
            // Output lines arrive on another thread. The result is empty when xdotool finds no
            // window; otherwise it is one window id per line.
            lock (output)
                return output.ToString().Trim();
        }

        private static void Wait(Func<bool> condition, int seconds, string message)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is checked before the timeout, so a condition that is already true
                // never fails.
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, message);
                Thread.Sleep(500);
            }
        }

        private static List<string> Tables(string database)
        {
            // The database is opened read-only so that the check does not write to the program's
            // file.
            using (var connection = new SqliteConnection("Data Source=" + database + ";Read Only=True"))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                using (var reader = command.ExecuteReader())
                {
                    var tables = new List<string>();
                    while (reader.Read())
                        tables.Add(reader.GetString(0));
                    return tables;
                }
            }
        }

        // What a window manager does on the close button: a WM_DELETE_WINDOW message (xdotool 3.2016 has no such command).
        private static void CloseWindow(string display, long window)
        {
            // XSendEvent only queues the event. XCloseDisplay flushes it to the server.
            IntPtr x = XOpenDisplay(display);
            Assert.NotEqual(IntPtr.Zero, x);
            var message = new XClientMessageEvent
            {
                type = 33, display = x, window = new IntPtr(window), format = 32,
                message_type = XInternAtom(x, "WM_PROTOCOLS", false), data0 = XInternAtom(x, "WM_DELETE_WINDOW", false)
            };
            // With an empty event mask, the X server sends the event to the client that created
            // the window, which is the program.
            XSendEvent(x, message.window, false, IntPtr.Zero, ref message);
            XCloseDisplay(x);
        }

        /// <summary>
        /// The IntPtr fields take the width of C long and XID, so the sequential layout follows
        /// Xlib's XClientMessageEvent on 64-bit Linux.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display, window, message_type;
            public int format;
            public IntPtr data0, data1, data2, data3, data4;
        }

        [DllImport("libc")] private static extern int kill(int pid, int signal);
        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent message);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
    }
}
