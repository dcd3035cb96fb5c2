/*
 * Shows a dashboard for a connection that has no richer view, offering only the open, close and
 * edit session actions in an action list placed in the builder's viewport.
 */
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;

using Gtk;
using System.Collections.Generic;
using Label = Gtk.Label;

namespace Client.Views.Dashboard
{
    public class DashboardUnsupportedConnectionView : BaseDashboardView
    {
        [Builder.Object] private readonly Paned splitView;

        [Builder.Object] private readonly Viewport actionContainer;
        private readonly DashboardActionList actionList;

        public DashboardUnsupportedConnectionView() : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardUnsupportedConnectionView"))
        {
            
        }

        /// <summary>
        /// The builder's MainView object supplies the native handle, and Autoconnect must run first
        /// because it fills actionContainer.
        /// </summary>
        private DashboardUnsupportedConnectionView(Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            this.Translate();

            // DashboardName takes the runtime type name, and the same AllowedActions list is what
            // the action list is built from, so changing it changes the actions offered.
            DashboardName = GetType().Name;
            AllowedActions = new List<DashboardActionType>()
            {
                DashboardActionType.OPEN_SESSION,
                DashboardActionType.CLOSE_SESSION,
                DashboardActionType.EDIT_SESSION
            };

            actionList = new DashboardActionList(AllowedActions);
            actionContainer.Add(actionList);
        }
    }
}
