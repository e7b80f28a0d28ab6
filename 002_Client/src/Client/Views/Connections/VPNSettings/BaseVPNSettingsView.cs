/*
 * An abstract base for VPN settings editors. Subclasses must name their VPNApplication, while the
 * remaining hooks default to no-ops, saving is allowed by default, and the sub-type defaults to an
 * empty string.
 */
using System;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.VPNSettings
{
    public abstract class BaseVPNSettingsView : BaseConnectionSettingsView
    {
        protected BaseVPNSettingsView(IntPtr handle) : base(handle) { }

        public abstract VPNApplication Application { get; }
        public virtual string ApplicationSubType { get; } = String.Empty;
        public Guid CurrentConnectionID { get; set; }
        public virtual bool IsEmbeddedMode { get; set; }
        public bool IsPrivate { get; set; }
        public virtual bool UseCredentialRepository { get; set; }

        /// <summary>
        /// Defaults to true, so a subclass blocks saving only by overriding this.
        /// </summary>
        public virtual bool CanSaveConnectionFromControls() => true;
        public virtual void LoadInControls(Connection connection) { }
        public virtual void RefreshVPNList() { }
        public virtual void SetControlStates() { }
    }
}
