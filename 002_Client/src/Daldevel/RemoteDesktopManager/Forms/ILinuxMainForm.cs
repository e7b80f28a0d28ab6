/*
 * Linux main window contract extending IMainForm with window reinitialization, navigation
 * toggling, saving layout and tree state, and access to the GDK window.
 */
using Daldevel.RemoteDesktopManager.Forms;
using Gdk;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Forms
{
    public interface ILinuxMainForm : IMainForm
    {
        void ReinitializeWindow();

        void ToggleNavigation();

        void SaveLayout();

        void SaveTreeState();

        void ResetFirstLoadedConnections();

        Gdk.Window GetMainWindow();
    }
}
