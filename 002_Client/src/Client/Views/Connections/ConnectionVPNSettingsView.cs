/*
 * Lets a connection entry's VPN settings be edited in a GTK form, between the entry's VPN object
 * and a tabbed view with general, credential and advanced tabs plus one type-specific page. The
 * constructor fills every control from the entry through LoadSettings before attaching change
 * handlers, then calls SetControlStates, which recomputes which controls are enabled or visible
 * after each relevant change. Picking a VPN type runs OnTypeChange, which swaps the type page at
 * notebook index 1 and keeps one view per application and subtype in vpnFrameList. Save and the
 * connect/disconnect buttons call CanSave and SaveConnectionFromControls, which write the controls
 * back to the entry, then the type page and the shared advancedSettings object.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.Connections.VPNSettings;
using Client.Windows;
using Client.Windows.Select;
using Client.Windows.VPN;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;

namespace Client.Views.Connections
{
    public partial class ConnectionVPNSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Column indexes of the two-column list stores that back the plain combos (display text,
        /// then enum value or Connection object).
        /// </summary>
        private const int COMBO_BOX_NAME = 0;
        private const int COMBO_BOX_VALUE = 1;

        /// <summary>
        /// Column indexes of the VPN type store: small icon, display name, then the
        /// VPNTypeDescriptor that CurrentVPNTypeDescriptor reads back.
        /// </summary>
        private const int COMBO_BOX_VPN_IMAGE = 0;
        private const int COMBO_BOX_VPN_NAME = 1;
        private const int COMBO_BOX_VPN_VALUE = 2;

        /// <summary>
        /// Column indexes of storeCommands: the name, the after-connect and before-disconnect texts
        /// shown in the tree, and the VPNConnectionCommand object that is read back when saving.
        /// </summary>
        private const int COMMANDS_COLUMN_NAME = 0;
        private const int COMMANDS_COLUMN_AFTER_CONNECT_COMMAND = 1;
        private const int COMMANDS_COLUMN_BEFORE_CONNECT_COMMAND = 2;
        private const int COMMANDS_COLUMN_VALUE = 3;

#pragma warning disable 649
        /// <summary>
        /// Page index 1 of this notebook holds the type-specific settings view;
        /// CurrentVPNSettingView and OnTypeChange both depend on that position.
        /// </summary>
        [Builder.Object] private readonly Notebook notebook;

        // General
        [Builder.Object] private readonly Label lblType;
        [Builder.Object] private readonly ComboBox cbVPNType;
        [Builder.Object] private readonly ListStore storeVPNType;


        [Builder.Object] private readonly Label lblConnect;
        [Builder.Object] private readonly ComboBox cbVPNOpenMode;
        [Builder.Object] private readonly ListStore storeVPNOpenMode;
        [Builder.Object] private readonly Button butAdvancedSettings;

        [Builder.Object] private readonly Label lblClose;
        [Builder.Object] private readonly ComboBox cbVPNCloseMode;
        [Builder.Object] private readonly ListStore storeVPNCloseMode;

        [Builder.Object] private readonly Label lblVPNGroup;
        [Builder.Object] private readonly ComboBox cbVPNGroupName;
        [Builder.Object] private readonly ListStore storeVPNGroupName;
        [Builder.Object] private readonly Button butAddVPNGroup;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Button butConnectVPN;
        [Builder.Object] private readonly Button butDisconnectVPN;

        // Credentials
        [Builder.Object] private readonly ComboBox cbCredentialMode;
        [Builder.Object] private readonly ListStore storeCredentialMode;
        [Builder.Object] private readonly Button butMyCredentials;
        [Builder.Object] private readonly ComboBox cbCredentialSession;
        [Builder.Object] private readonly ListStore storeCredentialSession;
        [Builder.Object] private readonly Button butCredentialSession;
        [Builder.Object] private readonly Entry txtPrivateVaultSearch;

        [Builder.Object] private readonly Button butClearCredentialDynamicValue;
        [Builder.Object] private readonly Button butCredentialDynamicValue;
        [Builder.Object] private readonly Button butCredentialConnectionGroup;

        // Advanced
        [Builder.Object] private readonly Frame frameInstallationPath;

        [Builder.Object] private readonly Box boxAdvanced;

        // OLD ADVANCED
        [Builder.Object] private readonly Frame frameAdvanced;

        [Builder.Object] private readonly CheckButton chkGoOfflineOnConnect;
        [Builder.Object] private readonly CheckButton chkCloseConnectionAfterTime;
        [Builder.Object] private readonly SpinButton sbCloseConnectionAfterTime;
        [Builder.Object] private readonly CheckButton chkEnableAutoDetectIsOnlineVPN;
        [Builder.Object] private readonly CheckButton chkGoOnlineOnDisconnectAfter;
        [Builder.Object] private readonly SpinButton sbGoOnlineOnDisconnectDelay;
        [Builder.Object] private readonly CheckButton chkUseAdapterToDetectOpened;

        [Builder.Object] private readonly ComboBox cbVPNReconnectMode;
        [Builder.Object] private readonly ListStore storeVPNReconnectMode;

        [Builder.Object] private readonly Frame frameAfterExecuteWait;
        [Builder.Object] private readonly Stack stackWait;
        [Builder.Object] private readonly ComboBox cbVPNTimeConfig;
        [Builder.Object] private readonly ListStore storeVPNTimeConfig;
        [Builder.Object] private readonly SpinButton sbVPNExistingSessionWaitTime;

        [Builder.Object] private readonly Entry txtNetworkAdapter;
        [Builder.Object] private readonly Button butBrowseNetworkAdapter;
        [Builder.Object] private readonly SpinButton sbAdapterIPWaitTime;
        [Builder.Object] private readonly SpinButton sbAdapterAfterIPDelayMilliseconds;

        [Builder.Object] private readonly Frame frameCommands;
        [Builder.Object] private readonly TreeView tvCommands;
        [Builder.Object] private readonly ListStore storeCommands;
        [Builder.Object] private readonly Button butMoveUp;
        [Builder.Object] private readonly Button butMoveDown;
        [Builder.Object] private readonly Button butAdd;
        [Builder.Object] private readonly Button butEdit;
        [Builder.Object] private readonly Button butDelete;
        [Builder.Object] private readonly CheckButton chkAfterConnectVpnCommandEnabled;
        [Builder.Object] private readonly CheckButton chkRunRoutesInBatch;
        [Builder.Object] private readonly CheckButton chkBeforeDisconnectVpnCommandEnabled;

        /// <summary>
        /// The entry being edited; LoadSettings reads its VPN object and SaveConnectionFromControls
        /// writes back into the same object.
        /// </summary>
        private readonly Connection connection;
        /// <summary>
        /// The view most recently built by LoadVPNTypeFromControls, or null when the factory gave
        /// none; SetControlStates enables it only while VPNEnabled holds.
        /// </summary>
        private BaseVPNSettingsView currentFrame;
        /// <summary>
        /// Every type view built while this form is open, at most one per application and subtype
        /// pair, so each one keeps receiving SetControlStates even after its page is removed.
        /// </summary>
        readonly List<BaseVPNSettingsView> vpnFrameList;
        /// <summary>
        /// Shared with the advanced settings window; CanSave reads its adapter name and
        /// SaveConnectionFromControls writes it to the entry last.
        /// </summary>
        readonly VPNConnectionAdvancedSettings advancedSettings;
        /// <summary>
        /// Copied into each type view's IsEmbeddedMode on every SetControlStates call.
        /// </summary>
        public bool EmbeddedMode { get; set; } = false;

        /// <summary>
        /// True unless in view mode and, for a non-VPN entry, unless the open mode is AlwaysOn.
        /// Example: a non-VPN entry with mode Disabled still has the type combo enabled, but with
        /// AlwaysOn it does not.
        /// </summary>
        private bool VPNTypeEnabled { get => (this.connection.ConnectionType == ConnectionType.VPN || this.CurrentVPNMode != VPNMode.AlwaysOn) && !this.IsViewMode; }
        /// <summary>
        /// Narrower than VPNTypeEnabled: for a non-VPN entry both Disabled and AlwaysOn make it
        /// false. A VPN-type entry is always enabled unless the view is read-only.
        /// </summary>
        private bool VPNEnabled { get => (this.connection.ConnectionType == ConnectionType.VPN || (this.CurrentVPNMode != VPNMode.Disabled && this.CurrentVPNMode != VPNMode.AlwaysOn)) && !this.IsViewMode; }
        /// <summary>
        /// Used in SetControlStates so that a Disabled open mode leaves the close mode and group
        /// controls insensitive.
        /// </summary>
        private bool AllowCloseMode { get => this.CurrentVPNMode != VPNMode.Disabled; }
        private string CredentialConnectionGroup { get; set; }

        /// <summary>
        /// The credential id in stored form: each fixed source maps to its own marker id, while
        /// CredentialConnection yields the id of the selected session entry.
        /// </summary>
        private string CredentialConnectionID
        {
            get
            {
                // Db and DataSource share one marker id, so GetCredentialSourceMode turns either
                // back into DataSource.
                switch (this.CredentialSourceMode)
                {
                    case CredentialSourceMode.None:
                        return string.Empty;
                    case CredentialSourceMode.MyCredential:
                        return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                    case CredentialSourceMode.FromPrivateData:
                        return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                    case CredentialSourceMode.Db:
                    case CredentialSourceMode.DataSource:
                        return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
                    case CredentialSourceMode.OnePassword:
                        return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                    case CredentialSourceMode.Console:
                        return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                    case CredentialSourceMode.AskPerConnection:
                        return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                    default:
                        {
                            // Only CredentialConnection reaches here among the listed modes; the
                            // result is null when no session row is active, and also when the row
                            // holds no Connection.
                            if (!this.cbCredentialSession.GetActiveIter(out var iter))
                                return null;

                            var connection = this.storeCredentialSession.GetValue(iter, COMBO_BOX_VALUE) as Connection;

                            return connection?.ID.ToString();
                        }
                }
            }
            // Selects the session row whose entry id matches the value, ignoring case; marker ids
            // and empty values leave the first row selected and stop there.
            set
            {
                if (this.cbCredentialSession == null)
                    return;

                // Resets to row 0 first, so a marker id, an empty value or a failed search never
                // leaves an earlier choice selected.
                this.cbCredentialSession.Active = 0;
                if (string.IsNullOrEmpty(value) ||
                    value == "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA" ||
                    value == "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF" ||
                    value == "E2CC9029-CA3A-4308-BA54-16D5029BC8ED" ||
                    value == "9F3C3BCF-068A-4927-B996-CA52154CAE3B" ||
                    value == "245A4245-48E7-4DF5-9C4C-11861D8E1F81" ||
                    value == "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC" ||
                    value == "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F")
                    return;

                var found = false;
                // Foreach stops at the first row whose returned value is true, so only the first
                // matching entry gets selected.
                this.storeCredentialSession.Foreach((model, path, iter) =>
                {
                    if (!(model.GetValue(iter, COMBO_BOX_VALUE) is Connection conn) ||
                        !string.Equals(conn.ID.ToString(), value, StringComparison.CurrentCultureIgnoreCase))
                        return false;

                    this.cbCredentialSession.SetActiveIter(iter);
                    found = true;
                    return true;

                });

                if (found)
                    return;

                // Reached only when the id names an entry missing from the sorted credentials
                // list; the row stays at 0, so saving would store that row's id instead.
                UIManager.ShowValidationMessage(MsgResources.UnableToFindTheCredentialsSessionForTheVPNThisSettingWillBeLost);
            }
        }

        /// <summary>
        /// The credential id that CredentialDynamicValue and CredentialDynamicDescription were
        /// picked for; when it differs from CredentialConnectionID those values count as stale.
        /// </summary>
        private string CredentialDynamicConnectionID { get; set; }
        private string CredentialDynamicDescription { get; set; }
        private string CredentialDynamicValue { get; set; }

        BaseVPNSettingsView CurrentVPNSettingView
        {
            // Null whenever page 1 is missing or is not a type view, for example after the factory
            // built nothing for the chosen type.
            get { return notebook.GetNthPage(1) as BaseVPNSettingsView; }
        }

        /// <summary>
        /// Falls back to None when no credential mode row is active.
        /// </summary>
        private CredentialSourceMode CredentialSourceMode
        {
            get
            {
                if (!this.cbCredentialMode.GetActiveIter(out var iter))
                    return CredentialSourceMode.None;

                return (CredentialSourceMode)this.storeCredentialMode.GetValue(iter, COMBO_BOX_VALUE);
            }
        }

        /// <summary>
        /// Null when no type is selected; most of SetControlStates treats that as a type that
        /// supports neither open, close nor credentials.
        /// </summary>
        VPNTypeDescriptor CurrentVPNTypeDescriptor
        {
            get
            {
                if (!this.cbVPNType.GetActiveIter(out var iter))
                    return null;

                return this.storeVPNType.GetValue(iter, COMBO_BOX_VPN_VALUE) as VPNTypeDescriptor;
            }
        }

        /// <summary>
        /// Falls back to Disabled when no row is active, which lets CanSave pass without further
        /// checks.
        /// </summary>
        private VPNMode CurrentVPNMode
        {
            get
            {
                if (!this.cbVPNOpenMode.GetActiveIter(out var iter))
                    return VPNMode.Disabled;

                return (VPNMode)this.storeVPNOpenMode.GetValue(iter, COMBO_BOX_VALUE);
            }
        }

        /// <summary>
        /// Without an active row this returns the enum's zero value, not a named member chosen
        /// here.
        /// </summary>
        private VPNCloseMode CurrentVPNCloseMode
        {
            get
            {
                if (!this.cbVPNCloseMode.GetActiveIter(out var iter))
                    return 0;

                return (VPNCloseMode)this.storeVPNCloseMode.GetValue(iter, COMBO_BOX_VALUE);
            }
        }

        /// <summary>
        /// Also returns the zero value when nothing is selected; OnAfterExecuteWaitChange compares
        /// it with WaitAdapterProcessAreReady.
        /// </summary>
        private VPNConnectionWaitType CurrentWaitType
        {
            get
            {
                if (!this.cbVPNTimeConfig.GetActiveIter(out var iter))
                    return 0;

                return (VPNConnectionWaitType)this.storeVPNTimeConfig.GetValue(iter, COMBO_BOX_VALUE);
            }
        }

        /// <summary>
        /// The command object in the selected row of the commands tree, or null when no row is
        /// selected.
        /// </summary>
        private VPNConnectionCommand CurrentVPNConnectionCommand
        {
            get
            {
                if (!this.tvCommands.Selection.GetSelected(out var iter))
                    return null;

                return this.storeCommands.GetValue(iter, COMMANDS_COLUMN_VALUE) as VPNConnectionCommand;
            }
        }

        public ConnectionVPNSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The lists are filled before the change handlers are attached, so loading writes
        /// nothing back; the type combo's own handler (from the layout) builds the type page.
        /// </summary>
        private ConnectionVPNSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect binds the Builder.Object fields and the layout's signal handlers, so
            // every control field is set before LoadSettings touches them.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            this.vpnFrameList = new List<BaseVPNSettingsView>();
            // Created from the entry up front so the advanced window and CanSave work on the same
            // object before any save.
            this.advancedSettings = new VPNConnectionAdvancedSettings(connection);

            this.LoadSettings();

            // Attached only after LoadSettings, so filling the combos does not run
            // SetControlStates repeatedly on a half-filled form.
            this.cbVPNOpenMode.Changed += (sender, args) => this.SetControlStates();
            this.cbVPNCloseMode.Changed += (sender, args) => this.SetControlStates();
            this.cbCredentialMode.Changed += (sender, args) => this.SetControlStates();
            this.cbCredentialSession.Changed += (sender, args) => this.SetControlStates();
            this.chkCloseConnectionAfterTime.Toggled += (sender, args) => this.SetControlStates();
            this.tvCommands.Selection.Changed += (sender, args) => this.SetControlStates();

            // One explicit pass brings all sensitivity and visibility in line with the loaded
            // values.
            this.SetControlStates();
        }

        /// <summary>
        /// Fills every control from the entry's VPN settings; the reverse of
        /// SaveConnectionFromControls.
        /// </summary>
        private void LoadSettings()
        {
            var vpn = this.connection.VPN;

            // Each PopulateLocalized call fills the combo from the enum and selects the member the
            // predicate matches, here the entry's stored value.
            this.cbVPNOpenMode.PopulateLocalized<VPNMode>(value => value == vpn.Mode);
            this.cbVPNCloseMode.PopulateLocalized<VPNCloseMode>(value => value == vpn.CloseMode);
            this.cbVPNReconnectMode.PopulateLocalized<VPNReconnectMode>(value => value == vpn.ReconnectMode);
            this.cbVPNTimeConfig.PopulateLocalized<VPNConnectionWaitType>(value => value == vpn.VPNConnectionWaitType);

            // A null group list is treated as empty; the combo's text entry then shows the stored
            // name even if no listed group matches it.
            foreach (var groupName in VPNManager.GetAllVPNGroupName(ConnectionManager.Connections) ?? new string[0])
            {
                this.storeVPNGroupName.AppendValues(groupName);
            }

            this.cbVPNGroupName.Entry.Text = vpn.VPNGroupName ?? string.Empty;

            // The credential sessions are listed before the mode, so the mode's id can select its
            // row.
            var credentials = new List<Connection>(EngineCurrencyManager.CurrentUIEngine.CredentialsAndCredentialDataEntries ?? new Connection[0]);
            credentials.Sort((x, y) => string.Compare(x.NameFull, y.NameFull, StringComparison.Ordinal));
            credentials.ForEach(credential => this.storeCredentialSession.AppendValues(credential.NameFull, credential));

            // Worked out from the stored id before the mode combo is filled, so the predicate can
            // select the matching mode row; any id that is not a marker selects
            // CredentialConnection.
            var credentialMode = GetCredentialSourceMode(vpn.VPNCredentialConnectionID);
            EnumHelper.PopulateLocalizedFromList(this.cbCredentialMode, new[]
            {
                CredentialSourceMode.None,
                CredentialSourceMode.CredentialConnection,
                CredentialSourceMode.MyCredential,
                CredentialSourceMode.FromPrivateData,
                CredentialSourceMode.DataSource,
                CredentialSourceMode.OnePassword,
                CredentialSourceMode.AskPerConnection,
                CredentialSourceMode.Console
            }, value => value == credentialMode);

            this.CredentialConnectionID = vpn.VPNCredentialConnectionID;
            // Given the same id as the credential, so a stored dynamic description counts as
            // current and its label shows in SetControlStates.
            this.CredentialDynamicConnectionID = vpn.VPNCredentialConnectionID;
            this.CredentialDynamicValue = vpn.CredentialDynamicValue;
            this.CredentialDynamicDescription = vpn.CredentialDynamicDescription;
            this.CredentialConnectionGroup = vpn.CredentialConnectionGroup;
            this.txtPrivateVaultSearch.Text = vpn.PrivateVaultSearchString ?? string.Empty;

            foreach (var command in vpn.VPNConnectionCommands ?? new VPNConnectionCommand[0])
            {
                // The two middle columns are display text built by passing the same fixed gateway
                // token to the command's getters; only the last column is read back when saving.
                this.storeCommands.AppendValues(command.Name, command.GetAfterConnectCommand("$GATEWAY$"), command.GetBeforeDisconnectCommand("$GATEWAY$"), command);
            }

            this.chkAfterConnectVpnCommandEnabled.Active = vpn.IsAfterConnectCommandEnabled;
            this.chkBeforeDisconnectVpnCommandEnabled.Active = vpn.IsBeforeDisconnectCommandEnabled;
            this.chkRunRoutesInBatch.Active = vpn.RunRoutesInBatch;
            this.chkGoOfflineOnConnect.Active = vpn.GoOfflineOnConnect;
            this.chkGoOnlineOnDisconnectAfter.Active = vpn.GoOnlineOnDisconnect;
            this.sbGoOnlineOnDisconnectDelay.Value = vpn.GoOnlineOnDisconnectDelay;
            this.chkUseAdapterToDetectOpened.Active = vpn.UseAdapterToDetectOpened;
            // Only DefaultBoolean.True checks the box; saving writes True or Default, so a stored
            // False comes back as Default.
            this.chkEnableAutoDetectIsOnlineVPN.Active = vpn.EnableAutoDetectIsOnlineVPN == DefaultBoolean.True;
            this.sbVPNExistingSessionWaitTime.Value = vpn.ExistingSessionWaitTime;
            this.sbAdapterIPWaitTime.Value = vpn.AdapterIPWaitTime;
            this.sbAdapterAfterIPDelayMilliseconds.Value = vpn.AdapterAfterIPDelayMilliseconds;
            this.txtNetworkAdapter.Text = vpn.AdapterName ?? string.Empty;
            // A positive time checks the box; for example a stored 30 checks it and puts 30 in the
            // spin, while 0 leaves it unchecked.
            this.chkCloseConnectionAfterTime.Active = vpn.CloseConnectionAfterTime > 0;
            this.sbCloseConnectionAfterTime.Value = vpn.CloseConnectionAfterTime;

            // Selecting the type last runs OnTypeChange, which builds the type's settings page
            // from the entry.
            foreach (var descriptor in VPNManager.Descriptors)
            {
                var iter = this.storeVPNType.AppendValues((Pixbuf)descriptor.DefaultSmallImage, descriptor.DisplayName, descriptor);
                // If several descriptors match the stored application and subtype, each one is
                // selected in turn and the last one stays active.
                if (descriptor.Application == vpn.Application && descriptor.ApplicationSubType == vpn.ApplicationSubType)
                {
                    this.cbVPNType.SetActiveIter(iter);
                }
            }
        }

        /// <summary>
        /// The reverse of the marker ids that CredentialConnectionID writes for the fixed sources.
        /// </summary>
        private static CredentialSourceMode GetCredentialSourceMode(string credentialConnectionID)
        {
            // Compared in upper case, so a marker id stored in lower case still maps to its mode;
            // DataSource is returned for the id that Db also writes.
            switch (credentialConnectionID?.ToUpperInvariant())
            {
                case null:
                case "":
                    return CredentialSourceMode.None;
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    return CredentialSourceMode.MyCredential;
                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    return CredentialSourceMode.FromPrivateData;
                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                    return CredentialSourceMode.DataSource;
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    return CredentialSourceMode.OnePassword;
                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    return CredentialSourceMode.AskPerConnection;
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    return CredentialSourceMode.Console;
                default:
                    // Any other non-empty value is taken to be the id of a credential entry.
                    return CredentialSourceMode.CredentialConnection;
            }
        }


        /// <summary>
        /// Returns false without writing anything when validation fails; otherwise writes every
        /// control back to the entry.
        /// </summary>
        public override bool Save()
        {
            if (!CanSave())
                return false;

            SaveConnectionFromControls();
            return true;
        }

        private bool CanSave()
        {
            // A Disabled open mode skips all checks, even with no type or an incomplete type page.
            if (this.CurrentVPNMode == VPNMode.Disabled)
                return true;

            // Fails when there is no type page and the descriptor is null or not marked
            // unsupported; for example a null descriptor gives a null IsSupported, which is not
            // false, so the message shows.
            if (this.CurrentVPNSettingView == null && this.CurrentVPNTypeDescriptor?.IsSupported != false)
            {
                UIManager.ShowValidationMessage(MsgResources.NoVPNTypeSelected);
                return false;
            }

            //Check the network adapter
            if (this.CurrentVPNMode == VPNMode.OpenSSL && string.IsNullOrEmpty(this.advancedSettings.DetectNetworkAdapterName))
            {
                UIManager.ShowValidationMessage(MsgResources.TheVPNNetworkAdapterNameIsRequired);
                return false;
            }

            // With no type page the expression is null and ?? turns it into false, so validation
            // passes; otherwise it fails only when the page's own check returns false.
            if (!this.CurrentVPNSettingView?.CanSaveConnectionFromControls() ?? false)
                return false;


            return true;
        }

        private void SaveConnectionFromControls()
        {
            // Does nothing when there is no VPN object to write into.
            if (this.connection?.VPN == null)
                return;

            // For an entry that is itself a VPN, only the mode and close mode are forced, and
            // nothing else on this form is written.
            if (this.connection.ConnectionType == ConnectionType.VPN)
            {
                this.connection.VPN.Mode = VPNMode.Disabled;
                this.connection.VPN.CloseMode = VPNCloseMode.OnApplicationClose;
                return;
            }

            // Called before any field is set, so every value assigned below replaces whatever the
            // reset leaves.
            this.connection.ResetVPN();

            // Dynamic values belong to the credential they were picked for. Example: a value
            // picked for entry A, then a switch to entry B, makes the ids differ, so the value is
            // dropped.
            if (this.CredentialDynamicConnectionID != this.CredentialConnectionID)
            {
                this.CredentialDynamicValue = string.Empty;
                this.CredentialDynamicDescription = string.Empty;
            }

            this.connection.VPN.VPNCredentialConnectionID = this.CredentialConnectionID;
            // Cleared by default; only the OnePassword and CredentialConnection cases below write
            // the dynamic value and description back.
            this.connection.VPN.CredentialDynamicValue = string.Empty;
            this.connection.VPN.CredentialDynamicDescription = string.Empty;
            this.connection.VPN.CredentialConnectionGroup = this.CredentialConnectionGroup;

            // Each fixed source writes its own marker id, the same ones the CredentialConnectionID
            // getter returns.
            switch (this.CredentialSourceMode)
            {
                case CredentialSourceMode.MyCredential:
                    this.connection.VPN.VPNCredentialConnectionID = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                    break;
                case CredentialSourceMode.FromPrivateData:
                    this.connection.VPN.VPNCredentialConnectionID = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                    break;
                case CredentialSourceMode.Db:
                case CredentialSourceMode.DataSource:
                    this.connection.VPN.VPNCredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
                    break;
                case CredentialSourceMode.OnePassword:
                    this.connection.VPN.VPNCredentialConnectionID = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                    this.connection.VPN.CredentialDynamicValue = this.CredentialDynamicValue;
                    this.connection.VPN.CredentialDynamicDescription = this.CredentialDynamicDescription;
                    break;
                case CredentialSourceMode.AskPerConnection:
                    this.connection.VPN.VPNCredentialConnectionID = "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                    // Only AskPerConnection saves the search text from the private vault field.
                    this.connection.VPN.PrivateVaultSearchString = this.txtPrivateVaultSearch.Text;
                    break;
                case CredentialSourceMode.CredentialConnection:
                    this.connection.VPN.VPNCredentialConnectionID = this.CredentialConnectionID;
                    this.connection.VPN.CredentialDynamicValue = this.CredentialDynamicValue;
                    this.connection.VPN.CredentialDynamicDescription = this.CredentialDynamicDescription;
                    break;
                case CredentialSourceMode.Console:
                    this.connection.VPN.VPNCredentialConnectionID = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                    break;
                case CredentialSourceMode.None:
                    break;
            }

            this.connection.VPN.Mode = this.CurrentVPNMode;
            this.connection.VPN.CloseMode = this.CurrentVPNCloseMode;
            // Saves the combo's free text, so a typed name that is not in the list is kept.
            this.connection.VPN.VPNGroupName = this.cbVPNGroupName.Entry.Text;

            // Without a selected type the stored application and subtype are not written here.
            if (this.CurrentVPNTypeDescriptor != null)
            {
                this.connection.VPN.Application = CurrentVPNTypeDescriptor.Application;
                this.connection.VPN.ApplicationSubType = CurrentVPNTypeDescriptor.ApplicationSubType;
            }

            var listCommands = new List<VPNConnectionCommand>();
            // Rows are collected in tree order, which is the order the move buttons set; the walk
            // stops at the first row that holds no command.
            this.storeCommands.Foreach((model, path, iter) =>
            {
                if (!(model.GetValue(iter, COMMANDS_COLUMN_VALUE) is VPNConnectionCommand command))
                    return true;

                listCommands.Add(command);
                return false;
            });

            this.connection.VPN.VPNConnectionCommands = listCommands.ToArray();
            this.connection.VPN.IsAfterConnectCommandEnabled = this.chkAfterConnectVpnCommandEnabled.Active;
            this.connection.VPN.IsBeforeDisconnectCommandEnabled = this.chkBeforeDisconnectVpnCommandEnabled.Active;

            this.connection.VPN.RunRoutesInBatch = this.chkRunRoutesInBatch.Active;
            this.connection.VPN.GoOfflineOnConnect = this.chkGoOfflineOnConnect.Active;
            this.connection.VPN.GoOnlineOnDisconnect = this.chkGoOnlineOnDisconnectAfter.Active;
            this.connection.VPN.GoOnlineOnDisconnectDelay = this.sbGoOnlineOnDisconnectDelay.ValueAsInt;
            this.connection.VPN.UseAdapterToDetectOpened = this.chkUseAdapterToDetectOpened.Active;

            // The reconnect mode is written only when a row is active.
            if (this.cbVPNReconnectMode.GetActiveIter(out var iterReconnect))
                this.connection.VPN.ReconnectMode = (VPNReconnectMode)this.storeVPNReconnectMode.GetValue(iterReconnect, COMBO_BOX_VALUE);

            this.connection.VPN.EnableAutoDetectIsOnlineVPN = this.chkEnableAutoDetectIsOnlineVPN.Active ? DefaultBoolean.True : DefaultBoolean.Default;

            this.connection.VPN.ExistingSessionWaitTime = this.sbVPNExistingSessionWaitTime.ValueAsInt;
            this.connection.VPN.AdapterIPWaitTime = this.sbAdapterIPWaitTime.ValueAsInt;
            this.connection.VPN.AdapterAfterIPDelayMilliseconds = this.sbAdapterAfterIPDelayMilliseconds.ValueAsInt;
            this.connection.VPN.AdapterName = this.txtNetworkAdapter.Text;

            this.connection.VPN.VPNConnectionWaitType = this.CurrentWaitType;

            // Writes 0 when the box is unchecked, whatever the spin shows, which matches the >0
            // test on load.
            this.connection.VPN.CloseConnectionAfterTime = this.chkCloseConnectionAfterTime.Active ? this.sbCloseConnectionAfterTime.ValueAsInt : 0;

            // The type page saves its own fields after the common ones, and advancedSettings
            // follows last.
            this.CurrentVPNSettingView?.Save();

            this.advancedSettings.SaveToConnection(this.connection);

        }

        private void LoadVPNTypeFromControls()
        {
            // With no type selected nothing is built and the logo is left unchanged.
            if (this.CurrentVPNTypeDescriptor is not { } d)
                return;

            // The factory may return something that is not a type view; then currentFrame is null
            // and no page is added, though the logo below is still updated.
            this.currentFrame = SettingsViewFactories.SettingsView.Create(d, this.connection) as BaseVPNSettingsView;

            this.imgLogo.Pixbuf = (Pixbuf) d.DefaultLargeImage;

            if (this.currentFrame == null)
                return;

            // One view is kept per application and subtype pair, so SetControlStates updates each
            // kind once. A newer view of a pair replaces the older one in the list.
            this.vpnFrameList.RemoveAll(view => view.Application == this.currentFrame.Application && view.ApplicationSubType == this.currentFrame.ApplicationSubType);
            this.vpnFrameList.Add(this.currentFrame);

            // Inserted at index 1 so that CurrentVPNSettingView, which reads that index, returns
            // this new view for the calls that follow.
            this.notebook.InsertPage(this.currentFrame, new Label(UIResources.gbSettings + " (" + CurrentVPNTypeDescriptor.DisplayName + ")"), 1);
            this.CurrentVPNSettingView.IsPrivate = this.connection.IsPrivate;
            this.CurrentVPNSettingView.CurrentConnectionID = this.connection.ID;
            this.CurrentVPNSettingView.RefreshVPNList();
            // The id and the list refresh are set before LoadInControls, so the page fills its
            // controls with those already known.
            this.CurrentVPNSettingView.LoadInControls(this.connection);
        }

        private void SetControlStates()
        {
            // Both flags are false when no type is selected.
            var allowClose = this.CurrentVPNTypeDescriptor != null && this.CurrentVPNTypeDescriptor.SupportVPNClose;
            var allowOpen = this.CurrentVPNTypeDescriptor != null && this.CurrentVPNTypeDescriptor.SupportVPNOpen;

            // A VPN-type entry cannot have its own VPN: the open mode is forced to the Disabled
            // row, and the combo is made insensitive further down.
            if (this.connection.ConnectionType == ConnectionType.VPN)
                this.storeVPNOpenMode.Foreach((model, path, iterVpnType) =>
                {
                    if ((VPNMode)model.GetValue(iterVpnType, COMBO_BOX_VALUE) != VPNMode.Disabled)
                        return false;

                    this.cbVPNOpenMode.SetActiveIter(iterVpnType);
                    return true;
                });

            // The credential controls need a type that supports credentials, and an enabled VPN or
            // AlwaysOn mode.
            this.cbCredentialMode.Sensitive = this.CurrentVPNTypeDescriptor != null && this.CurrentVPNTypeDescriptor.SupportCredentials && (VPNEnabled || this.CurrentVPNMode == VPNMode.AlwaysOn);
            this.txtPrivateVaultSearch.Sensitive = this.cbCredentialMode.Sensitive || this.CurrentVPNMode == VPNMode.AlwaysOn;
            // The vault search field shows only for AskPerConnection; the session combo and its
            // button show only for CredentialConnection.
            this.txtPrivateVaultSearch.Visible = this.CredentialSourceMode == CredentialSourceMode.AskPerConnection;

            this.cbCredentialSession.Sensitive = this.CredentialSourceMode != CredentialSourceMode.None && (VPNEnabled || this.CurrentVPNMode == VPNMode.AlwaysOn);
            this.cbCredentialSession.Visible = this.CredentialSourceMode == CredentialSourceMode.CredentialConnection;

            this.butCredentialSession.Sensitive = this.CredentialSourceMode != CredentialSourceMode.None && (VPNEnabled || this.CurrentVPNMode == VPNMode.AlwaysOn);
            this.butCredentialSession.Visible = this.CredentialSourceMode == CredentialSourceMode.CredentialConnection;

            this.butMyCredentials.Sensitive = this.CredentialSourceMode == CredentialSourceMode.FromPrivateData;
            this.butMyCredentials.Visible = this.CredentialSourceMode == CredentialSourceMode.FromPrivateData;

            // The dynamic value button needs CredentialConnection mode and a selected credential
            // type that supports dynamic values.
            this.butCredentialDynamicValue.Visible = this.CredentialSourceMode == CredentialSourceMode.CredentialConnection && CredentialTypeManager.SupportCredentialDynamicValue(this.CredentialConnectionID, false);

            // The stored description is shown as the button label only while it belongs to the
            // currently selected credential; otherwise the default label returns and the clear
            // button hides.
            if (!string.IsNullOrEmpty(this.CredentialDynamicDescription) && this.CredentialDynamicConnectionID == this.CredentialConnectionID)
            {
                this.butCredentialDynamicValue.Label = this.CredentialDynamicDescription;
                this.butClearCredentialDynamicValue.Visible = true;
            }
            else
            {
                this.butCredentialDynamicValue.Label = UIResources.butCredentialDynamicValue;
                this.butClearCredentialDynamicValue.Visible = false;
            }

            // Shown only in CredentialConnection mode and only when the selected id equals
            // Guid.Empty as a string; it is enabled outside view mode.
            this.butCredentialConnectionGroup.Visible = CredentialSourceMode == CredentialSourceMode.CredentialConnection && this.CredentialConnectionID == Guid.Empty.ToString();
            this.butCredentialConnectionGroup.Sensitive = !this.IsViewMode;

            this.cbVPNOpenMode.Sensitive = !this.IsViewMode && !(this.connection.ConnectionType == ConnectionType.VPN);
            // Close mode needs a type that supports closing, a writable view, an open mode other
            // than Disabled, and an enabled VPN.
            var sensitiveTemp = allowClose && !this.IsViewMode && this.AllowCloseMode && this.VPNEnabled;
            this.lblClose.Sensitive = sensitiveTemp;
            this.cbVPNCloseMode.Sensitive = sensitiveTemp;

            // A group can be set only when closing is allowed, the close mode is not
            // OnApplicationClose, and the entry is not itself a VPN.
            this.lblVPNGroup.Sensitive = this.cbVPNGroupName.Sensitive = sensitiveTemp && this.CurrentVPNCloseMode != VPNCloseMode.OnApplicationClose && !(this.connection.ConnectionType == ConnectionType.VPN);
            this.butAddVPNGroup.Sensitive = this.cbVPNGroupName.Sensitive;

            // Connecting and disconnecting from here need type support, an enabled VPN and an
            // entry that is not itself a VPN.
            this.butConnectVPN.Sensitive = allowOpen && this.VPNEnabled && !(this.connection.ConnectionType == ConnectionType.VPN);
            this.butDisconnectVPN.Sensitive = allowClose && this.VPNEnabled && !(this.connection.ConnectionType == ConnectionType.VPN);

            var openMode = this.CurrentVPNMode;

            // The advanced button is offered only for the four open modes listed here.
            this.butAdvancedSettings.Visible = this.VPNEnabled && (openMode == VPNMode.OpenVPN || openMode == VPNMode.WireGuard || openMode == VPNMode.OpenSSL || openMode == VPNMode.RasphoneManual);

            if (this.currentFrame != null)
                this.currentFrame.Sensitive = this.VPNEnabled;

            // The type combo stays locked for VPN-type entries even though VPNTypeEnabled is true
            // for them.
            this.lblType.Sensitive = this.cbVPNType.Sensitive = this.VPNTypeEnabled && !(this.connection.ConnectionType == ConnectionType.VPN);

            // Always by pass the control state in the VPN view
            foreach (var view in this.vpnFrameList)
            {
                // Every kept type view is told whether a credential source is in use and then
                // recomputes its own states, including views whose page is not shown.
                view.UseCredentialRepository = this.CredentialSourceMode != CredentialSourceMode.None && this.cbCredentialMode.Sensitive;
                view.IsEmbeddedMode = EmbeddedMode;
                view.SetControlStates();
            }

            // Advanced
            this.boxAdvanced.Sensitive = this.VPNEnabled && !(this.CurrentVPNTypeDescriptor is VPNLinkTypeDescriptor);

            VPNConnectionCommand command = null;
            bool canMoveUp = false;
            bool canMoveDown = false;
            // Up is allowed only when a previous row exists and down only when a next row exists,
            // which keeps the move handlers from running at the ends.
            if (this.tvCommands.Selection.GetSelected(out var iter))
            {
                command = this.storeCommands.GetValue(iter, COMMANDS_COLUMN_VALUE) as VPNConnectionCommand;
                var iterUp = iter;
                var iterDown = iter;
                canMoveUp = this.storeCommands.IterPrevious(ref iterUp);
                canMoveDown = this.storeCommands.IterNext(ref iterDown);
            }

            this.butMoveUp.Sensitive = command != null && canMoveUp;
            this.butMoveDown.Sensitive = command != null && canMoveDown;
            this.butEdit.Sensitive = command != null;
            this.butDelete.Sensitive = command != null;

            this.sbCloseConnectionAfterTime.Sensitive = this.chkCloseConnectionAfterTime.Active;

            // Installation path
            var frameInstallationPath = this.CurrentVPNTypeDescriptor is { InstallationPathInfos.Length: > 0 };
            this.frameInstallationPath.Visible = frameInstallationPath;
        }

        /// <summary>
        /// Event when selecting group where the entry credential is
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnSelectCredentialConnectionGroup(object sender, EventArgs args)
        {
            using (var selectGroup = new SelectGroupWindow())
            {
                // The current group is passed in so the dialog opens on it.
                selectGroup.LoadConnectionList(this.CredentialConnectionGroup, EngineCurrencyManager.CurrentUIEngine.Credentials, false, true, true);

                if (selectGroup.Run() == (int)Gtk.ResponseType.Ok)
                {
                    this.CredentialConnectionGroup = selectGroup.CurrentGroup;
                    // An empty group gets the "all" label, since no group filter is set then.
                    this.butCredentialConnectionGroup.Label = string.IsNullOrEmpty(CredentialConnectionGroup) ? UIResources.butCredentialConnectionGroup_All : this.CredentialConnectionGroup;
                }

                selectGroup.Destroy();
            }
        }

        /// <summary>
        /// Event when selecting the embedded credential
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnBrowseCredentialDynamicParameter(object sender, EventArgs args)
        {
            // Looks up the selected credential entry by id and passes the current value and
            // description, so the dialog can start from them.
            var result = CredentialTypeManager.BrowseDynamicValue(this.connection, EngineCurrencyManager.DataSourceEngine.FindConnection(this.CredentialConnectionID), this.CredentialDynamicValue, this.CredentialDynamicDescription);
            // Anything other than an explicit true result, including a null result, leaves the
            // stored values unchanged.
            if (result?.Result != true)
                return;

            this.CredentialDynamicValue = result.Value;
            this.CredentialDynamicDescription = result.Description;
            // Records which credential the new value was picked for, so it is kept while that
            // credential stays selected.
            this.CredentialDynamicConnectionID = this.CredentialConnectionID;
            this.SetControlStates();
        }

        /// <summary>
        /// Event when selecting the clear embedded credential button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnClearDynamicValue(object sender, EventArgs args)
        {
            this.CredentialDynamicValue = string.Empty;
            this.CredentialDynamicDescription = string.Empty;
            // The id is cleared as well, so the label check in SetControlStates falls back to the
            // default text.
            this.CredentialDynamicConnectionID = string.Empty;
            this.SetControlStates();
        }

        /// <summary>
        /// Event when adding new VPN Group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnAddVPNGroup(object sender, EventArgs args)
        {
            var newVpnGroupNameWindow = new NewVPNGroupNameWindow();

            if (newVpnGroupNameWindow.Run() == (int)ResponseType.Ok)
                this.cbVPNGroupName.Entry.Text = newVpnGroupNameWindow.VPNGroupName;

            newVpnGroupNameWindow.Destroy();
        }


        /// <summary>
        /// Event when switching of VPN Type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTypeChange(object sender, EventArgs args)
        {
            // The old type page is removed before the new one is built; otherwise index 1 would
            // still hold the old page and CurrentVPNSettingView would return it.
            if (this.notebook.GetNthPage(1) is BaseVPNSettingsView)
                this.notebook.RemovePage(1);

            this.LoadVPNTypeFromControls();
            this.SetControlStates();
        }

        /// <summary>
        /// Event when selecting the "Advanced setting" button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnAdvancedSettings(object sender, EventArgs args)
        {
            // The window gets the shared advancedSettings object and the current open mode; its
            // result code is not checked.
            var window = new ConnectionVPNAdvancedSettingsWindow(this.advancedSettings, this.CurrentVPNMode);
            window.Run();
            window.Destroy();
        }

        /// <summary>
        /// Event when selection the credential in the select mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnCredentialSession(object sender, EventArgs args)
        {
            var credential = UIService.SelectCredential();
            if (credential == null)
                return;

            // Selects the session row whose entry compares equal to the chosen one; if the chosen
            // entry is not in the list, the selection does not change.
            this.storeCredentialSession.Foreach((model, path, iter) =>
            {
                if (!(model.GetValue(iter, COMBO_BOX_VALUE) is Connection c) || c != credential)
                    return false;

                this.cbCredentialSession.SetActiveIter(iter);

                return true;
            });
        }

        /// <summary>
        /// Event when Opening VPN
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnConnectVPN(object sender, EventArgs args)
        {
            // The form is validated and written to the entry before opening, so the VPN opens with
            // the values now on screen.
            if (!CanSave())
                return;

            SaveConnectionFromControls();
            VPNManager.OpenVPN(this.connection, null);
        }


        /// <summary>
        /// Event when closing VPN
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnDisconnectVPN(object sender, EventArgs args)
        {
            // Writes the controls to the entry before closing, without the CanSave check the
            // connect button does.
            SaveConnectionFromControls();
            VPNManager.CloseVPN(this.connection, true);
        }

        /// <summary>
        /// Event when opening the current personal credentials
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMyCredentials(object sender, EventArgs args)
        {
            ActionManager.EditMyPersonalCredentials();
        }

        /// <summary>
        /// Event when moving the selected command up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMoveUpCommand(object sender, EventArgs args)
        {
            // The up button is enabled only when a previous row exists, so the previous row found
            // here is the one to move before.
            if (!this.tvCommands.Selection.GetSelected(out var iter))
                return;

            var iterPrevious = iter;
            this.storeCommands.IterPrevious(ref iterPrevious);
            this.storeCommands.MoveBefore(iter, iterPrevious);
            this.SetControlStates();
        }

        /// <summary>
        /// Event when moving down the selected command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMoveDownCommand(object sender, EventArgs args)
        {
            if (!this.tvCommands.Selection.GetSelected(out var iter))
                return;

            // As with moving up, the down button's sensitivity ensures a next row exists to move
            // after.
            var iteNext = iter;
            this.storeCommands.IterNext(ref iteNext);
            this.storeCommands.MoveAfter(iter, iteNext);
            this.SetControlStates();
        }

        /// <summary>
        /// Event when adding a new Command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnAddCommand(object sender, EventArgs args)
        {
            // A blank command is edited, and a row is appended only if the dialog returns OK;
            // finally destroys the window on every path.
            var editWindow = new CustomVPNCommandWindow(new VPNConnectionCommand());
            try
            {
                if (editWindow.Run() != (int)ResponseType.Ok)
                    return;

                var command = editWindow.VpnConnectionCommand;

                this.storeCommands.AppendValues(command.Name, command.GetAfterConnectCommand("$GATEWAY$"), command.GetBeforeDisconnectCommand("$GATEWAY$"), command);
            }
            finally
            {
                editWindow.Destroy();
            }
        }

        /// <summary>
        /// Event when editing an existing command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnEditCommand(object sender, EventArgs args)
        {
            if (!this.tvCommands.Selection.GetSelected(out var iter))
                return;

            if (!(this.storeCommands.GetValue(iter, COMMANDS_COLUMN_VALUE) is VPNConnectionCommand command))
                return;

            var editWindow = new CustomVPNCommandWindow(command);
            try
            {
                if (editWindow.Run() != (int)ResponseType.Ok)
                    return;

                var newCommand = editWindow.VpnConnectionCommand;

                // Replaces all four columns of the same row, so the shown texts and the stored
                // object stay in step.
                this.storeCommands.SetValues(iter, newCommand.Name, newCommand.GetAfterConnectCommand("$GATEWAY$"), newCommand.GetBeforeDisconnectCommand("$GATEWAY$"), newCommand);
            }
            finally
            {
                editWindow.Destroy();
            }
        }


        /// <summary>
        /// Event when delete a selected command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnDeleteCommand(object sender, EventArgs args)
        {
            if (!this.tvCommands.Selection.GetSelected(out var iter))
                return;

            // Removes the selected row; the list of commands is read from the store only when
            // saving.
            this.storeCommands.Remove(ref iter);
        }


        /// <summary>
        /// Event when changing the after execution delay type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnAfterExecuteWaitChange(object sender, EventArgs args)
        {
            // The commands frame is enabled and the "Adapter" stack child shown only for
            // WaitAdapterProcessAreReady; every other wait type shows the "Time" child.
            this.frameCommands.Sensitive = this.CurrentWaitType == VPNConnectionWaitType.WaitAdapterProcessAreReady;
            this.stackWait.SetVisibleChildFull(this.CurrentWaitType == VPNConnectionWaitType.WaitAdapterProcessAreReady ? "Adapter" : "Time", StackTransitionType.None);
        }


        private void OnBrowseNetworkAdapter(object sender, EventArgs args)
        {
            // The dialog starts from the adapter name already typed, and only an OK result
            // replaces it.
            var window = new SelectNetworkAdapterWindow(this.txtNetworkAdapter.Text);
            if (window.Run() == (int)ResponseType.Ok)
                this.txtNetworkAdapter.Text = window.AdapterName;

            window.Destroy();
        }
    }
}
