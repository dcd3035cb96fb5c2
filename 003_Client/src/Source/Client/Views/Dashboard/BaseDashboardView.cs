/*
 * Serves as the GTK Box base for the dashboard views. Subclasses set DashboardName, AllowedActions
 * and SecondaryView in their constructors and override the two empty virtual hooks.
 */
using System;
using System.Collections.Generic;
using Client.Enums;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Dashboard
{
    public class BaseDashboardView : Box
    {
        public string DashboardName { get; protected set; }
        protected DashboardSecondaryView SecondaryView { get; set; }
        protected List<DashboardActionType> AllowedActions { get; set; }

        protected BaseDashboardView(IntPtr handle) : base(handle)
        {
        }

        public virtual void SetConnectionInfo(Connection connection)
        {
        }

        public virtual void SetControlState()
        {
        }

        public void LoadConnectionViews(Connection connection)
        {
            // Does nothing when a subclass never assigned SecondaryView.
            SecondaryView?.LoadConnectionViews(connection);
        }
    }
}
