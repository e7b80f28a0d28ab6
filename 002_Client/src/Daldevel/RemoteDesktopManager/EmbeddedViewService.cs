/*
 * Serves the embedded view interface mostly by handing each call to the static
 * EmbeddedViewManager, and holds no state beyond three get-only properties. Nothing assigns those
 * properties, so ConnectionCount, CurrentConnection and IsDashboardCurrent always return 0, null
 * and false.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using System;

namespace Daldevel.RemoteDesktopManager
{
    public class EmbeddedViewService: IEmbeddedViewService
    {
        #region IEmbeddedViewService interface implementation
        public int ConnectionCount { get; }

        public Connection CurrentConnection { get; }

        /// <summary>
        /// Each read returns whatever the manager holds at that moment.
        /// </summary>
        public IEmbeddedConnectionConnected[] EmbeddedConnectionsConnected
        {
            get
            {
                return EmbeddedViewManager.EmbeddedConnectionsConnected;
            }
        }

        public bool IsDashboardCurrent { get; }

        public string ServiceName
        {
            get
            {
                return "EmbeddedViewService";
            }
        }

        public bool CanUnhideConnection(Connection connection)
        {
            return EmbeddedViewManager.CanUnhideConnection(connection);
        }

        public void Close(IForm childForm)
        {
            // The as cast passes the form on only when it is a connection container; any other
            // form reaches the manager as null.
            EmbeddedViewManager.Close(childForm as Client.Interfaces.IFormConnectionContainer);
        }

        public void FocusDashboard()
        {
            // The dashboard and session tool members of this service throw
            // NotImplementedException when called.
            throw new NotImplementedException();
        }

        public IBaseEmbeddedView GetEmbeddedView(Connection connection)
        {
            return EmbeddedViewManager.GetEmbeddedView(connection);
        }

        public IBaseEmbeddedView GetEmbeddedView(EmbeddedConnectionResult embeddedConnectionResult)
        {
            return EmbeddedViewManager.GetEmbeddedView(embeddedConnectionResult);
        }

        public bool HasOpenedConnections()
        {
            // Reads the manager's property on each call.
            return EmbeddedViewManager.HasOpenedConnections;
        }

        public void LoadRootDashboardHtml(bool doQuickLoad)
        {
            throw new NotImplementedException();
        }

        public void OpenReportViewer(ReportDescriptor descriptor, ReportResult reportResult, Core.Graphics.IImage image)
        {
            // The report viewer opens as a new embedded view with no connection, in edit mode,
            // with the given image passed through to the manager.
            EmbeddedViewManager.Open(null, new Client.Views.Embedded.EmbeddedReportViewerView(descriptor, reportResult), false, OpenConnectionMode.Edit, false, image);
        }

        public void ReloadSessionTools()
        {
            throw new NotImplementedException();
        }

        public void Tick()
        {
            // The embedded views of this client have no work to do on the tick.
        }
        #endregion
    }
}
