/*
 * Builds the dashboard panel loaded from the DashboardDataEntryView builder definition, offering
 * password viewing, editing and four copy actions. The constructor binds the named controls and
 * fills actionContainer with an action list restricted to those six types. It also puts a
 * secondary view with overview and logs options in the split view's second pane. After
 * construction, SetConnectionInfo sets the header, and SetControlState syncs the buttons with the
 * main form's tree source.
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
    public class DashboardDataEntryView : BaseDashboardView
    {
        [Builder.Object] private readonly Paned splitView;
        [Builder.Object] private readonly Viewport actionContainer;
        [Builder.Object] private readonly Image connectionImage;
        [Builder.Object] private readonly Label connectionName;

        private readonly DashboardActionList actionList;

        public DashboardDataEntryView()
            : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardDataEntryView"))
        { }

        /// <summary>
        /// Takes the builder as a parameter so the base constructor can wrap its MainView object
        /// before this body binds the fields.
        /// </summary>
        private DashboardDataEntryView(Builder builder)
            : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;
            AllowedActions = new List<DashboardActionType>
                {
                    DashboardActionType.VIEW_PASSWORD, DashboardActionType.EDIT_SESSION, DashboardActionType.COPY_USERNAME_PASSWORD,
                    DashboardActionType.COPY_USERNAME, DashboardActionType.COPY_PASSWORD, DashboardActionType.COPY_DOMAIN
                };

            actionList = new DashboardActionList(AllowedActions);
            SecondaryView = new DashboardSecondaryView(new List<DashboardViewsOption>
            {
                DashboardViewsOption.OVERVIEW,
                DashboardViewsOption.LOGS
            });

            actionContainer.Add(actionList);
            // Add2 places the secondary view in the second pane of the Paned.
            splitView.Add2(SecondaryView);

            ShowAll();
        }

        public override void SetConnectionInfo(Connection connection)
        {
            // Returns before touching the header when connection is null, so the header keeps its
            // earlier content.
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
