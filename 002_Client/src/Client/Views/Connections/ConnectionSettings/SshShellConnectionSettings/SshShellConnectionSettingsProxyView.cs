/*
 * Provides the proxy page of an SSH shell connection's settings as a GTK panel built from a
 * builder definition. The constructor binds the widgets, translates them, wraps the password field
 * and then calls LoadSettings, which fills each combo box and entry from connection.Terminal. Save
 * copies the widget state back onto a connection. The chosen port lives in the port field rather
 * than in a widget: it is set by LoadSettings and the two port handlers, and Save writes it out.
 * The remaining handlers adjust the password controls and show or hide widgets according to the
 * selected proxy mode.
 */
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ProxyMode = Daldevel.RemoteDesktopManager.ProxyMode;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public class SshShellConnectionSettingsProxyView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// A port equal to this value means no port is set, so the port button shows its translated
        /// default label instead of a number.
        /// </summary>
        private const int DEFAULT_PORT = 0;
        /// <summary>
        /// Each list store holds display text in column 0 and the underlying value in column 1, as
        /// the AppendValues call in LoadSettings shows, so every lookup reads this column.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;

        [Gtk.Builder.Object]
        private readonly Gtk.ComboBox cbProxyMode = default(Gtk.ComboBox);
        [Gtk.Builder.Object]
        private readonly Gtk.ListStore proxyModeStore = default(Gtk.ListStore);

        [Gtk.Builder.Object]
        private readonly Gtk.ComboBox cbProxy = default(Gtk.ComboBox);
        [Gtk.Builder.Object]
        private readonly Gtk.ListStore proxyStore = default(Gtk.ListStore);

        [Gtk.Builder.Object]
        private readonly Gtk.ComboBox cbProxyType = default(Gtk.ComboBox);
        [Gtk.Builder.Object]
        private readonly Gtk.ListStore proxyTypeStore = default(Gtk.ListStore);

        [Gtk.Builder.Object]
        private readonly Gtk.SizeGroup sgLink = default(Gtk.SizeGroup);
        [Gtk.Builder.Object]
        private readonly Gtk.SizeGroup sgCustom = default(Gtk.SizeGroup);

        [Gtk.Builder.Object]
        private readonly Gtk.Entry txtHost = default(Gtk.Entry);

        [Gtk.Builder.Object]
        private readonly Gtk.Button butPort = default(Gtk.Button);

        [Gtk.Builder.Object]
        private readonly Gtk.Entry txtUsername = default(Gtk.Entry);

        /// <summary>
        /// Builder Autoconnect does not fill this field; the constructor assigns it by wrapping the
        /// raw txtPassword object.
        /// </summary>
        private readonly PasswordEntry txtPassword;

        [Gtk.Builder.Object]
        private readonly Gtk.Button butShowPassword = default(Gtk.Button);

        [Gtk.Builder.Object]
        private readonly Gtk.Button butPasswordGen = default(Gtk.Button);

        [Gtk.Builder.Object]
        private readonly Gtk.CheckButton ckbAlwaysAskPassword = default(Gtk.CheckButton);

        [Gtk.Builder.Object]
        private readonly Gtk.ComboBox cbDNSName = default(Gtk.ComboBox);
        [Gtk.Builder.Object]
        private readonly Gtk.ListStore dnsNameStore = default(Gtk.ListStore);

        private int port;

        public SshShellConnectionSettingsProxyView(Connection connection) : this(connection, BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/ConnectionSettings/SshShellConnectionSettings/SshShellConnectionSettingsProxyView.cs"))
        {
        }

        /// <summary>
        /// Autoconnect must run first because translation, the password wrapper and LoadSettings
        /// all use the bound fields.
        /// </summary>
        private SshShellConnectionSettingsProxyView(Connection connection, Gtk.Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The visibility button is created only for its effect on the builder's button, and no
            // reference to it is kept.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butShowPassword"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), butShowPassword) { TouchConnection = connection };

            LoadSettings(connection);
        }

        /// <summary>
        /// Falls back to NoProxy when no mode row is active.
        /// </summary>
        private ProxyMode CurrentProxyMode => cbProxyMode.GetActiveIter(out Gtk.TreeIter iter) ? (ProxyMode)proxyModeStore.GetValue(iter, COMBOBOX_INDEX_VALUE) : ProxyMode.NoProxy;

        /// <summary>
        /// Yields the selected proxy connection's ID as text, or an empty string when no proxy is
        /// selected.
        /// </summary>
        private string CurrentSelectedProxy => cbProxy.GetActiveIter(out Gtk.TreeIter iter) ? ((Connection)proxyStore.GetValue(iter, COMBOBOX_INDEX_VALUE)).ID.ToString() : string.Empty;

        /// <summary>
        /// Returns false as soon as the mode, type or DNS combo has no active row. Fields assigned
        /// before that point stay changed on the connection.
        /// </summary>
        public override bool Save(Connection connection)
        {
            if (cbProxyMode.GetActiveIter(out Gtk.TreeIter proxyMode))
            {
                connection.Terminal.ProxyMode = (ProxyMode)proxyModeStore.GetValue(proxyMode, COMBOBOX_INDEX_VALUE);
            }
            else
            {
                return false;
            }

            // Written whatever the mode is, so a linked proxy ID is kept even when another mode is
            // chosen.
            connection.Terminal.LinkedProxyID = CurrentSelectedProxy;

            if (cbProxyType.GetActiveIter(out Gtk.TreeIter proxyType))
            {
                connection.Terminal.ProxyType = (TelnetTerminalProxyType)proxyTypeStore.GetValue(proxyType, COMBOBOX_INDEX_VALUE);
            }
            else
            {
                return false;
            }

            connection.Terminal.ProxyHost = txtHost.Text;
            connection.Terminal.ProxyHostPort = port;
            connection.Terminal.ProxyUsername = txtUsername.Text;
            connection.Terminal.ProxyPassword = txtPassword.Password;
            connection.Terminal.ProxyPromptForPassword = ckbAlwaysAskPassword.Active;

            if (cbDNSName.GetActiveIter(out Gtk.TreeIter dnsNameType))
            {
                connection.Terminal.ProxyDnsLookupType = (TelnetTerminalDnsLookupType)dnsNameStore.GetValue(dnsNameType, COMBOBOX_INDEX_VALUE);
            }
            else
            {
                return false;
            }

            return true;
        }

        private void LoadSettings(Connection connection)
        {
            cbProxyMode.PopulateLocalized((ProxyMode value) => value == connection.Terminal.ProxyMode);

            List<Connection> proxies = new List<Connection>();
            // Only connections whose type is Proxy are offered. The ordinal sort compares
            // character codes, so "Beta" comes before "alpha".
            ConnectionService.Connections.Where(value => value.ConnectionType == ConnectionType.Proxy).ForEach(credential => proxies.Add(credential));
            proxies.Sort((a, b) => string.Compare(a.ToString(), b.ToString(), StringComparison.Ordinal));
            proxies.ForEach(value =>
            {
                Gtk.TreeIter iter = proxyStore.AppendValues(new object[] { value.ToString(), value });

                // Matches on the ID text. If no entry matches, the combo stays unselected and
                // CurrentSelectedProxy later yields an empty string.
                if (value.ID.ToString() == connection.Terminal.LinkedProxyID)
                {
                    cbProxy.SetActiveIter(iter);
                }
            });

            // Only these three proxy types are listed. If the stored type is not among them, no
            // row becomes active, and the next step selects the first row so Save does not fail.
            cbProxyType.PopulateLocalized(value => value == connection.Terminal.ProxyType, TelnetTerminalProxyType.UseGlobal, TelnetTerminalProxyType.HTTP, TelnetTerminalProxyType.Socks4);

            if (cbProxyType.Active < 0)
            {
                cbProxyType.Active = 0;
            }

            txtHost.Text = connection.Terminal.ProxyHost;
            port = connection.Terminal.ProxyHostPort;
            // For port 0, the button keeps the label it got from the builder.
            if (port != DEFAULT_PORT)
            {
                butPort.Label = port.ToString();
            }

            txtUsername.Text = connection.Terminal.ProxyUsername;
            txtPassword.Password = connection.Terminal.ProxyPassword;
            ckbAlwaysAskPassword.Active = connection.Terminal.ProxyPromptForPassword;

            // If no DNS lookup row ends up active, Save returns false.
            cbDNSName.PopulateLocalized((TelnetTerminalDnsLookupType value) => value == connection.Terminal.ProxyDnsLookupType);
        }

        private void OnProxyBrowse(object sender, EventArgs args)
        {
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            // A return of -1 keeps the current port. For example, with port 22 and a result of -1,
            // the port stays 22 and the button shows "22".
            int generatedPort = UIManager.GeneratePort(port);
            port = generatedPort == -1 ? port : generatedPort;
            butPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : port.ToString();
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            // The window receives DEFAULT_PORT, so its Accept response resets the port to that
            // value.
            PortSelectionWindow window = new PortSelectionWindow(DEFAULT_PORT, port);
            string label = LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture);
            switch (window.Run())
            {
                // Apply takes the port chosen in the window. If that port is 0, the button shows
                // the translated default label.
                case (int)Gtk.ResponseType.Apply:
                    port = window.Port;
                    butPort.Label = port == DEFAULT_PORT ? label : port.ToString();
                    break;
                case (int)Gtk.ResponseType.Accept:
                    port = window.DefaultPort;
                    butPort.Label = label;
                    break;
            }

            // Runs after every response, including ones that match no case, which leave the port
            // unchanged.
            window.Destroy();
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            // A null or empty result keeps the existing password.
            string result = UIManager.ShowPasswordGenerator(true, null);
            txtPassword.Password = !string.IsNullOrEmpty(result) ? result : txtPassword.Password;
        }

        private void OnAlwaysAskPasswordToggle(object sender, EventArgs args)
        {
            // When the password is asked at each use, the entry, the show button and the generator
            // are disabled together, but Save still stores whatever password the entry holds.
            txtPassword.Sensitive = butShowPassword.Sensitive = butPasswordGen.Sensitive = !ckbAlwaysAskPassword.Active;
        }

        /// <summary>
        /// Shows the widget only while the selected mode is CustomProxy. An unselected mode counts
        /// as NoProxy and hides it.
        /// </summary>
        private void UpdateCustomProxyVisibility(Gtk.Widget widget) => widget.Visible = CurrentProxyMode == ProxyMode.CustomProxy;
        /// <summary>
        /// Shows the widget only while the selected mode is LinkedProxy.
        /// </summary>
        private void UpdateLinkedProxyVisibility(Gtk.Widget widget) => widget.Visible = CurrentProxyMode == ProxyMode.LinkedProxy;
    }
}
