/*
 * A modal dialog that edits a port number next to a read-only default port. The spin button's
 * change handler keeps Port in step with the entry and rejects values of zero or below by
 * restoring the last good port. Save responds Apply, use-default responds Accept and cancel
 * responds Cancel; callers read Port or DefaultPort afterwards.
 */
using System;
using Gtk;
using Client.Helpers;

namespace Client.Windows.Select
{
    public class PortSelectionWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private readonly SpinButton sbPort;
        [Builder.Object] private readonly SpinButton sbDefaultPort;

        #endregion

        #region Constructors

        public PortSelectionWindow(int defaultPort, int port) : this(defaultPort, port, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/PortSelectionWindow.cs"))
        {
        }

        PortSelectionWindow(int defaultPort, int port, Builder builder) : base(builder.GetRawOwnedObject("PortSelectionWindow"))
        {
            builder.Autoconnect(this);
            this.Translate();

            Port = port;
            DefaultPort = defaultPort;

            sbPort.Value = Port;
            sbDefaultPort.Value = DefaultPort;

            // The default is shown only for reference and can't be edited.
            sbDefaultPort.Sensitive = false;
        }

        #endregion

        #region Properties
        public int DefaultPort { get; }
        public int Port { get; private set; }

        #endregion

        #region Events Behaviors
        public void Cancel(object sender, EventArgs args)
        {
            // Port may already differ from the constructor value here, because the change handler
            // updates it while the user edits.
            Respond(ResponseType.Cancel);
            Hide();
        }

        public void Save(object sender, EventArgs args)
        {
            // A port typed but not yet committed (no Enter, no focus-out) is taken too.
            sbPort.Update();
            Respond(ResponseType.Apply);
            Hide();
        }

        private void UseDefault(object sender, EventArgs args)
        {
            // Accept tells the caller to use DefaultPort; Port is left as last edited.
            Respond(ResponseType.Accept);
            Hide();
        }

        private void ValueChaged(object sender, EventArgs args)
        {
            // Example: with Port 3389, entering 0 puts 3389 back into the spin button. That change
            // can run this handler again, which then sees a positive value and rereads the same
            // port.
            if(sbPort.Value > 0)
                Port = sbPort.ValueAsInt;
            else
                sbPort.Value = Port;
        }

        #endregion
    }
}
