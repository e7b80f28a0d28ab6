/*
 * Shows a dashboard page that matches the entry selected in a connection source, using a GTK
 * stack. Each kind of entry has its own dashboard view, created with this object. A view is added
 * to the stack under its DashboardName the first time it is needed, then made the visible page.
 * RefreshDashboard picks the page, and after any switch it loads the active dashboard with the
 * current connection. SetControlStates passes a state refresh to that same dashboard.
 */
using System.Collections.Generic;

using Gtk;
using Gdk;
using Pango;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

using Client.Translation;
using Client.Helpers;
using Client.Menus;
using Client.Enums;
using Client.Views.Dashboard;

namespace Client.Views.Embedded
{
    [Translatable(true)]
    public class EmbeddedDashboardView : Stack
    {
        /// <summary>
        /// All dashboards are built up front, but each joins the stack only on its first switch.
        /// </summary>
        private readonly BaseDashboardView rootView = new DashboardRootView();
        private readonly BaseDashboardView connectionView = new DashboardConnectionView();
        private readonly BaseDashboardView credentialView = new DashboardCredentialView();
        private readonly BaseDashboardView dataEntryView = new DashboardDataEntryView();
        private readonly BaseDashboardView documentView = new DashboardDocumentView();
        private readonly BaseDashboardView groupView = new DashboardGroupView();
        private readonly BaseDashboardView unsupportedView = new DashboardUnsupportedConnectionView();
        /// <summary>
        /// Null until the first switch, which is why the methods that use it check for null.
        /// </summary>
        private BaseDashboardView activeDashboard;

        public void RefreshDashboard(IConnectionSource source)
        {
            var connection = source.CurrentConnectionWithGroup;

            // An unsupported type shows its own page and skips the other checks and the loading
            // step.
            if (connection != null && !SupportManager.IsSupported(ConnectionTypeManager.GetDescriptor(connection)))
            {
                SwitchToDashboard(unsupportedView);
                return;
            }
            
            // Every later check also requires the root not to be selected, so the root page wins
            // whenever it is selected.
            if (source.IsConnectionRootSelected)
            {
                SwitchToDashboard(rootView);
            }

            // The checks run in sequence without else, so if a connection matches more than one
            // type the last matching one is shown. If none matches, the page shown before stays
            // active.
            if (IsConnectionSelected(connection) && !source.IsConnectionRootSelected)
            {
                SwitchToDashboard(connectionView);
            }

            if (IsGroupSelected(connection) && !source.IsConnectionRootSelected)
            {
                SwitchToDashboard(groupView);
            }

            if (IsCredentialSelected(connection) && !source.IsConnectionRootSelected)
            {
                SwitchToDashboard(credentialView);
            }

            if (IsDataEntrySelected(connection) && !source.IsConnectionRootSelected)
            {
                SwitchToDashboard(dataEntryView);
            }

            if (IsDocumentSelected(connection) && !source.IsConnectionRootSelected)
            {
                SwitchToDashboard(documentView);
            }

            // The active dashboard is reloaded even when no switch happened; connection may be
            // null here, for example when the root is selected.
            if (!(activeDashboard is null))
            {
                activeDashboard.LoadConnectionViews(connection);
                activeDashboard.SetConnectionInfo(connection);
            }
        }

        public void SetControlStates()
        {
            // Does nothing until a dashboard has been shown.
            if (activeDashboard != null)
            {
                activeDashboard.SetControlState();
            }
        }

        private bool IsDocumentSelected(Connection connection)
        {
            return ConnectionDefinitionManager.IsDocumentType(connection);
        }
        private bool IsConnectionSelected(Connection connection)
        {
            // VPN connections count as session types but are excluded here, so they do not open
            // the connection page.
            return ConnectionDefinitionManager.IsSessionType(connection) && !IsVPNSelected(connection);
        }
        private bool IsCredentialSelected(Connection connection)
        {
            return ConnectionDefinitionManager.IsCredentialType(connection);
        }
        private bool IsDataEntrySelected(Connection connection)
        {
            return ConnectionDefinitionManager.IsDataEntryType(connection);
        }
        private bool IsGroupSelected(Connection connection)
        {
            return ConnectionDefinitionManager.IsGroupType(connection);
        }
        private bool IsVPNSelected(Connection connection)
        {
            // A null selection is not a VPN.
            if (connection == null) return false;
            return connection.ConnectionType == ConnectionType.VPN;
        }

        private void SwitchToDashboard(BaseDashboardView dashboard)
        {
            // Returning early keeps the same page from being looked up and shown again.
            if (activeDashboard == dashboard)
            {
                return;
            }

            string pageName = string.Empty;

            // Searches the stack's current pages; an empty name after the loop means this
            // dashboard has not been added yet.
            foreach (var child in Children)
            {
                if (child is BaseDashboardView baseDashboard && baseDashboard == dashboard)
                {
                    pageName = dashboard.DashboardName;
                }
            }

            if (pageName == string.Empty)
            {
                pageName = dashboard.DashboardName;

                // Added under its DashboardName, the same name used to show it below.
                AddNamed(dashboard, pageName);
            }

            activeDashboard = dashboard;

            // No transition, so the page changes at once.
            SetVisibleChildFull(pageName, StackTransitionType.None);
        }
    }
}
