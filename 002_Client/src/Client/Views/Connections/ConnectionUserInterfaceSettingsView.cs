/*
 * Edits a connection's tab title, keep-tab-open-on-disconnect flag and sort priority, loading them
 * in the constructor and writing them back in Save, which always returns true.
 */
using Client.Helpers;
using Client.Utils;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionUserInterfaceSettingsView : Client.Views.Connections.BaseConnectionSettingsView
    {
        [Gtk.Builder.ObjectAttribute]
    private readonly Frame frameTabPage;
        [Gtk.Builder.ObjectAttribute]
    private readonly Entry txtTabTitle;
        [Gtk.Builder.ObjectAttribute]
    private readonly CheckButton chkKeepTabOpenOnDisconnect;
        [Gtk.Builder.ObjectAttribute]
    private readonly SpinButton spinSortPriority;
  private readonly Connection connection;

        public ConnectionUserInterfaceSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder ("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/ConnectionUserInterfaceSettingsView.cs"))
        {
        }

        private ConnectionUserInterfaceSettingsView(Connection connection, Builder builder) : base (builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);
            // The connection is stored before LoadSettings because LoadSettings reads every value
            // from it.
            this.connection = connection;
            this.LoadSettings();
        }

        public override bool Save ()
        {
            this.connection.TabTitle = this.txtTabTitle.Text;
            this.connection.PinEmbeddedMode = this.chkKeepTabOpenOnDisconnect.Active ? DefaultBoolean.True : DefaultBoolean.False;
            this.connection.SortPriority = this.spinSortPriority.ValueAsInt;
            return true;
        }

        private void LoadSettings ()
        {
            // The tab page frame is shown only for session-type connections other than TSGateway.
            this.frameTabPage.Visible = ConnectionDefinitionService.IsSessionType(this.connection, false) && this.connection.ConnectionType != ConnectionType.TSGateway;
            this.txtTabTitle.Text = this.connection.TabTitle;
            // Any stored value other than DefaultBoolean.True loads unchecked, and Save then
            // writes False in its place.
            this.chkKeepTabOpenOnDisconnect.Active = this.connection.PinEmbeddedMode == DefaultBoolean.True;
            this.spinSortPriority.Value = this.connection.SortPriority;
        }
    }
}
