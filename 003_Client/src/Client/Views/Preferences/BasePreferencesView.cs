/*
 * Base GTK Box for preference pages, carrying the page's Title and an overridable Cancel that does
 * nothing.
 */
using Daldevel.RemoteDesktopManager;
using Gtk;
using System;

namespace Client.Views.Preferences
{
    public class BasePreferencesView : Box
    {
        protected BasePreferencesView(IntPtr handle) : base(handle)
        {
        }

        public string Title { get; protected set; }

        public virtual void Cancel()
        {
        }
    }
}
