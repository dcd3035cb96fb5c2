using System;
using System.Diagnostics;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The running application: its name, version and descriptor; event pumping and restart.</summary>
    public static class ApplicationManager
    {
        private static readonly Lazy<LinuxApplicationDescriptor> descriptor = new Lazy<LinuxApplicationDescriptor>(() => new LinuxApplicationDescriptor());

        public static string ApplicationName => Descriptor.ApplicationName;

        public static IApplicationDescriptor Descriptor => descriptor.Value;

        /// <summary>This program is Remote Desktop Manager itself (not a tool built on its core).</summary>
        public static bool IsRemoteDesktopManager => true;

        /// <summary>The version of the program, as "major.minor.build.revision".</summary>
        public static string Version => (typeof(ApplicationManager).Assembly.GetName().Version ?? new Version(1, 0, 0, 0)).ToString();

        /// <summary>Lets the user interface handle its pending events (on its thread, once it runs).</summary>
        public static void DoEvents()
        {
            if (!ThreadManager.IsMainThread || Gdk.Display.Default == null)
            {
                return;
            }

            int guard = 0;
            while (Gtk.Application.EventsPending() && guard++ < 1000)
            {
                Gtk.Application.RunIteration(false);
            }
        }

        /// <summary>Starts the program again with the same arguments, then ends this instance.</summary>
        public static void RestartApplication()
        {
            string[] args = Environment.GetCommandLineArgs();
            string program = FileManager.ExecutablePath;
            string arguments = string.Join(" ", args.Skip(1).Select(Quote));
            var start = Type.GetType("Mono.Runtime") != null
                ? new ProcessStartInfo("mono", Quote(program) + (arguments.Length > 0 ? " " + arguments : string.Empty))
                : new ProcessStartInfo(program, arguments);
            start.UseShellExecute = false;
            Process.Start(start);

            if (Gdk.Display.Default != null)
            {
                Gtk.Application.Quit();
            }

            Environment.Exit(0);
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
