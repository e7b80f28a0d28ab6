/*
 * Tracks connections opened in embedded views. The service exposes the connection count, the
 * current connection, whether the dashboard is current, and one IEnumerable-free array entry per
 * opened connection. Embedded views are retrieved by connection or by connection result, and Tick
 * takes no arguments.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// A read-only view of one opened connection. HasEmbeddedView and IsConnected are separate
    /// flags, so the interface lets either be false while the other is true.
    /// </summary>
    public interface IEmbeddedConnectionConnected
    {
        Connection Connection { get; }
        bool HasEmbeddedView { get; }
        int TabPageIndex { get; }
        bool IsConnected { get; }
        OpenConnectionMode OpenConnectionMode { get; }
        DateTime StartTime { get; }
        string Title { get; }
    }

    public interface IEmbeddedViewService : IService
    {
        int ConnectionCount { get; }
        Connection CurrentConnection { get; }
        IEmbeddedConnectionConnected[] EmbeddedConnectionsConnected { get; }
        bool IsDashboardCurrent { get; }
        /// <summary>
        /// Closes by child form rather than by connection.
        /// </summary>
        void Close(IForm childForm);
        void FocusDashboard();
        IBaseEmbeddedView GetEmbeddedView(Connection connection);
        /// <summary>
        /// The second overload finds the view from an EmbeddedConnectionResult instead of a
        /// Connection.
        /// </summary>
        IBaseEmbeddedView GetEmbeddedView(EmbeddedConnectionResult embeddedConnectionResult);
        bool HasOpenedConnections();
        /// <summary>
        /// DoQuickLoad is a required bool with no default.
        /// </summary>
        void LoadRootDashboardHtml(bool doQuickLoad);
        /// <summary>
        /// Takes the report descriptor, its result and an image in one call.
        /// </summary>
        void OpenReportViewer(ReportDescriptor descriptor, ReportResult reportResult, IImage image);
        void ReloadSessionTools();
        void Tick();
        bool CanUnhideConnection(Connection connection);
    }
}
