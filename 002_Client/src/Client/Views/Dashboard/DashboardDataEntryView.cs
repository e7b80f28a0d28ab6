/*
 * Builds the dashboard panel for a data entry. It loads a GTK layout, adds a button list limited
 * to ten entry actions, and adds a secondary pane with Overview and Logs tabs. The constructor
 * connects and translates the builder widgets, then fills the action container and the split view.
 * SetConnectionInfo fills the header image and name. SetControlState points the action list at the
 * main form's tree source and then redraws its buttons.
 */
using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Daldevel.RemoteDesktopManager.Services;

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
            : this(BuilderHelper.CreateBuilder())
        {
        }

        private DashboardDataEntryView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // Autoconnect fills the Builder.Object fields, so it must run before splitView,
            // actionContainer or the header widgets are touched below.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

            // This same list instance is given to DashboardActionList and stays available through
            // AllowedActions, so both refer to one set of actions.
            AllowedActions = new List<DashboardActionType>
            {
                DashboardActionType.NAVIGATE_URL,
                DashboardActionType.VIEW,
                DashboardActionType.VIEW_PASSWORD,
                DashboardActionType.CHECK_IN,
                DashboardActionType.CHECK_OUT,
                DashboardActionType.EDIT_SESSION,
                DashboardActionType.COPY_USERNAME_PASSWORD,
                DashboardActionType.COPY_USERNAME,
                DashboardActionType.COPY_PASSWORD,
                DashboardActionType.COPY_DOMAIN
            };

            actionList = new DashboardActionList(AllowedActions);

            SecondaryView = new DashboardSecondaryView(new List<DashboardViewsOption>
            {
                DashboardViewsOption.OVERVIEW,
                DashboardViewsOption.LOGS,
            });

            actionContainer.Add(actionList);
            // The secondary view goes into the split view's second pane; the action list lives in
            // actionContainer from the loaded layout.
            splitView.Add2(SecondaryView);

            ShowAll();
        }

        public override void SetConnectionInfo(Connection connection)
        {
            // A null connection clears nothing, so the header keeps the image and name of the
            // previous connection.
            if (connection == null)
            {
                return;
            }

            connectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            connectionName.Text = connection.Name;
        }

        public override void SetControlState()
        {
            // Source is assigned again on every call, so the buttons are refreshed against the
            // tree source that is current at call time.
            actionList.Source = UIManager.FrmMain.TreeSource;
            actionList.RefreshActionButtons();
        }
    }
}
