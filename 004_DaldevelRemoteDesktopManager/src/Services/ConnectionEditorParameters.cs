/*
 * Carries the options a connection editor is opened with: which connection, the edit mode, whether
 * it is new or may change type, which panels show, and the default private key and default
 * credentials modes.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ConnectionEditorParameters : IConnectionEditorParameters
    {
        /// <summary>
        /// By default an existing connection opens in wizard mode, with the general tab and sidebar
        /// shown and the type locked.
        /// </summary>
        public ConnectionEditorParameters()
        {
            CanChangeType = false;
            ConnectionEditMode = Daldevel.RemoteDesktopManager.ConnectionEditMode.Wizard;
            IsMyDefaultPrivateKeyMode = false;
            IsNew = false;
            ShowGeneralTab = true;
            ShowSidebar = true;
            IsMyDefaultCredentialsMode = false;
        }

        public bool CanChangeType { get; set; }

        public Connection Connection { get; set; }

        public ConnectionEditMode ConnectionEditMode { get; set; }

        public bool IsMyDefaultPrivateKeyMode { get; set; }

        public bool IsNew { get; set; }

        public bool ShowGeneralTab { get; set; }

        public bool ShowSidebar { get; set; }

        public bool IsMyDefaultCredentialsMode { get; set; }
    }
}
