/*
 * Handles links with the rdm scheme inside the application, and ignores links with any other
 * scheme. Navigate reads the action from the URI host, matches it case-insensitively against
 * ProtocolHandlerAction and runs the matching handler. Handlers include selecting a connection,
 * approving or denying an access request, hiding or snoozing dashboard warnings, and starting
 * registration. Each rdm link, recognised or not, ends by refreshing the main form's dashboard.
 * GenerateOpenConnectionUri builds an Open-action link through ProtocolHandlerManager, the kind of
 * link ProcessOpen reads back.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class NavigationInternalManager
    {
        public static string GenerateOpenConnectionUri(Connection connection)
        {
            return ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open);
        }

        public static bool IsInternal(Uri uri)
        {
            // Uri.Scheme is reported in lower case, so links written as "RDM:" match as well.
            if (uri.Scheme == "rdm")
                return true;

            return false;
        }
        
        public static void Navigate(Uri uri)
        {
            if (!IsInternal(uri))
            {
                return;
            }
            
            var action = GetProtocolHandlerAction(uri.Host);

            switch (action)
            {
                case ProtocolHandlerAction.Open:
                    ProcessOpen(uri);
                    break;
                case ProtocolHandlerAction.ResetPasssword:
                case ProtocolHandlerAction.CredentialsViewer:
                    ProcessPam(uri, action);
                    break;
                case ProtocolHandlerAction.SaveAs:
                    ProcessSaveAs();
                    break;
                case ProtocolHandlerAction.SelectVault:
                    ProcessSelectVault();
                    break;
                case ProtocolHandlerAction.Report:
                    ProcessReport(uri);
                    break;
                case ProtocolHandlerAction.ViewActionMacro:
                    // The default parameter must be a Guid string, because the Guid constructor
                    // throws on a malformed value. The null-conditional call skips an unknown
                    // descriptor.
                    ReportManager.GetReportDescriptor(new Guid(ProtocolHandlerManager.ExtractUrlDefaultParameter(uri)))?.Execute();
                    break;
                case ProtocolHandlerAction.AccessRequests:
                    ActionManager.ShowAccessRequestList();
                    break;
                case ProtocolHandlerAction.ApproveAccessRequest:
                    ProcessApproveAccessRequest(uri);
                    break;
                case ProtocolHandlerAction.DenyAccessRequest:
                    ProcessDenyAccessRequest(uri);
                    break;
                case ProtocolHandlerAction.Refresh:
                    EmbeddedViewManager.RefreshDashboard(UIManager.FrmMain);
                    break;
                case ProtocolHandlerAction.ManageLicenses:
                    // License management opens only when RegistrationManager allows showing
                    // licenses.
                    if (RegistrationManager.CanShowLicenses()) ActionManager.ManageLicenses(true);
                    break;
                case ProtocolHandlerAction.DiscardWarning:
                    DashboardWarningManager.AddHiddenWarning(ProtocolHandlerManager.ExtractUrlDefaultParameter(uri));
                    break;
                case ProtocolHandlerAction.SnoozeWarning:
                    DashboardWarningManager.AddTemporaryHiddenWarning(ProtocolHandlerManager.ExtractUrlDefaultParameter(uri));
                    break;
                case ProtocolHandlerAction.RegisterProduct:
                    // A policy can switch off registration from links, and the dashboard is still
                    // refreshed afterwards.
                    if (!PolicyManager.Policy.DisableRegisterProduct)
                    {
                        ActionManager.RegisterVersion();
                    }

                    break;
                // Invalid and unhandled actions do nothing here but still reach the dashboard
                // refresh below.
                default:
                    break;
            }

            UIManager.FrmMain.RefreshDashboard();
        }
        
        private static Connection FindConnection(string parameterSession)
        {
            // The current data source is searched first, so a match there wins over one in the
            // private vault. The result is null when neither holds the session.
            return EngineCurrencyManager.DataSourceEngine.FindConnection(parameterSession) ??
                EngineCurrencyManager.PrivateVaultEngine.FindConnection(parameterSession);
        }

        private static ProtocolHandlerAction GetProtocolHandlerAction(string action)
        {
            // Matching ignores case because Uri.Host is lower-cased. Numeric hosts also parse,
            // since Enum.TryParse accepts numbers.
            if (!Enum.TryParse(action, true, out ProtocolHandlerAction protocol))
                return ProtocolHandlerAction.Invalid;

            return protocol;
        }

        private static void ProcessApproveAccessRequest(Uri uri)
        {
            var accessRequestId = ProtocolHandlerManager.ExtractAccessRequestIDParameter(uri);
            // Missing ids and unknown requests end quietly, with no message and no refresh of
            // connection states.
            if (string.IsNullOrEmpty(accessRequestId))
                return;
            var accessRequest = TemporaryAccessManager.GetAccessRequest(accessRequestId.ToGuid());
            if (accessRequest == null)
                return;

            // Connection states are recomputed before the view refresh, so the view reflects the
            // approval.
            TemporaryAccessManager.ApproveRequest(accessRequest);
            ConnectionStateManager.RefreshConnectionStates();
            UIManager.RefreshView();
        }

        private static void ProcessDenyAccessRequest(Uri uri)
        {
            var accessRequestId = ProtocolHandlerManager.ExtractAccessRequestIDParameter(uri);
            if (string.IsNullOrEmpty(accessRequestId))
                return;
            var accessRequest = TemporaryAccessManager.GetAccessRequest(accessRequestId.ToGuid());
            if (accessRequest == null)
                return;

            // Follows the same steps as approval, ending in a denial and the same two refreshes.
            TemporaryAccessManager.DenyRequest(accessRequest);
            ConnectionStateManager.RefreshConnectionStates();
            UIManager.RefreshView();
        }

        private static void ProcessOpen(Uri uri)
        {
            var session = ProtocolHandlerManager.ExtractSessionUrlOpenParameter(uri);
            var datasource = ProtocolHandlerManager.ExtractDataSourceUrlOpenParameter(uri);

            // A link without a session is ignored; a data source parameter that is not a Guid
            // leaves the current data source selected.
            if (string.IsNullOrEmpty(session))
                return;

            // The linked data source is selected before the connection lookup, which searches the
            // current data source first.
            if (Guid.TryParse(datasource, out var dataSourceId))
                Kernel.UIService.FrmMain.SelectDataSource(dataSourceId);

            var connection = FindConnection(session);
            // The connection may be null when neither engine knows the session, and it is passed
            // on as found.
            Kernel.UIService.FrmMain.SelectConnection(connection);
        }

        private static void ProcessPam(Uri uri, ProtocolHandlerAction action)
        {
        }
        private static void ProcessReport(Uri uri)
        {
        }
        private static void ProcessSaveAs()
        {
            ActionManager.SaveAsRootDashboardOverView();
        }

        private static void ProcessSelectVault()
        {
            ActionManager.ChangeCurrentRepository();
        }
    }
}
