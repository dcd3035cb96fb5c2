/*
 * Runs actions on the GTK main loop: BeginInvoke queues one to run as soon as possible, and Push
 * runs one once after a delay in milliseconds.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Hands work to the GTK main loop (see <see cref="ThreadManager"/>).</summary>
    public class ThreadTool : IThreadTool
    {
        public void BeginInvoke(Action action)
        {
            Gtk.Application.Invoke((sender, args) => action());
        }

        public void Push(Action action, int delay)
        {
            // A negative delay becomes 0, and returning false removes the timeout after one run.
            GLib.Timeout.Add((uint)Math.Max(0, delay), () =>
            {
                action();
                return false;
            });
        }
    }
}
