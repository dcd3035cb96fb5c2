using System;
using System.Diagnostics;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The running program: which application it is (its descriptor: names, web pages, file filters, licence
    /// product), its version, and the main-loop and restart operations.
    /// </summary>
    public static class ApplicationManager
    {
        /// <summary>The descriptor of the running application; set by the start-up code before anything reads it.</summary>
        public static IApplicationDescriptor Descriptor { get; set; }

        public static string ApplicationName => Descriptor?.ApplicationName ?? "Remote Desktop Manager";

        /// <summary>True for Remote Desktop Manager itself, not a companion tool sharing the code: this build makes only it.</summary>
        public static bool IsRemoteDesktopManager => true;

        public static string Version
        {
            get
            {
                Version version = (Assembly.GetEntryAssembly() ?? typeof(ApplicationManager).Assembly).GetName().Version;
                return version.ToString();
            }
        }

        /// <summary>Lets GTK handle the events waiting in its queue, so the screen stays alive during a long operation.</summary>
        public static void DoEvents()
        {
            while (Gtk.Application.EventsPending())
            {
                Gtk.Application.RunIteration(false);
            }
        }

        /// <summary>Starts a new instance of the program with the same arguments and quits this one.</summary>
        public static void RestartApplication()
        {
            string[] args = Environment.GetCommandLineArgs();
            string executable = Process.GetCurrentProcess().MainModule?.FileName ?? args[0];
            string arguments = string.Join(" ", Array.ConvertAll(args, a => "\"" + a.Replace("\"", "\\\"") + "\""));

            // Under Mono the process is the runtime: hand it the program's arguments (the assembly first) again.
            Process.Start(new ProcessStartInfo(executable, arguments) { UseShellExecute = false });
            Gtk.Application.Quit();
        }
    }
}
