/*
 * Builds the top-level dashboard panel with two action lists. The main list holds add and
 * vault-settings actions, and a separate admin list holds only ADMIN_SYSTEM_SETTINGS. The
 * secondary view gets a single ROOT_OVERVIEW option instead of overview and logs. This class does
 * not override SetConnectionInfo, so the base's empty version applies. SetControlState gives the
 * main list the main form's tree source and then refreshes both lists.
 */
using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Dashboard
{
    public class DashboardRootView : BaseDashboardView
    {

        [Builder.Object] private readonly Paned splitView;
        [Builder.Object] private readonly Viewport actionContainer;
        [Builder.Object] private readonly Viewport adminContainer;
        [Builder.Object] private readonly Image connectionImage;
        [Builder.Object] private readonly Label connectionName;

        private readonly DashboardActionList actionList;
        private readonly DashboardActionList adminList;

        public DashboardRootView()
            : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardRootView"))
        { }

        /// <summary>
        /// The builder is created by the public constructor and passed here so the base call can
        /// wrap its MainView widget.
        /// </summary>
        private DashboardRootView(Builder builder)
            : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

            AllowedActions = new List<DashboardActionType>
                {
                    DashboardActionType.ADD_ENTRY,
                    DashboardActionType.ADMIN_VAULT_SETTINGS,
                    DashboardActionType.ADD_SESSION,
                    DashboardActionType.ADD_FOLDER,
                    DashboardActionType.ADD_DATA_ENTRY,
                    DashboardActionType.ADD_CREDENTIALS
                };

            // Assigned here because the property is get-only, which limits assignment to the
            // constructor.
            AllowedAdminActions = new List<DashboardActionType>
                {
                    DashboardActionType.ADMIN_SYSTEM_SETTINGS,
                };

            actionList = new DashboardActionList(AllowedActions);
            // MaxChildrenPerLine is set in the object initializer, so it applies before adminList
            // is added to adminContainer.
            adminList = new DashboardActionList(AllowedAdminActions)
                {
                    MaxChildrenPerLine = 10
                };

            // Unlike the other dashboard views, only the root overview option is passed.
            SecondaryView = new DashboardSecondaryView(new List<DashboardViewsOption>
            {
                DashboardViewsOption.ROOT_OVERVIEW
            });

            actionContainer.Add(actionList);
            adminContainer.Add(adminList);

            splitView.Add2(SecondaryView);

            ShowAll();
        }

        private List<DashboardActionType> AllowedAdminActions { get; }

        public void LoadHtml(bool doQuickLoad)
        {
        }

        public override void SetControlState()
        {
            actionList.Source = UIManager.FrmMain.TreeSource;
            actionList.RefreshActionButtons();
            // adminList is refreshed without a Source assignment; only actionList receives the
            // TreeSource.
            adminList.RefreshActionButtons();
        }

        #region Async Functions

        private void LoadRootDashboardOverviewAsync()
        {
        }

        #endregion
    }
}
