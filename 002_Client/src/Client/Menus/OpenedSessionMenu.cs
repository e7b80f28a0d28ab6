using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Menus
{
    /// <summary>
    /// Context menu of the opened sessions list: bring the session forward or close it, and
    /// refresh the list. Without a session only Refresh is offered.
    /// </summary>
    public class OpenedSessionMenu : Menu
    {
        public OpenedSessionMenu(OpenedConnection openedConnection)
        {
            var mnuFocus = new MenuItem(UIResources.butSelect) { Sensitive = openedConnection != null };
            mnuFocus.Activated += (sender, args) => openedConnection.Focus();
            Append(mnuFocus);

            var mnuClose = new MenuItem(UIResources.mnuClose) { Sensitive = openedConnection != null };
            mnuClose.Activated += (sender, args) =>
            {
                openedConnection.Close();
                Refresh?.Invoke();
            };
            Append(mnuClose);

            Append(new SeparatorMenuItem());

            var mnuRefresh = new MenuItem(UIResources.mnuRefresh);
            mnuRefresh.Activated += (sender, args) => Refresh?.Invoke();
            Append(mnuRefresh);

            ShowAll();
        }

        /// <summary>
        /// Reloads the list the menu was opened on.
        /// </summary>
        public System.Action Refresh { get; set; }
    }
}
