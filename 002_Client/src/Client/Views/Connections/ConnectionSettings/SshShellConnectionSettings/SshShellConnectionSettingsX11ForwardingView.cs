/*
 * Edits the X11 forwarding settings of an SSH shell connection. The constructor binds the builder
 * widgets, and LoadSettings copies the stored protocol, enable flag, display location and
 * authority file path into them. Save writes them back into connection.Terminal. The checkbox
 * handler enables or disables the option grid, and the browse handler fills the authority file
 * entry from a file chooser.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public class SshShellConnectionSettingsX11ForwardingView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// Column of protocolStore that holds a row's X11AuthenticationProtocol value.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;
        
        [UI] private readonly CheckButton ckbEnableX11Forwarding;
        [UI] private readonly Grid grid;
        [UI] private readonly Entry txtXDisplayLocation;
        [UI] private readonly ComboBox cbProtocol;
        [UI] private readonly ListStore protocolStore;
        [UI] private readonly Entry txtXAuthorityFile;
        
        public SshShellConnectionSettingsX11ForwardingView(Connection connection) : this(connection, BuilderHelper.CreateBuilder()) { }
        
        private SshShellConnectionSettingsX11ForwardingView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            LoadSettings(connection);
        }
        
        /// <summary>
        /// Returns false without writing anything when no protocol row is active. Otherwise it
        /// stores all four values, including the display location and file path even when
        /// forwarding is switched off.
        /// </summary>
        public override bool Save(Connection connection)
        {
            if (!cbProtocol.GetActiveIter(out var iter)) return false;
            connection.Terminal.X11Protocol = (X11AuthenticationProtocol)protocolStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
            connection.Terminal.UseX11Forwarding = ckbEnableX11Forwarding.Active;
            
            connection.Terminal.X11DisplayLocation = txtXDisplayLocation.Text;
            connection.Terminal.X11AuthorityFilePath = txtXAuthorityFile.Text;
            
            return true;
        }

        private void LoadSettings(Connection connection)
        {
            cbProtocol.PopulateLocalized(v => v == connection.Terminal.X11Protocol, new[] { default(X11AuthenticationProtocol) });
            ckbEnableX11Forwarding.Active = connection.Terminal.UseX11Forwarding;
            txtXDisplayLocation.Text = connection.Terminal.X11DisplayLocation;
            txtXAuthorityFile.Text = connection.Terminal.X11AuthorityFilePath;
        }
        
        private void OnEnableForwardingToggle(object sender, EventArgs args)
        {
            // The grid's sensitivity follows the checkbox, so the forwarding options are greyed
            // out while forwarding is off.
            grid.Sensitive = ckbEnableX11Forwarding.Active;
        }
        
        private void OnBrowseAuthorityFile(object sender, EventArgs args)
        {
            // Run blocks until the dialog returns a response. The chosen path is copied only on
            // Accept, and the dialog is destroyed on every outcome. It opens in the user's profile
            // folder and is parented to the current modal window.
            var fileChooser = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept);

            fileChooser.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            if (fileChooser.Run() == (int)ResponseType.Accept)
            {
                txtXAuthorityFile.Text = fileChooser.Filename;
            }

            fileChooser.Destroy();
        }
    }
}
