/*
 * Builds the dashboard for a connection type without a dedicated view. Its action list offers only
 * open session, close session and edit. Unlike the other dashboards, it creates no secondary view,
 * does not call ShowAll, and does not override SetConnectionInfo or SetControlState.
 */
using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Gtk;

namespace Client.Views.Dashboard
{
    public class DashboardUnsupportedConnectionView : BaseDashboardView
    {
        [Builder.Object] private readonly Paned splitView;
        [Builder.Object] private readonly Viewport actionContainer;

        private readonly DashboardActionList actionList;

        public DashboardUnsupportedConnectionView()
            : this(BuilderHelper.CreateBuilder())
        {
        }

        private DashboardUnsupportedConnectionView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

            AllowedActions = new List<DashboardActionType>
            {
                DashboardActionType.OPEN_SESSION,
                DashboardActionType.CLOSE_SESSION,
                DashboardActionType.EDIT_SESSION
            };

            actionList = new DashboardActionList(AllowedActions);

            // Only the action container is filled here; splitView is bound by the builder but gets
            // no second pane.
            actionContainer.Add(actionList);
        }
    }
}
