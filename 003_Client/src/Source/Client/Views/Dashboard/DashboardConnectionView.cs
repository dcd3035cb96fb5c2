/*
 * Builds a dashboard panel from the DashboardConnectionView builder definition. The constructor
 * wraps the builder's MainView widget and binds the named controls. It then adds an action list
 * limited to four action types and puts a secondary view with overview and logs options in the
 * split view's second pane. SetConnectionInfo fills the header image and name. SetControlState
 * points the action list at the main form's tree source and refreshes its buttons.
 */
using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Dashboard
{
    public class DashboardConnectionView : BaseDashboardView
    {
        [Builder.Object] private readonly Paned splitView;
        [Builder.Object] private readonly Viewport actionContainer;
        [Builder.Object] private readonly Image connectionImage;
        [Builder.Object] private readonly Label connectionName;

        private readonly DashboardActionList actionList;

        public DashboardConnectionView()
            : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardConnectionView"))
        { }

        /// <summary>
        /// The builder is passed in rather than created here because the base constructor call
        /// needs its MainView handle before the body runs.
        /// </summary>
        private DashboardConnectionView(Builder builder)
            : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Yields "DashboardConnectionView" here; a subclass would report its own type name
            // instead.
            DashboardName = GetType().Name;
            AllowedActions = new List<DashboardActionType>
                {
                    DashboardActionType.OPEN_SESSION,
                    DashboardActionType.CLOSE_SESSION,
                    DashboardActionType.ADD_ENTRY,
                    DashboardActionType.EDIT_SESSION

                };

            actionList = new DashboardActionList(AllowedActions);
            SecondaryView = new DashboardSecondaryView(new List<DashboardViewsOption>
            {
                DashboardViewsOption.OVERVIEW,
                DashboardViewsOption.LOGS
            });

            actionContainer.Add(actionList);
            splitView.Add2(SecondaryView);

            ShowAll();
        }

        public override void SetConnectionInfo(Connection connection)
        {
            // A null connection leaves the previously shown image and name in place.
            if (connection == null)
                return;

            connectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            connectionName.Text = connection.Name;
        }

        public override void SetControlState()
        {
            actionList.Source = UIManager.FrmMain.TreeSource;
            actionList.RefreshActionButtons();
        }
    }
}
