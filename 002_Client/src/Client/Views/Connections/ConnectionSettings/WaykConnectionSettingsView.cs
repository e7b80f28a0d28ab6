/*
 * Edits a connection's Wayk settings in a GTK panel. The constructor binds the builder widgets,
 * wraps the password entry, fills the den combo and calls LoadSettings, which copies
 * connection.Wayk into the widgets. Save later writes the values back. OptionChanged and
 * OnPreferredAuthTypeChange set widget sensitivity, and Save clears every field whose widget is
 * insensitive, so that state decides what is stored. The port lives in a field, not a widget; the
 * port handlers and Save share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(WaykConnectionTypeDescriptor))]
    public class WaykConnectionSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        /// <summary>
        /// A port equal to this counts as unset. The port button then shows its translated default
        /// label, or "0", instead of a number.
        /// </summary>
        private const int DEFAULT_PORT = 0;
#pragma warning disable S1144 // Unused private types or members should be removed
        /// <summary>
        /// Column indexes into the two-column list stores behind the combo boxes. Column 1 holds
        /// the object or enum value that the properties and Save read back.
        /// </summary>
        private const int COMBO_BOX_NAME = 0;
        private const int COMBO_BOX_VALUE = 1;
#pragma warning restore S1144 // Unused private types or members should be removed

        [Builder.Object] private readonly CheckButton chkUseWaykDen;
        [Builder.Object] private readonly ComboBox cbWaykDen;
        [Builder.Object] private readonly ListStore storeWaykDen;
        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Button butPort;
        [Builder.Object] private readonly Button butHost;
        [Builder.Object] private readonly Button butPasswordGenerator;
        [Builder.Object] private readonly Button butRevealPassword;
        [Builder.Object] private readonly ComboBox cbAuthType;
        [Builder.Object] private readonly ListStore storeAuthType;
        [Builder.Object] private readonly Box boxTimeout;
        [Builder.Object] private readonly SpinButton sbTimeout;
        [Builder.Object] private readonly Entry txtUsername;
        /// <summary>
        /// This field is not builder-bound. The constructor creates it around the raw "txtPassword"
        /// widget after Autoconnect has run.
        /// </summary>
        private readonly PasswordEntry txtPassword;
        [Builder.Object] private readonly ListStore storeQualityMode;
        [Builder.Object] private readonly ComboBox cbQualityMode;

        [Builder.Object] private readonly SizeGroup sgPassword;
        [Builder.Object] private readonly SizeGroup sgPort;
        [Builder.Object] private readonly SizeGroup sgWaykDen;

        /// <summary>
        /// Edited in place: Save assigns straight into connection.Wayk.
        /// </summary>
        private readonly Connection connection;
        /// <summary>
        /// The only copy of the chosen port. butPort merely displays it.
        /// </summary>
        private int port;

        private Guid WaykDenId
        {
            set
            {
                // Row 0 is selected first, so an ID with no matching row falls back to the default
                // entry. The walk then stops at the first row whose ID matches, because the
                // callback returns true there.
                cbWaykDen.Active = 0;
                storeWaykDen.Foreach((model, path, iter) =>
                {
                    var current = model.GetValue(iter, COMBO_BOX_VALUE) as WaykDenConnection;

                    if (current == null || current.ID != value)
                    {
                        return false;
                    }

                    cbWaykDen.SetActiveIter(iter);
                    return true;
                });
            }

            get
            {
                // Yields Guid.Empty when no row is active or the active row holds no
                // WaykDenConnection, as with the default row.
                return cbWaykDen.GetActiveIter(out var iter) && (storeWaykDen.GetValue(iter, COMBO_BOX_VALUE) is WaykDenConnection connection)
                    ? connection.ID
                    : Guid.Empty;
            }
        }

        private WaykAuthType CurrentPreferredAuthType
        {
            get
            {
                // Falls back to 0 cast to WaykAuthType when no row is active.
                return cbAuthType.GetActiveIter(out var iter)
                    ? (WaykAuthType)storeAuthType.GetValue(iter, COMBO_BOX_VALUE)
                    : 0;
            }
        }

        /// <summary>
        /// Both flags start false and change only through OptionChanged. While IsSessionSpecific is
        /// false, the auth handlers make the username and password widgets insensitive, and Save
        /// then stores empty strings for them.
        /// </summary>
        private bool UseHostRepository { get; set; }
        private bool IsSessionSpecific { get; set; }

        public WaykConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private WaykConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Fills the [Builder.Object] fields and wires handlers such as OnSelectPort. It must
            // run before any field is touched.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.connection = connection;

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butRevealPassword"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), butRevealPassword) { TouchConnection = this.connection };

            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), txtPassword);

            // The store has to be filled before LoadSettings, because the WaykDenId setter can
            // only select rows already in storeWaykDen.
            foreach (var entry in GetAvailableWaykDenConnections())
            {
                storeWaykDen.AppendValues(entry.Name, entry);
            }

            LoadSettings();
        }

        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                // Username is enabled only for UsernameAndPassword, and the password and its
                // buttons for any type except AuthenticationToken. Both also require
                // session-specific credentials.
                case "CredentialConnectionID" when option is CredentialSourceMode credentialSourceMode:
                    IsSessionSpecific = credentialSourceMode == CredentialSourceMode.Session;
                    txtUsername.Sensitive = CurrentPreferredAuthType == WaykAuthType.UsernameAndPassword && IsSessionSpecific;
                    txtPassword.Sensitive = CurrentPreferredAuthType != WaykAuthType.AuthenticationToken && IsSessionSpecific;
                    butPasswordGenerator.Sensitive = CurrentPreferredAuthType != WaykAuthType.AuthenticationToken && IsSessionSpecific;
                    butRevealPassword.Sensitive = CurrentPreferredAuthType != WaykAuthType.AuthenticationToken && IsSessionSpecific;
                    break;
                // When the host comes from the repository, the host entry is disabled, so Save
                // stores an empty Host.
                case "UseHostRepository" when option is bool useHostRepository:
                    UseHostRepository = useHostRepository;
                    txtHost.Sensitive = !useHostRepository;
                    butHost.Sensitive = !useHostRepository;
                    break;
            }
        }

        public override bool Save()
        {
            // The protocol should no longer exist with this connection type, no need to save them
            if (connection.ConnectionType != ConnectionType.Wayk)
            {
                // Clears the leftover host and port and reports success, so changing the type is
                // not blocked by Wayk validation.
                connection.Wayk.Host = string.Empty;
                connection.Wayk.Port = 0;
                return true;
            }

            // A host is required in the full editor (new entries open in it, as Create) when the
            // host repository is not used.
            if (ConnectionEditMode == ConnectionEditMode.Create && string.IsNullOrWhiteSpace(txtHost.Text) && !UseHostRepository)
            {
                UIManager.ShowValidationMessage(MsgResources.TheHostIsRequired);

                return false;
            }

            // From here on, each field whose widget is insensitive is saved as an empty string
            // rather than its typed text.
            connection.Wayk.UseWaykDen = chkUseWaykDen.Active;
            // With the den unchecked, Guid.Empty is stored whatever the combo shows.
            connection.Wayk.WaykDenConnectionId = connection.Wayk.UseWaykDen ? WaykDenId.ToString() : Guid.Empty.ToString();
            connection.Wayk.Host = !txtHost.Sensitive ? string.Empty : txtHost.Text;
            connection.Wayk.Port = port;
            connection.Wayk.Username = !txtUsername.Sensitive ? string.Empty : txtUsername.Text;
            connection.Wayk.Password = !txtPassword.Sensitive ? string.Empty : txtPassword.Password;

            // Returning false here leaves the fields assigned above already written to
            // connection.Wayk.
            if (!cbAuthType.GetActiveIter(out var iter)) return false;
            connection.Wayk.PreferredAuthType = (WaykAuthType)storeAuthType.GetValue(iter, COMBO_BOX_VALUE);
            connection.Wayk.AuthTimeout = sbTimeout.ValueAsInt;

            if (!cbQualityMode.GetActiveIter(out var iterQualityMode)) return false;
            connection.Wayk.QualityMode = (WaykQualityMode)storeQualityMode.GetValue(iterQualityMode, COMBO_BOX_VALUE);

            return true;
        }

        private void LoadSettings()
        {
            chkUseWaykDen.Active = connection.Wayk.UseWaykDen;
            // Through the WaykDenId setter this selects the matching den row, or row 0 when none
            // matches.
            WaykDenId = connection.Wayk.WaykDenConnectionId.ToGuid();

            txtHost.Text = connection.Wayk.Host;
            port = connection.Wayk.Port;
            // For the default port the button keeps the label it already has.
            if (port != DEFAULT_PORT)
            {
                butPort.Label = connection.Wayk.Port.ToString();
            }

            // The predicate compares each enum value with the stored preferred type.
            EnumHelper.PopulateLocalized<WaykAuthType>(cbAuthType, value => value == connection.Wayk.PreferredAuthType, WaykAuthType.WaykDen);
            sbTimeout.Value = connection.Wayk.AuthTimeout;
            txtUsername.Text = connection.Wayk.Username;
            txtPassword.Password = connection.Wayk.Password;

            EnumHelper.PopulateLocalized<WaykQualityMode>(cbQualityMode, value => value == connection.Wayk.QualityMode, null);
        }

        private List<WaykDenConnection> GetAvailableWaykDenConnections()
        {
            // This default entry has ID Guid.Empty and no Connection. It becomes row 0, which the
            // WaykDenId setter falls back to and OnBrowseWaykDen skips.
            var result = new List<WaykDenConnection>
            {
                new WaykDenConnection() { ID = Guid.Empty, Name = BusinessResources.DefaultBoolean_Default }
            };

            // Adds one row per WaykDen-type connection, in the order ConnectionManager lists them.
            result.AddRange(ConnectionManager.Connections.Where(c => c.ConnectionType == ConnectionType.WaykDen).Select(connection => new WaykDenConnection() { Connection = connection, ID = connection.ID, Name = connection.Name }));

            return result;
        }

        private void OnSelectPort(object sender, System.EventArgs args)
        {
            // Label for the default port: the translation keyed by the button's widget name, or
            // "0" when there is none.
            var defaultName = LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString();
            var portWindow = new PortSelectionWindow(DEFAULT_PORT, port);
            var response = portWindow.Run();
            switch (response)
            {
                // Apply (Save) takes the chosen port, and Accept (Use default) restores the window's default. Any other
                // response leaves the port as it was. Either way the window is destroyed.
                case (int)ResponseType.Apply:
                    this.port = portWindow.Port;
                    // Applying port 0 shows the default label, not "0".
                    butPort.Label = port == DEFAULT_PORT ? defaultName : port.ToString();
                    break;

                case (int)ResponseType.Accept:
                    port = portWindow.DefaultPort;
                    butPort.Label = defaultName;
                    break;
            }

            portWindow.Destroy();
        }

        private void OnPortGenerator(object sender, System.EventArgs args)
        {
            // A result of -1 keeps the current port. For example, with port 0 a result of 5000
            // sets the label to "5000", while -1 leaves port 0 and the default label.
            var generatedPort = UIManager.GeneratePort(port);
            port = generatedPort == -1 ? port : generatedPort;
            butPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString() : port.ToString();
        }

        private void OnPreferredAuthTypeChange(object sender, System.EventArgs args)
        {
            txtUsername.Sensitive = CurrentPreferredAuthType == WaykAuthType.UsernameAndPassword && IsSessionSpecific;
            // Applies to every widget in the sgPassword size group, not only the entry.
            sgPassword.Widgets.ForEach(widget => widget.Sensitive = CurrentPreferredAuthType != WaykAuthType.AuthenticationToken && IsSessionSpecific);
            // The timeout box appears only for AuthenticationToken.
            boxTimeout.Visible = CurrentPreferredAuthType == WaykAuthType.AuthenticationToken;
        }

        private void OnPasswordGenerator(object sender, System.EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator();
            // A null or empty result keeps the existing password.
            txtPassword.Password = !string.IsNullOrEmpty(password) ? password : txtPassword.Password;
        }

        private void OnHostChanged(object sender, System.EventArgs args)
        {
            // Broadcasts the host text under the "Host" option name through OptionChangeManager.
            OptionChangeManager.SignalChanges(this, "Host", txtHost.Text);
        }

        private void OnBrowseWaykDen(object sender, System.EventArgs args)
        {
            // The first connection in the list is a bogus "default" entry.
            var selectedEntry = UIManager.ShowSelectEntry(GetAvailableWaykDenConnections().Skip(1).Select(connection => connection?.Connection).ToArray());
            // With no selection the current den row stays.
            if (selectedEntry is null)
                return;

            // Selection goes through the ID match in the setter. An ID missing from the store
            // selects the default row.
            WaykDenId = selectedEntry.ID;
        }

        private void OnBrowseHost(object sender, System.EventArgs args)
        {
            var host = UIManager.SelectHost();
            if (!string.IsNullOrEmpty(host))
            {
                txtHost.Text = host;
            }
        }

        // ComboBox row for WaykDen connection
        private class WaykDenConnection
        {
            public Connection Connection { get; set; }

            public Guid ID { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// The default row has no Connection, so it displays Name. The other rows use the
            /// connection's own text.
            /// </summary>
            public override string ToString() => (Connection as object)?.ToString() ?? Name;
        }
    }
}
