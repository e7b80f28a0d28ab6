/*
 * Base GTK box for dashboard panels. It holds a display name, a secondary view and the list of
 * action types that subclasses fill in. SetConnectionInfo and SetControlState do nothing here
 * until a subclass overrides them. LoadConnectionViews only forwards the connection to the
 * secondary view.
 */
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using System.Collections.Generic;
using Client.Enums;

namespace Client.Views.Dashboard
{
    public class BaseDashboardView : Box
    {
        protected BaseDashboardView(System.IntPtr handle) : base(handle) { }
        
        public string DashboardName { get; protected set; }
        protected DashboardSecondaryView SecondaryView { get; set; }
        protected List<DashboardActionType> AllowedActions { get; set; }
        
        public virtual void SetConnectionInfo(Connection connection) { }

        public virtual void SetControlState() { }
        
        public void LoadConnectionViews(Connection connection) 
        {
            // A subclass that never assigns SecondaryView makes this call a silent no-op rather
            // than a null dereference.
            if (SecondaryView != null)
                SecondaryView.LoadConnectionViews(connection);
        }
    }
}
