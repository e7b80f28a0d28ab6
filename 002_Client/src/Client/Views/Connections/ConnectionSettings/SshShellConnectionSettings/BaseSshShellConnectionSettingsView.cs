/*
 * Abstract base for the SSH shell settings panes: a GTK container, built from a native handle,
 * whose subclasses write their controls into a Connection.
 */
using System;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public abstract class BaseSshShellConnectionSettingsView : Container
    {
        public abstract bool Save(Connection connection);

        protected BaseSshShellConnectionSettingsView(IntPtr handle) : base(handle)
        {
        }
    }
}
