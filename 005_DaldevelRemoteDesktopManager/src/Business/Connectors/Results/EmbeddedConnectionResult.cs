/*
 * Result for a connection shown inside an embedded container form, created with
 * SystemService.Process as its process. Closing goes to the embedded view service for
 * EmbeddedContainer, while IsClosed turns true only through Disconnect, which also raises the base
 * close notification.
 */
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    public class EmbeddedConnectionResult : ConnectionResult
    {
        /// <summary>
        /// Set only by Disconnect and never reset, so IsClosed stays true once disconnected.
        /// </summary>
        private bool disconnected;

        public EmbeddedConnectionResult(ConnectionType connectionType, Connection connection, OpenConnectionMode openConnectionMode)
            : base(connectionType, connection, openConnectionMode, SystemService.Process)
        {
        }

        public IForm EmbeddedContainer { get; set; }

        public override bool IsClosed
        {
            get
            {
                return disconnected;
            }
        }

        public override bool IsOpenedEmbedded
        {
            get
            {
                return true;
            }
        }

        public void Disconnect()
        {
            disconnected = true;
            // Runs after the flag is set, so anything notified already sees IsClosed as true.
            NotifyAfterClose();
        }

        public override void Focus()
        {
            UIService.TryFocus(Connection);
        }

        protected override void DoClose()
        {
            Kernel.Kernel.EmbeddedViewService.Close(EmbeddedContainer);
        }
    }
}
