/*
 * Hosts the pages of the SSH shell connection editor as titled children of a Stack, each built
 * around the same Connection. The constructor creates eight pages in display order and selects the
 * first one. Save then asks every page, in that same order, to write its values into the
 * connection.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    [EditorForTypeDescriptor(typeof(NativeSshShellConnectionTypeDescriptor))]
    public class SshShellConnectionSettingsView : Box, ISettingPage
    {
        [UI] private readonly Stack stack;
        /// <summary>
        /// Given to every page at construction and passed again to each page's Save.
        /// </summary>
        private readonly Connection connection;
        
        public SshShellConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder()) { }
        
        private SshShellConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            stack.AddTitled(new SshShellConnectionSettingsGeneralView(this.connection), "general", UIResources.gbGeneral);
            // This page receives connection.Terminal.ToPrivateKey() rather than the connection
            // itself.
            stack.AddTitled(new CredentialResolverPrivateKeySettingsView(this.connection.Terminal.ToPrivateKey()), "privateKey", UIResources.gbPrivateKey);
            stack.AddTitled(new SshShellConnectionSettingsProxyView(this.connection), "proxy", UIResources.gbProxy);
            stack.AddTitled(new SshShellConnectionSettingsGatewayView(this.connection), "gateway", UIResources.gbGateway);
            stack.AddTitled(new SshShellConnectionSettingsAfterLoginCommandsView(this.connection), "afterLoginCommands", UIResources.gbPostLoginCommands);
            stack.AddTitled(new SshShellConnectionSettingsTerminalView(this.connection), "terminal", UIResources.gbTerminal);
            stack.AddTitled(new SshShellConnectionSettingsX11ForwardingView(this.connection), "x11Forwarding", UIResources.gbX11Forwarding);
            stack.AddTitled(new SshShellConnectionSettingsAdvancedView(this.connection), "advanced", UIResources.gbAdvanced);

            //This is denstestable way to show widget except the first 
            this.stack.Children[0].Visible = false;
            this.stack.Children[0].Visible = true;
            
            // Makes the first added page, "general", the one shown when the view opens.
            stack.VisibleChild = this.stack.Children[0];

        }

        /// <summary>
        /// Stops at the first child that is not a BaseSshShellConnectionSettingsView, or whose Save
        /// returns false, and returns false. Pages before it have already written into the
        /// connection, and pages after it are skipped. Returns true only when every child saved.
        /// </summary>
        public bool Save()
        {
            foreach (Widget item in stack.Children)
                if (!(item is BaseSshShellConnectionSettingsView baseSshShellConnectionSettingsView &&
                    baseSshShellConnectionSettingsView.Save(this.connection)))
                    return false;
            return true;
        }
    }
}
