/*
 * Represents a connection opened through a jump from a parent connection and identified by JumpID.
 * Its view is the parent's embedded view, found only when the parent is an
 * EmbeddedConnectionResult. Focusing and closing send RDMCmd messages that carry JumpID to that
 * view, and both do nothing when no such view exists.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    public class JumpedConnectionResult : ConnectionResult
    {
        public JumpedConnectionResult(Guid jumpID, ConnectionType connectionType, Connection connection, OpenConnectionMode openConnectionMode, ConnectionResult parent)
            : base(connectionType, connection, openConnectionMode, SystemService.Process)
        {
            Parent = parent;
            JumpID = jumpID;
        }

        public override bool IsClosed
        {
            get
            {
                // A closed parent makes this connection count as closed too, while the setter only
                // stores this connection's own flag.
                return base.IsClosed || Parent.IsClosed;
            }

            set
            {
                base.IsClosed = value;
            }
        }

        public override bool IsOpenedEmbedded
        {
            get
            {
                return true;
            }
        }

        public Guid JumpID { get; private set; }

        public ConnectionResult Parent { get; private set; }

        public override void Focus()
        {
            IJumpView view = GetEmbeddedView();

            if (view == null)
            {
                return;
            }

            // Captured before the parent is focused, because focusing the parent can change the
            // main form's current connection.
            bool isFocused = UIService.FrmMain.CurrentConnection == Connection;

            if (Parent is EmbeddedConnectionResult)
            {
                ((EmbeddedConnectionResult)Parent).Focus();
            }

            view.SendMessage("RDMCmd", JumpID, JumpMessageType.Focus);

            // If this connection was current but focusing moved the selection away, a reselect is
            // queued through ThreadManager.Push.
            if (isFocused && UIService.FrmMain.CurrentConnection != Connection)
            {
                ThreadManager.Push(() => UIService.FrmMain.SelectConnection(Connection), 100);
            }
        }

        protected override void DoClose()
        {
            IJumpView view = GetEmbeddedView();

            if (view == null)
            {
                return;
            }

            // Closing only asks the parent's view to release the token for this JumpID.
            view.SendMessage("RDMCmd", JumpID, JumpMessageType.ReleaseToken);
        }

        private IJumpView GetEmbeddedView()
        {
            // Returns null when the parent is not embedded or when its view is not an IJumpView.
            if (Parent is EmbeddedConnectionResult)
            {
                return Kernel.Kernel.EmbeddedViewService.GetEmbeddedView(Parent as EmbeddedConnectionResult) as IJumpView;
            }

            return null;
        }
    }
}
