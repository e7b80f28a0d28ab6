/*
 * Binds a GTK form, built from a builder, to the RDP settings of one Connection. The constructor
 * fills every widget from the connection through LoadSettings, signal handlers keep dependent
 * widgets sensitive or visible while the user edits, and Save copies the widget values back onto
 * the same object. OptionChanged picks one of three sub-modes: configured settings, a link to an
 * .rdp file, or embedded .rdp content. Each sub-mode is a named child of a Stack and is written by
 * its own block in Save. The port, keyboard layout, redirected folders and gateway credentials are
 * kept in fields between load and save, and dialogs replace those fields. Save returns false with
 * a message when the active sub-mode lacks a required value.
 */
using System;
using System.Data;
using System.Linq;
using Gtk;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;


using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Environment = System.Environment;

using Daldevel.RemoteDesktopManager.Kernel;
using System.IO;
using System.Text;
using Client.Windows;
using Core;
using Daldevel.Utils;
using Task = System.Threading.Tasks.Task;
using Path = System.IO.Path;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(RDPConnectionTypeDescriptor))]
    public class RDPConnectionSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        /// <summary>
        /// Used whenever the stored port is not positive; a loaded port of -1 shows "3389" on the
        /// port button, and the port dialogs start from this value.
        /// </summary>
        private const int DEFAULT_PORT = 3389;

        private int subMode = 0;    // 0 : configured; 1 : .rdp file; 2 : embedded .rdp file

        /// <summary>
        /// Its children "configured", "filename" and "embedded" are switched by OptionChanged
        /// together with SubMode.
        /// </summary>
        [Builder.Object] private readonly Stack stack;

        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtProgramPath;
        [Builder.Object] private readonly Entry txtWorkingDirectory;
        [Builder.Object] private readonly Entry txtRemoteProgram;
        [Builder.Object] private readonly Entry txtRemoteParameters;
        [Builder.Object] private readonly Entry txtExecuteAfterLogin;
        [Builder.Object] private readonly Entry txtServerName;
        /// <summary>
        /// Saved only when the gateway logon method is AccessToken, and editable only then through
        /// LogonMethodChanged.
        /// </summary>
        [Builder.Object] private readonly Entry txtGatewayAccessToken;
        [Builder.Object] private readonly Entry txtLoadBalancing;
        /// <summary>
        /// The Azure fields are written by Save only when the RDP type is Azure; the Hyper-V fields
        /// below it only when the type is HyperV.
        /// </summary>
        [Builder.Object] private readonly Entry txtAzureRoleName;
        [Builder.Object] private readonly Entry txtHyperVInstance;

        /// <summary>
        /// The label shows the port number, or a translation keyed by the button's name when the
        /// port is the default.
        /// </summary>
        [Builder.Object] private readonly Button btnPort;
        [Builder.Object] private readonly Button btnBrowseFolders;
        [Builder.Object] private readonly Button butBrowseHost;
        /// <summary>
        /// The label shows the chosen keyboard layout name, or a translation keyed by the button's
        /// name when no layout is set.
        /// </summary>
        [Builder.Object] private readonly Button btnChangeKeyboard;

        [Builder.Object] private readonly Box boxAlternateShell;
        [Builder.Object] private readonly Box boxRemoteApp;
        [Builder.Object] private readonly Box boxAfterLogin;
        [Builder.Object] private readonly Box boxReconnectionAttempts;

        /// <summary>
        /// Save forces this checkbox off when it is insensitive, in the same way it blanks the
        /// credential entries.
        /// </summary>
        [Builder.Object] private readonly CheckButton chkAskForCredential;
        [Builder.Object] private readonly CheckButton chkConsole;
        [Builder.Object] private readonly CheckButton chkSpanMultipleDisplays;
        [Builder.Object] private readonly CheckButton chkUseAllMonitors;
        [Builder.Object] private readonly CheckButton chkCenterOnScreen;
        [Builder.Object] private readonly CheckButton chkDisplayConnectionBar;
        [Builder.Object] private readonly CheckButton chkConnectionBarPinned;

        [Builder.Object] private readonly CheckButton chkPrinters;
        [Builder.Object] private readonly CheckButton chkSerialPorts;
        [Builder.Object] private readonly CheckButton chkHardDrives;
        [Builder.Object] private readonly CheckButton chkClipboard;
        [Builder.Object] private readonly CheckButton chkSmartCards;

        /// <summary>
        /// These map to RedirectRootMac, RedirectHomeMac and RedirectDrivesMac; only the last one
        /// enables the folder browse button.
        /// </summary>
        [Builder.Object] private readonly CheckButton chkRedirectAll;
        [Builder.Object] private readonly CheckButton chkRedirectHome;
        [Builder.Object] private readonly CheckButton chkRedirectSpecificFolders;

        [Builder.Object] private readonly CheckButton chkStartProgramOnConnection;
        [Builder.Object] private readonly CheckButton chkRemoteApp;
        [Builder.Object] private readonly CheckButton chkExecuteAfterLogin;
        [Builder.Object] private readonly CheckButton chkDataCompression;
        [Builder.Object] private readonly CheckButton chkReconnect;

        /// <summary>
        /// OnConnectionSpeedChanged presets these seven options. Five of them are stored inverted
        /// as Disable flags on the connection; font smoothing and desktop composition are stored
        /// directly.
        /// </summary>
        [Builder.Object] private readonly CheckButton chkDesktopBackground;
        [Builder.Object] private readonly CheckButton chkFontSmoothing;
        [Builder.Object] private readonly CheckButton chkDesktopComposition;
        [Builder.Object] private readonly CheckButton chkShowContentWhileDragging;
        [Builder.Object] private readonly CheckButton chkMenuAndWindowAnimation;
        [Builder.Object] private readonly CheckButton chkBitmapCaching;
        [Builder.Object] private readonly CheckButton chkThemes;

        [Builder.Object] private readonly CheckButton chkNetworkLevelAuthentication;
        [Builder.Object] private readonly CheckButton chkEnableTransportLayerSecurity;

        [Builder.Object] private readonly CheckButton chkPingForGateway;
        /// <summary>
        /// Decides whether "use these settings" saves the gateway usage method as Default (checked)
        /// or Always (unchecked).
        /// </summary>
        [Builder.Object] private readonly CheckButton chkGatewayBybassLocal;
        [Builder.Object] private readonly CheckButton chkGatewayUseCredentialsForRemote;

        [Builder.Object] private readonly CheckButton chkPromptCredsOnClient;
        [Builder.Object] private readonly CheckButton chkBackgroundInput;
        [Builder.Object] private readonly CheckButton chkPublicMode;
        [Builder.Object] private readonly CheckButton chkEnableSuperPan;
        [Builder.Object] private readonly CheckButton chkRestrictAdminMode;
        [Builder.Object] private readonly CheckButton chkEnhancedSession;

        /// <summary>
        /// Each combo model keeps the enum value in column 1, which Save and the change handlers
        /// read with GetValue(iter, 1).
        /// </summary>
        [Builder.Object] private readonly ComboBox cbRDPType;
        [Builder.Object] private readonly ComboBox cbRemoteDesktopSize;
        [Builder.Object] private readonly ComboBox cbScreenSizingMode;
        [Builder.Object] private readonly ComboBox cbColor;
        [Builder.Object] private readonly ComboBox cbRemoteAudio;
        [Builder.Object] private readonly ComboBox cbRemoteAudioRecording;
        [Builder.Object] private readonly ComboBox cbSendInputAsUnicode;
        [Builder.Object] private readonly ComboBox cbDataCompression;
        [Builder.Object] private readonly ComboBox cbConnectionSpeed;
        [Builder.Object] private readonly ComboBox cbAuthentificationLevels;
        [Builder.Object] private readonly ComboBox cbLogonMethod;
        [Builder.Object] private readonly ComboBox cbTransport;
        [Builder.Object] private readonly ComboBox cbEnableCredSSP;
        [Builder.Object] private readonly ComboBox cbLogoffMode;
        [Builder.Object] private readonly ComboBox cbAutoLogoff;
        [Builder.Object] private readonly ComboBox cbReconnectMode;
        /// <summary>
        /// Holds DefaultBoolean values; GetSandboxingValue converts them to and from the
        /// connection's ApplicationIntegrationMode.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbSandboxing;
        [Builder.Object] private readonly ComboBox cbCodecLevel;

        [Builder.Object] private readonly Label lblCustomWidth;
        [Builder.Object] private readonly Label lblCustomHeight;

        /// <summary>
        /// Visible only when the size is Custom, but Save writes both values whatever size is
        /// chosen.
        /// </summary>
        [Builder.Object] private readonly SpinButton sbCustomWidth;
        [Builder.Object] private readonly SpinButton sbCustomHeight;
        [Builder.Object] private readonly SpinButton sbAfterLoginDelay;
        [Builder.Object] private readonly SpinButton sbReconnectAttempts;
        [Builder.Object] private readonly SpinButton sbMinInputSendInterval;
        [Builder.Object] private readonly SpinButton sbAzureID;

        [Builder.Object] private readonly SizeGroup grpHardDrives;
        /// <summary>
        /// OnRDPTypeChange shows or hides every widget in these groups as one set.
        /// </summary>
        [Builder.Object] private readonly SizeGroup sizeGroupAzure;
        [Builder.Object] private readonly SizeGroup sizeGroupHyperV;

        [Builder.Object] private readonly Grid gridHardDrives;
        [Builder.Object] private readonly Grid gridRDGatewaySettings;

        /// <summary>
        /// LoadSettings selects one of these from GatewayProfileUsageMethod and GatewayUsageMethod,
        /// and Save maps the active one back to the pair.
        /// </summary>
        [Builder.Object] private readonly RadioButton rbGatewayAutoDetect;
        [Builder.Object] private readonly RadioButton rbGatewayDontUse;
        [Builder.Object] private readonly RadioButton rbGatewayUseTheseSettings;

        /// <summary>
        /// Not filled by Autoconnect; the constructor wraps the raw builder object in a
        /// PasswordEntry.
        /// </summary>
        private readonly PasswordEntry txtPassword;

        [Builder.Object] private readonly Entry txtRemoteDesktopFileName;
        /// <summary>
        /// Only seeds the name in the embedded file chooser; Save stores the label text and the
        /// buffer content, not this path.
        /// </summary>
        [Builder.Object] private readonly Entry txtRemoteDesktopEmbeddedFileName;

        /// <summary>
        /// Holds the file name without its folder, saved as DataFileName, and is hidden when empty.
        /// </summary>
        [Builder.Object] private readonly Label lblEmbeddedFileName;
        [Builder.Object] private readonly TextView txtEmbeddedContent;

        /// <summary>
        /// Starts with the loaded drives and is replaced as a whole when FolderSelectionWindow
        /// returns Apply; Save stores it as an array.
        /// </summary>
        private List<string> redirectedDrives = new List<string> { };
        /// <summary>
        /// A value of -1 or 0 stands for the default port. Save writes it unchanged to HostPort, so
        /// it stays non-positive unless a port dialog sets it.
        /// </summary>
        private int port;
        private Connection connection;
        /// <summary>
        /// Starts as the same object as connection. GatewayCredentialsWindow can replace it with
        /// another Connection, whose gateway fields Save then copies.
        /// </summary>
        private Connection gatewayCredentials;
        /// <summary>
        /// Holds the bypass-local choice. Save reads it at the "use these settings" step and then
        /// sets it from the checkbox.
        /// </summary>
        private bool? gatewayBypassLocalTempValue = false;
        /// <summary>
        /// The keyboard ID and display name come from the keyboard selection window; both are empty
        /// strings after a reset to the default.
        /// </summary>
        private string keyboardLayoutID;
        private string keyboardLayoutName;

        /// <summary>
        /// Negative values clamp to 0, so -2 becomes the configured mode. A value above 2 matches
        /// none of Save's blocks, and Save then only clears the file-link and embedded fields.
        /// </summary>
        private int SubMode
        {
            get => subMode;
            set => subMode = value < 0 ? 0 : value;
        }

        /// <summary>
        /// Set by OptionChanged. When true, Save accepts an empty host, and since the host entry is
        /// insensitive it stores an empty host.
        /// </summary>
        private bool UseHostRepository { get; set; }

        /// <summary>
        /// With no stored value, the getter derives one from the connection: true only for a
        /// Specific profile whose usage method is Default.
        /// </summary>
        private bool GatewayBypassLocalTemp
        {
            get
            {
                if (!gatewayBypassLocalTempValue.HasValue)
                {
                    gatewayBypassLocalTempValue = connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.Specific &&
                                                  connection.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.Default;
                }

                return gatewayBypassLocalTempValue.Value;
            }
            set => gatewayBypassLocalTempValue = value;
        }

        /// <summary>
        /// Creates a new builder for each view, so each instance owns its own widget tree.
        /// </summary>
        public RDPConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        { }

        /// <summary>
        /// The base class receives the builder's "MainWidget" as the root of this page.
        /// </summary>
        private RDPConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must run first: it fills the [Builder.Object] fields and wires the named handlers,
            // and everything below reads those fields.
            builder.Autoconnect(this);
            this.Translate();

            this.connection = connection;

            // Cosmetic
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butRevealPassword"));

            // Pairs the raw password entry with the same reveal button, and passes the connection
            // as TouchConnection.
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butRevealPassword") as Button)
            {
                TouchConnection = this.connection,
            };

            // Shares the connection reference. Until the credentials window returns Apply, Save
            // copies the connection's own gateway fields back onto itself.
            gatewayCredentials = connection;

            // Runs last so that every bound widget and the password entry exist before values are
            // written into them.
            LoadSettings(this.connection);
        }

        /// <summary>
        /// At most one of three blocks writes settings, chosen by SubMode and ConnectionType. The
        /// configured block needs type RDP, the file link needs RDPConfigured or RDP, and the
        /// embedded block needs RDP. Blocks that are not taken clear their own fields. For example,
        /// with SubMode 2 the file-link else branch clears RDPFileName before the embedded check,
        /// so that field stays cleared even when Save then returns false on empty content.
        /// </summary>
        public override bool Save()
        {
            // configured
            if (this.SubMode == 0 && this.connection.ConnectionType == ConnectionType.RDP)
            {
                // The host is required unless a host repository supplies it, in which case the
                // empty, insensitive entry is accepted.
                if (string.IsNullOrEmpty(this.txtHost.Text) && !this.UseHostRepository)
                {
                    UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
                    return false;
                }

                this.txtDomain.Text = this.txtDomain.Sensitive ? this.txtDomain.Text : "";
                this.txtUsername.Text = this.txtUsername.Sensitive ? this.txtUsername.Text : "";
                this.txtPassword.Password = this.txtPassword.Sensitive ? this.txtPassword.Password : "";
                // The prompt flag follows the same rule as the credential entries: an insensitive
                // checkbox saves as false.
                this.chkAskForCredential.Active = this.chkAskForCredential.Sensitive && this.chkAskForCredential.Active;

                // txtHost is insensitive when UseHostRepository is set, so the host is stored
                // empty in that case.
                this.connection.Host = this.txtHost.Sensitive ? this.txtHost.Text : "";
                // Stored raw, so a default port kept as -1 is saved as -1.
                this.connection.HostPort = this.port;

                this.connection.RDP.UserName = this.txtUsername.Text;
                this.connection.RDP.Domain = this.txtDomain.Text;
                this.connection.RDP.Password = this.txtPassword.Password;
                this.connection.PromptCredentials = this.chkAskForCredential.Active;

                this.connection.Console = this.chkConsole.Active;

                // Each combo is read only when it has an active item; with none active, the
                // connection keeps its previous value.
                if (this.cbRDPType.GetActiveIter(out var iter))
                {
                    this.connection.RDP.RDPType = (RDPType)this.cbRDPType.Model.GetValue(iter, 1);
                }

                // Only the fields of the chosen type are written, so the stored Azure or Hyper-V
                // values of the other types are kept unchanged.
                if (this.connection.RDP.RDPType == RDPType.Azure)
                {
                    this.connection.RDP.AzureRoleName = this.txtAzureRoleName.Text;
                    this.connection.RDP.AzureInstanceID = sbAzureID.ValueAsInt;
                }
                if (this.connection.RDP.RDPType == RDPType.HyperV)
                {
                    this.connection.RDP.HyperVInstanceID = this.txtHyperVInstance.Text;
                    this.connection.RDP.UseEnhancedSessionMode = chkEnhancedSession.Active;
                }

                if (this.cbRemoteDesktopSize.GetActiveIter(out iter))
                {
                    this.connection.ScreenSize = (ScreenSize)this.cbRemoteDesktopSize.Model.GetValue(iter, 1);
                }
                // Written even when the screen size is not Custom, which keeps the last custom
                // size for later use.
                this.connection.RDP.CustomWidth = this.sbCustomWidth.ValueAsInt;
                this.connection.RDP.CustomHeight = this.sbCustomHeight.ValueAsInt;

                if (this.cbScreenSizingMode.GetActiveIter(out iter))
                {
                    this.connection.RDP.ScreenSizingMode = (RDPScreenSizingMode)this.cbScreenSizingMode.Model.GetValue(iter, 1);
                }

                this.connection.RDP.Centered = this.chkCenterOnScreen.Active;
                this.connection.Span = this.chkSpanMultipleDisplays.Active;
                this.connection.RDP.MultiMonitors = this.chkUseAllMonitors.Active;

                this.connection.RDP.BarPinned = this.chkConnectionBarPinned.Active;
                this.connection.DisplayConnectionBar = this.chkDisplayConnectionBar.Active;

                if (this.cbColor.GetActiveIter(out iter))
                {
                    this.connection.ScreenColor = (ScreenColor)this.cbColor.Model.GetValue(iter, 1);
                }

                if (this.cbRemoteAudio.GetActiveIter(out iter))
                {
                    this.connection.SoundHook = (SoundHook)this.cbRemoteAudio.Model.GetValue(iter, 1);
                }

                if (this.cbRemoteAudioRecording.GetActiveIter(out iter))
                {
                    // Turns the enum into a bool: Enabled gives true and any other member gives
                    // false. LoadSettings reverses this by matching the enum's int value to 1 or
                    // 0.
                    this.connection.RDP.AudioCaptureRedirectionMode = (RDPAudioCaptureRedirectionMode)this.cbRemoteAudioRecording.Model.GetValue(iter, 1) == (RDPAudioCaptureRedirectionMode.Enabled) ? true : false;
                }

                if (this.cbSendInputAsUnicode.GetActiveIter(out iter))
                {
                    this.connection.RDP.SendInputAsUnicode = (DefaultBoolean)this.cbSendInputAsUnicode.Model.GetValue(iter, 1);
                }

                // Taken from the fields set by SelectKeyboardLayout rather than from the button
                // label, which may hold a translated default text.
                this.connection.RDP.KeyboardLayoutText = keyboardLayoutName;
                this.connection.RDP.KeyboardLayoutStr = keyboardLayoutID;

                this.connection.UsesPrinters = this.chkPrinters.Active;
                this.connection.UsesSerialPorts = this.chkSerialPorts.Active;
                this.connection.UsesClipboard = this.chkClipboard.Active;
                this.connection.UsesSmartDevices = this.chkSmartCards.Active;
                this.connection.UsesHardDrives = this.chkHardDrives.Active;

                this.connection.RDP.RedirectHomeMac = this.chkRedirectHome.Active;
                this.connection.RDP.RedirectRootMac = this.chkRedirectAll.Active;
                this.connection.RDP.RedirectDrivesMac = this.chkRedirectSpecificFolders.Active;
                // Written even when specific-folder redirection is off, so the folder list
                // survives turning the option off and on again.
                this.connection.RDP.RedirectedDrives = this.redirectedDrives.ToArray();

                // The program path and working directory are kept only when the checkbox is
                // active, and are otherwise emptied. LoadSettings re-derives the checkbox from a
                // non-blank path.
                this.connection.AlternateShell = this.chkStartProgramOnConnection.Active ? this.txtProgramPath.Text : string.Empty;
                this.connection.ShellWorkingDirectory = this.chkStartProgramOnConnection.Active ? this.txtWorkingDirectory.Text : string.Empty;

                // The remote program and its parameters are saved whether or not RemoteApp is
                // active.
                this.connection.RDP.RemoteApp = this.chkRemoteApp.Active;
                this.connection.RDP.RemoteApplicationProgram = this.txtRemoteProgram.Text;
                this.connection.RDP.RemoteApplicationCmdLine = this.txtRemoteParameters.Text;

                // The delay is always saved, while the program is emptied when the checkbox is
                // off.
                this.connection.RDP.AfterLoginDelay = this.sbAfterLoginDelay.ValueAsInt;
                this.connection.RDP.AfterLoginProgram = this.chkExecuteAfterLogin.Active ? this.txtExecuteAfterLogin.Text : string.Empty;
                this.connection.RDP.Compression = this.chkDataCompression.Active;

                if (this.cbDataCompression.GetActiveIter(out iter))
                {
                    this.connection.RDP.CompressionLevel = (CompressionLevel)this.cbDataCompression.Model.GetValue(iter, 1);
                }

                this.connection.AutoReconnection = this.chkReconnect.Active;
                // The attempt count is saved even when auto reconnection is off.
                this.connection.RDP.AutoReconnectionAttempts = this.sbReconnectAttempts.ValueAsInt;

                if (this.cbConnectionSpeed.GetActiveIter(out iter))
                {
                    this.connection.RDP.ConnectionType = (RDPNetworkConnectionType)this.cbConnectionSpeed.Model.GetValue(iter, 1);
                }

                // Inverted flags: a checked Themes box saves DisableThemes as false, and an
                // unchecked wallpaper box saves DisableWallpaper as true.
                this.connection.DisableWallpaper = !this.chkDesktopBackground.Active;
                this.connection.FontSmoothing = this.chkFontSmoothing.Active;
                this.connection.DesktopComposition = this.chkDesktopComposition.Active;
                this.connection.DisableFullWindowDrag = !this.chkShowContentWhileDragging.Active;
                this.connection.DisableMenuAnims = !this.chkMenuAndWindowAnimation.Active;
                this.connection.DisableBitmapCache = !this.chkBitmapCaching.Active;
                this.connection.DisableThemes = !this.chkThemes.Active;

                if (this.cbAuthentificationLevels.GetActiveIter(out iter))
                {
                    this.connection.AuthentificationLevel = (AuthentificationLevel)this.cbAuthentificationLevels.Model.GetValue(iter, 1);
                }

                this.connection.RDP.NetworkLevelAuthentication = this.chkNetworkLevelAuthentication.Active;
                this.connection.RDP.TlsSecurity = this.chkEnableTransportLayerSecurity.Active;

                // AutoDetect maps to Default/Detect and DontUse maps to Specific/Never. UseThese
                // maps to Specific with Default when bypassing local addresses, or Always
                // otherwise. Only one radio in the group is active, so one of these blocks
                // applies.
                if (this.rbGatewayAutoDetect.Active)
                {
                    this.connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Default;
                    this.connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Detect;
                }

                if (this.rbGatewayDontUse.Active)
                {
                    this.connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Specific;
                    this.connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Never;
                }

                if (this.rbGatewayUseTheseSettings.Active)
                {
                    this.connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Specific;
                    // Reads the cached bypass value from before this Save; a later step sets the
                    // usage method again from the checkbox itself.
                    this.connection.RDP.GatewayUsageMethod = this.GatewayBypassLocalTemp ? RDPGatewayUsageMethod.Default : RDPGatewayUsageMethod.Always;
                }

                this.connection.RDP.GatewayHostname = this.txtServerName.Text;

                if (this.cbLogonMethod.GetActiveIter(out iter))
                {
                    this.connection.RDP.GatewayCredentialsSource = (RDPGatewayCredentialsSource)this.cbLogonMethod.Model.GetValue(iter, 1);
                }

                // The token is kept only when the credentials source is AccessToken and is cleared
                // for every other source.
                this.connection.RDP.GatewayAccessToken = this.connection.RDP.GatewayCredentialsSource ==
                                                         RDPGatewayCredentialsSource.AccessToken
                    ? this.txtGatewayAccessToken.Text
                    : string.Empty;

                if (this.cbTransport.GetActiveIter(out iter))
                {
                    this.connection.RDP.FreeRDPGatewayTransport = (FreeRDPGatewayTransport)this.cbTransport.Model.GetValue(iter, 1);
                }

                this.connection.RDP.PingForGateway = this.chkPingForGateway.Active;

                // Refreshes the cache first. For Specific with "use these settings", the checkbox
                // then decides the final usage method, e.g. checked gives Default and unchecked
                // gives Always.
                this.GatewayBypassLocalTemp = this.chkGatewayBybassLocal.Active;

                if (this.connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.Specific && this.rbGatewayUseTheseSettings.Active)
                {
                    this.connection.RDP.GatewayUsageMethod =
                        this.chkGatewayBybassLocal.Active ? RDPGatewayUsageMethod.Default : RDPGatewayUsageMethod.Always;
                }

                // The gateway user, domain, password and credential link come from
                // gatewayCredentials, which is this connection unless the credentials window
                // returned Apply.
                this.connection.RDP.PromptCredentialOnce = this.chkGatewayUseCredentialsForRemote.Active;
                this.connection.RDP.GatewayUserName = this.gatewayCredentials.RDP.GatewayUserName;
                this.connection.RDP.GatewayDomain = this.gatewayCredentials.RDP.GatewayDomain;
                this.connection.RDP.GatewayPassword = this.gatewayCredentials.RDP.GatewayPassword;
                this.connection.RDP.GatewayCredentialConnectionID = this.gatewayCredentials.RDP.GatewayCredentialConnectionID;

                if (this.cbLogoffMode.GetActiveIter(out iter))
                {
                    this.connection.RDP.RDPLogOffMethod = (RDPLogOffMethod)this.cbLogoffMode.Model.GetValue(iter, 1);
                }

                if (this.cbAutoLogoff.GetActiveIter(out iter))
                {
                    this.connection.RDP.RDPLogOffWhenDisconnecting = (DefaultBoolean)this.cbAutoLogoff.Model.GetValue(iter, 1);
                }

                if (this.cbReconnectMode.GetActiveIter(out iter))
                {
                    this.connection.ReconnectMode = (ReconnectMode)this.cbReconnectMode.Model.GetValue(iter, 1);
                }

                this.connection.RDP.MinInputSendInterval = this.sbMinInputSendInterval.ValueAsInt;
                this.connection.RDP.RestrictedAdminMode = this.chkRestrictAdminMode.Active;
                this.connection.RDP.PromptForCredsOnClient = this.chkPromptCredsOnClient.Active;
                this.connection.RDP.AllowBackgroundInput = this.chkBackgroundInput.Active;
                this.connection.RDP.PublicMode = this.chkPublicMode.Active;
                this.connection.RDP.EnableSuperPan = this.chkEnableSuperPan.Active;
                this.connection.RDP.LoadBalanceInfo = this.txtLoadBalancing.Text;

                // Converts the combo value through GetSandboxingValue: True becomes Disabled,
                // False becomes Enabled, and anything else becomes Default.
                if (this.cbSandboxing.GetActiveIter(out TreeIter cbIter))
                {
                    var sandboxMode = (DefaultBoolean)this.cbSandboxing.Model.GetValue(cbIter, 1);
                    connection.ApplicationIntegrationMode = this.GetSandboxingValue(sandboxMode);
                }
                if (this.cbCodecLevel.GetActiveIter(out iter))
                {
                    this.connection.RDP.FreeRDPCodecLevel = (FreeRDPCodecLevel)this.cbCodecLevel.Model.GetValue(iter, 1);
                }
            }

            // .rdp file link
            if (this.SubMode == 1 && (this.connection.ConnectionType == ConnectionType.RDPConfigured || this.connection.ConnectionType == ConnectionType.RDP))
            {
                // Also runs for RDPConfigured connections. Any other sub-mode or type takes the
                // else branch and clears RDPFileName, so switching away drops the link.
                if (string.IsNullOrEmpty(txtRemoteDesktopFileName.Text))
                {
                    UIService.ShowValidationMessage(MsgResources.TheNameIsRequired);
                    return false;
                }

                // Existence is checked on the path resolved by FileManager.GetFullPath, but the
                // text as typed is what gets stored.
                if (!File.Exists(FileManager.GetFullPath(txtRemoteDesktopFileName.Text)))
                {
                    UIService.ShowErrorMessage(MsgResources.TheRemoteDesktopFilenameDoesNotExist);
                    return false;
                }

                this.connection.RDPFileName = txtRemoteDesktopFileName.Text;
            }
            else
            {
                connection.RDPFileName = string.Empty;
            }

            // Embedded .rdp file
            if (this.SubMode == 2 && this.connection.ConnectionType == ConnectionType.RDP)
            {
                // Only empty content is rejected; content made of whitespace passes this check.
                if (string.IsNullOrEmpty(txtEmbeddedContent.Buffer.Text))
                {
                    UIService.ShowErrorMessage(MsgResources.TheRemoteDesktopFilenameContentIsRequired);
                    return false;
                }

                this.connection.DataFileName = this.lblEmbeddedFileName.Text;
                // Encoded as UTF-8, the same encoding LoadSettings uses to decode it.
                this.connection.EmbeddedData = Encoding.UTF8.GetBytes(txtEmbeddedContent.Buffer.Text);
            }
            else
            {
                connection.DataFileName = string.Empty;
                this.connection.Data = string.Empty;
            }

            return true;
        }


        /// <summary>
        /// Receives changes published by other settings pages, keyed by option name. Names it does
        /// not know, and values of an unexpected type, are ignored.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            if (optionName == "CredentialConnectionID" && option is CredentialSourceMode mode)
            {
                // Credential fields are editable only when credentials come from this connection
                // (the General page's Empty). Save blanks them when they are insensitive.
                var rbState = mode == CredentialSourceMode.Empty;
                this.txtDomain.Sensitive = rbState;
                this.txtUsername.Sensitive = rbState;
                this.txtPassword.Sensitive = rbState;
            }
            else if (optionName == "ConnectionType")
            {
                // Any other string, or a value that is not a string, matches no case and leaves
                // SubMode and the visible page unchanged.
                switch (option as string)
                {
                    case "Configured":
                        // SubMode and the visible Stack child change together, so Save writes the
                        // page the user sees.
                        this.SubMode = 0;
                        this.stack.SetVisibleChildFull("configured", StackTransitionType.None);
                        break;
                    case "RDP file link":
                        this.SubMode = 1;
                        this.stack.SetVisibleChildFull("filename", StackTransitionType.None);
                        break;
                    case "Embedded RDP file":
                        this.SubMode = 2;
                        this.stack.SetVisibleChildFull("embedded", StackTransitionType.None);
                        break;
                }
            }
            else if (optionName == "UseHostRepository" && option is bool useHostRepository)
            {
                // A host repository disables host entry and host browsing; Save then skips the
                // host requirement and stores an empty host.
                this.UseHostRepository = useHostRepository;
                this.txtHost.Sensitive = !useHostRepository;
                this.butBrowseHost.Sensitive = !useHostRepository;
            }
        }

        /// <summary>
        /// Seeds the dialog with the current list. Any response other than Apply discards the
        /// edits, and the window is destroyed on both paths.
        /// </summary>
        private void BrowseFolders(object sender, EventArgs args)
        {
            var window = new FolderSelectionWindow(this.redirectedDrives);

            if (window.Run() != (int)ResponseType.Apply)
            {
                window.Destroy();
                return;
            }

            this.redirectedDrives = window.FolderList;
            window.Destroy();
        }

        private void BrowseHosts(object sender, EventArgs args)
        {
            // An empty or null selection leaves the host text as it is.
            var host = UIService.SelectHost();

            if (!string.IsNullOrEmpty(host))
            {
                this.txtHost.Text = host;
            }
        }

        /// <summary>
        /// Used when loading, and inverted on purpose of its mapping: integration Enabled gives
        /// sandboxing False, Disabled gives True, and any other mode gives Default.
        /// </summary>
        private DefaultBoolean GetSandboxingValue(ApplicationIntegrationMode value) => value switch
        {
            ApplicationIntegrationMode.Enabled => DefaultBoolean.False,
            ApplicationIntegrationMode.Disabled => DefaultBoolean.True,
            _ => DefaultBoolean.Default
        };

        /// <summary>
        /// The inverse, used by Save, so Enabled, Disabled and Default each round-trip through the
        /// combo unchanged.
        /// </summary>
        private ApplicationIntegrationMode GetSandboxingValue(DefaultBoolean value) => value switch
        {
            DefaultBoolean.True => ApplicationIntegrationMode.Disabled,
            DefaultBoolean.False => ApplicationIntegrationMode.Enabled,
            _ => ApplicationIntegrationMode.Default
        };

        /// <summary>
        /// The hard drive redirection options are editable only while hard drive redirection is
        /// checked.
        /// </summary>
        private void HardDrivesToggled(object sender, EventArgs args)
        {
            gridHardDrives.Sensitive = chkHardDrives.Active;
        }

        /// <summary>
        /// Called once by the constructor after binding. It writes every widget from the
        /// connection, and builds each combo with a predicate that selects the item equal to the
        /// stored value.
        /// </summary>
        private void LoadSettings(Connection connection)
        {
            this.cbRDPType.PopulateLocalized<RDPType>(value => value == connection.RDP.RDPType);

            this.txtHost.Text = connection.Host;
            this.port = connection.HostPort;
            // A URL without a port gives -1, which stands for the default port: the label shows
            // that port.
            this.btnPort.Label = (port > 0 ? port : DEFAULT_PORT).ToString();

            this.txtUsername.Text = connection.RDP.UserName;
            this.txtDomain.Text = connection.RDP.Domain;
            this.txtPassword.Password = connection.RDP.Password;
            this.chkAskForCredential.Active = connection.PromptCredentials;
            this.chkConsole.Active = connection.Console;

            this.txtAzureRoleName.Text = connection.RDP.AzureRoleName;
            this.sbAzureID.Value = connection.RDP.AzureInstanceID;

            this.txtHyperVInstance.Text = connection.RDP.HyperVInstanceID;
            this.chkEnhancedSession.Active = connection.RDP.UseEnhancedSessionMode;

            this.cbScreenSizingMode.PopulateLocalized<RDPScreenSizingMode>(value => value == connection.RDP.ScreenSizingMode,
                RDPScreenSizingMode.Fullscreen, RDPScreenSizingMode.Unlimited);

            this.cbRemoteDesktopSize.PopulateLocalized<ScreenSize>(value => value == connection.ScreenSize);
            this.cbColor.PopulateLocalized<ScreenColor>(value => value == connection.ScreenColor);

            this.chkCenterOnScreen.Active = connection.RDP.Centered;
            this.chkSpanMultipleDisplays.Active = connection.Span;
            this.chkUseAllMonitors.Active = connection.RDP.MultiMonitors;

            this.sbCustomWidth.Value = connection.RDP.CustomWidth;
            this.sbCustomHeight.Value = connection.RDP.CustomHeight;

            this.chkDisplayConnectionBar.Active = connection.DisplayConnectionBar;
            this.chkConnectionBarPinned.Active = connection.RDP.BarPinned;

            this.cbRemoteAudio.PopulateLocalized<SoundHook>(value => value == connection.SoundHook);

            // Compares the enum's int with 1 or 0, so a stored true selects the member whose value
            // is 1.
            this.cbRemoteAudioRecording.PopulateLocalized<RDPAudioCaptureRedirectionMode>(value => (int)value == (connection.RDP.AudioCaptureRedirectionMode ? 1 : 0));

            this.cbSendInputAsUnicode.PopulateLocalized<DefaultBoolean>(value => value == connection.RDP.SendInputAsUnicode);

            // Kept in fields until Save. The button shows the name, or the translated default when
            // the name is an empty string.
            this.keyboardLayoutName = connection.RDP.KeyboardLayoutText;
            this.keyboardLayoutID = connection.RDP.KeyboardLayoutStr;

            this.btnChangeKeyboard.Label = this.keyboardLayoutName == string.Empty ? LocalizationManager.Source.GetTranslationWithNull(btnChangeKeyboard.Name, LocalizationManager.UICulture) : keyboardLayoutName;

            this.chkPrinters.Active = connection.UsesPrinters;
            this.chkSerialPorts.Active = connection.UsesSerialPorts;
            this.chkClipboard.Active = connection.UsesClipboard;
            this.chkSmartCards.Active = connection.UsesSmartDevices;
            this.chkHardDrives.Active = connection.UsesHardDrives;
            this.chkRedirectAll.Active = connection.RDP.RedirectRootMac;
            this.chkRedirectHome.Active = connection.RDP.RedirectHomeMac;
            this.chkRedirectSpecificFolders.Active = connection.RDP.RedirectDrivesMac;

            // A null RedirectedDrives array adds nothing and leaves the list empty.
            redirectedDrives.AddRange(connection.RDP.RedirectedDrives ?? new string[0]);

            // Matches what ToggleBrowseFolderButton does when the checkbox is toggled.
            this.btnBrowseFolders.Sensitive = this.chkRedirectSpecificFolders.Active;

            this.txtProgramPath.Text = connection.AlternateShell;
            this.txtWorkingDirectory.Text = connection.ShellWorkingDirectory;

            // The checkbox is derived from the path. A path of only spaces leaves it unchecked,
            // and Save then stores an empty path.
            this.chkStartProgramOnConnection.Active = !string.IsNullOrEmpty(this.txtProgramPath.Text) && !string.IsNullOrWhiteSpace(this.txtProgramPath.Text);
            this.chkRemoteApp.Active = connection.RDP.RemoteApp;
            this.txtRemoteProgram.Text = connection.RDP.RemoteApplicationProgram;
            this.txtRemoteParameters.Text = connection.RDP.RemoteApplicationCmdLine;

            this.sbAfterLoginDelay.Value = connection.RDP.AfterLoginDelay;

            this.txtExecuteAfterLogin.Text = connection.RDP.AfterLoginProgram;
            // Same rule as the alternate shell: a blank after-login program leaves the option
            // unchecked.
            this.chkExecuteAfterLogin.Active = !string.IsNullOrEmpty(this.txtExecuteAfterLogin.Text) && !string.IsNullOrWhiteSpace(this.txtExecuteAfterLogin.Text);

            this.chkDataCompression.Active = connection.RDP.Compression;
            this.cbDataCompression.PopulateLocalized<CompressionLevel>(value => value == connection.RDP.CompressionLevel);

            this.chkReconnect.Active = connection.AutoReconnection;
            this.sbReconnectAttempts.Value = connection.RDP.AutoReconnectionAttempts;

            this.cbConnectionSpeed.PopulateLocalized<RDPNetworkConnectionType>(value => value == connection.RDP.ConnectionType);

            // These are set after the speed combo, so the stored values, not a preset from
            // OnConnectionSpeedChanged, end up on the checkboxes.
            this.chkDesktopBackground.Active = !connection.DisableWallpaper;
            this.chkFontSmoothing.Active = connection.FontSmoothing;
            this.chkDesktopComposition.Active = connection.DesktopComposition;
            this.chkShowContentWhileDragging.Active = !connection.DisableFullWindowDrag;
            this.chkMenuAndWindowAnimation.Active = !connection.DisableMenuAnims;
            this.chkBitmapCaching.Active = !connection.DisableBitmapCache;
            this.chkThemes.Active = !connection.DisableThemes;

            this.cbAuthentificationLevels.PopulateLocalized<AuthentificationLevel>(value => value == connection.AuthentificationLevel);

            this.chkNetworkLevelAuthentication.Active = connection.RDP.NetworkLevelAuthentication;
            this.chkEnableTransportLayerSecurity.Active = connection.RDP.TlsSecurity;

            // For example, a Specific profile with Always selects "use these settings", Specific
            // with Never selects "don't use", and a Default profile selects auto detect.
            this.rbGatewayUseTheseSettings.Active = connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.Specific &&
                                        connection.RDP.GatewayUsageMethod != RDPGatewayUsageMethod.Never;

            this.rbGatewayDontUse.Active = connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.Specific &&
                                       connection.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.Never;

            this.rbGatewayAutoDetect.Active = connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.Default;

            // A first value that the branch below always overwrites.
            this.chkGatewayBybassLocal.Active = connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.Specific &&
                                                connection.RDP.GatewayUsageMethod != RDPGatewayUsageMethod.Never;

            this.txtServerName.Text = connection.RDP.GatewayHostname;
            this.cbLogonMethod.PopulateLocalized<RDPGatewayCredentialsSource>(value => value == connection.RDP.GatewayCredentialsSource);
            this.cbTransport.PopulateLocalized<FreeRDPGatewayTransport>(value => value == connection.RDP.FreeRDPGatewayTransport);

            // For a Specific profile the box is checked only when the usage is Default, so Always
            // leaves it unchecked. Other profiles take the cached value.
            if (connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.Specific)
            {
                this.chkGatewayBybassLocal.Active = connection.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.Default;
            }
            else
            {
                this.chkGatewayBybassLocal.Active = this.GatewayBypassLocalTemp;
            }

            this.chkPingForGateway.Active = connection.RDP.PingForGateway;
            this.chkGatewayUseCredentialsForRemote.Active = connection.RDP.PromptCredentialOnce;

            this.txtGatewayAccessToken.Text = connection.RDP.GatewayAccessToken;

            this.cbLogoffMode.PopulateLocalized<RDPLogOffMethod>(value => value == connection.RDP.RDPLogOffMethod);
            this.cbAutoLogoff.PopulateLocalized<DefaultBoolean>(value => value == connection.RDP.RDPLogOffWhenDisconnecting);
            this.cbReconnectMode.PopulateLocalized<ReconnectMode>(value => value == connection.ReconnectMode);

            this.sbMinInputSendInterval.Value = connection.RDP.MinInputSendInterval;
            this.chkRestrictAdminMode.Active = connection.RDP.RestrictedAdminMode;
            this.chkPromptCredsOnClient.Active = connection.RDP.PromptForCredsOnClient;
            this.chkBackgroundInput.Active = connection.RDP.AllowBackgroundInput;
            this.chkPublicMode.Active = connection.RDP.PublicMode;
            this.chkEnableSuperPan.Active = connection.RDP.EnableSuperPan;
            this.txtLoadBalancing.Text = connection.RDP.LoadBalanceInfo;

            // Filled by hand so the active row can be compared through GetSandboxingValue. Each
            // row is the localized text followed by the value. If the model is not a ListStore,
            // nothing is appended and TreeIter.Zero is passed on.
            var sandboxingStore = this.cbSandboxing.Model as ListStore;
            EnumHelper.EachLocalizedValue((DefaultBoolean sandboxing, string value) =>
            {
                var row = sandboxingStore?.AppendValues(value, sandboxing) ?? TreeIter.Zero;

                if (sandboxing == this.GetSandboxingValue(this.connection.ApplicationIntegrationMode))
                {
                    this.cbSandboxing.SetActiveIter(row);
                }
            });

            this.cbCodecLevel.PopulateLocalized<FreeRDPCodecLevel>(value => value == connection.RDP.FreeRDPCodecLevel);

            // The file-link and embedded fields are loaded whatever the sub-mode, so switching
            // pages shows the stored values.
            this.txtRemoteDesktopFileName.Text = connection.RDPFileName;
            this.lblEmbeddedFileName.Text = this.connection.DataFileName;
            this.lblEmbeddedFileName.Visible = !string.IsNullOrEmpty(lblEmbeddedFileName.Text);
            // Decodes the stored bytes as UTF-8, matching the encoding Save uses.
            this.txtEmbeddedContent.Buffer.Text = Encoding.UTF8.GetString(connection.EmbeddedData);
        }

        /// <summary>
        /// The token entry is editable only for the AccessToken source; with no active item, its
        /// sensitivity is left unchanged.
        /// </summary>
        private void LogonMethodChanged(object sender, EventArgs args)
        {
            if (this.cbLogonMethod.GetActiveIter(out var iter))
            {
                this.txtGatewayAccessToken.Sensitive = (RDPGatewayCredentialsSource)this.cbLogonMethod.Model.GetValue(iter, 1) ==
                                                       RDPGatewayCredentialsSource.AccessToken;
            }
        }

        /// <summary>
        /// Applies a preset to the visual options. Modem turns all of them off, and LAN and
        /// Autodetect turn all of them on. Satellite keeps only themes and bitmap caching on. A
        /// value with no case leaves the checkboxes unchanged.
        /// </summary>
        private void OnConnectionSpeedChanged(object sender, EventArgs args)
        {
            if (this.cbConnectionSpeed.GetActiveIter(out var iter))
            {
                switch ((RDPNetworkConnectionType)this.cbConnectionSpeed.Model.GetValue(iter, 1))
                {
                    case RDPNetworkConnectionType.BroadbandHigh:
                        this.chkDesktopBackground.Active = false;
                        this.chkFontSmoothing.Active = false;
                        this.chkDesktopComposition.Active = false;
                        this.chkShowContentWhileDragging.Active = false;
                        this.chkMenuAndWindowAnimation.Active = false;
                        this.chkThemes.Active = false;
                        this.chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.Satellite:
                        this.chkDesktopBackground.Active = false;
                        this.chkFontSmoothing.Active = false;
                        this.chkDesktopComposition.Active = false;
                        this.chkShowContentWhileDragging.Active = false;
                        this.chkMenuAndWindowAnimation.Active = false;
                        this.chkThemes.Active = true;
                        this.chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.BroadbandLow:
                        this.chkDesktopBackground.Active = false;
                        this.chkFontSmoothing.Active = false;
                        this.chkDesktopComposition.Active = true;
                        this.chkShowContentWhileDragging.Active = false;
                        this.chkMenuAndWindowAnimation.Active = false;
                        this.chkThemes.Active = true;
                        this.chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.WAN:
                        this.chkDesktopBackground.Active = false;
                        this.chkFontSmoothing.Active = false;
                        this.chkDesktopComposition.Active = true;
                        this.chkShowContentWhileDragging.Active = false;
                        this.chkMenuAndWindowAnimation.Active = false;
                        this.chkThemes.Active = true;
                        this.chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.LAN:
                        this.chkDesktopBackground.Active = true;
                        this.chkFontSmoothing.Active = true;
                        this.chkDesktopComposition.Active = true;
                        this.chkShowContentWhileDragging.Active = true;
                        this.chkMenuAndWindowAnimation.Active = true;
                        this.chkThemes.Active = true;
                        this.chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.Autodetect:
                        this.chkDesktopBackground.Active = true;
                        this.chkFontSmoothing.Active = true;
                        this.chkDesktopComposition.Active = true;
                        this.chkShowContentWhileDragging.Active = true;
                        this.chkMenuAndWindowAnimation.Active = true;
                        this.chkThemes.Active = true;
                        this.chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.Modem:
                        this.chkDesktopBackground.Active = false;
                        this.chkFontSmoothing.Active = false;
                        this.chkDesktopComposition.Active = false;
                        this.chkShowContentWhileDragging.Active = false;
                        this.chkMenuAndWindowAnimation.Active = false;
                        this.chkThemes.Active = false;
                        this.chkBitmapCaching.Active = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Host, and any type without a case, hides both the Azure and the Hyper-V widget groups.
        /// </summary>
        private void OnRDPTypeChange(object sender, EventArgs args)
        {
            if (this.cbRDPType.GetActiveIter(out var iter))
            {
                var useAzure = false;
                var useHyperV = false;

                var type = (RDPType)this.cbRDPType.Model.GetValue(iter, 1);

                switch (type)
                {
                    case RDPType.Host:
                        useAzure = false;
                        useHyperV = false;
                        break;

                    case RDPType.Azure:
                        useAzure = true;
                        useHyperV = false;
                        break;

                    case RDPType.HyperV:
                        useAzure = false;
                        useHyperV = true;
                        break;
                }

                foreach (var widget in this.sizeGroupAzure.Widgets)
                {
                    widget.Visible = useAzure;
                }

                foreach (var widget in this.sizeGroupHyperV.Widgets)
                {
                    widget.Visible = useHyperV;
                }
            }
        }

        /// <summary>
        /// The custom width and height controls are shown only for ScreenSize.Custom.
        /// </summary>
        private void OnRemoteDesktopSizeChange(object sender, EventArgs args)
        {
            if (this.cbRemoteDesktopSize.GetActiveIter(out var iter))
            {
                var custom = (ScreenSize)this.cbRemoteDesktopSize.Model.GetValue(iter, 1) == ScreenSize.Custom;
                this.lblCustomHeight.Visible = custom;
                this.lblCustomWidth.Visible = custom;
                this.sbCustomHeight.Visible = custom;
                this.sbCustomWidth.Visible = custom;
            }
        }

        private void OpenCredentialsWindow(object sender, EventArgs args)
        {
            // The gateway hostname field is required to be able to save custom gateway credentials
            if (string.IsNullOrEmpty(this.txtServerName.Text))
            {
                UIService.ShowErrorMessage("Error! Gateway server name is required.");
                return;
            }

            // On Apply the window's Connection replaces gatewayCredentials; the credentials reach
            // this connection only when Save copies them.
            var window = new GatewayCredentialsWindow(gatewayCredentials);

            if (window.Run() == (int)ResponseType.Apply)
            {
                gatewayCredentials = window.Connection;
            }

            window.Destroy();
        }

        /// <summary>
        /// The gateway settings grid is editable only while "use these settings" is selected.
        /// </summary>
        private void RDGatewaySettingChanged(object sender, EventArgs args)
        {
            gridRDGatewaySettings.Sensitive = this.rbGatewayUseTheseSettings.Active;
        }

        /// <summary>
        /// Ok stores Keyboard[0] as the ID and Keyboard[1] as the name. None resets to the
        /// translated default with empty fields. Any other response keeps the current layout.
        /// </summary>
        private void SelectKeyboardLayout(object sender, EventArgs args)
        {
            var dt = RDPService.GetKeyboardLayoutDataTable();
            var window = new KeyboardSelectionWindow(dt);

            var code = window.Run();
            var kbDefault = LocalizationManager.Source.GetTranslationWithNull(this.btnChangeKeyboard.Name, LocalizationManager.UICulture);

            if (code == (int) ResponseType.Ok)
            {
                this.btnChangeKeyboard.Label = (string)window.Keyboard[1];
                this.keyboardLayoutName = (string)window.Keyboard[1];
                this.keyboardLayoutID = (string)window.Keyboard[0];
            }
            else if (code == (int) ResponseType.None)
            {
                this.btnChangeKeyboard.Label = kbDefault;
                this.keyboardLayoutName = String.Empty;
                this.keyboardLayoutID = String.Empty;
            }

            window.Destroy();
        }

        /// <summary>
        /// Apply takes the chosen port, and Accept resets it to the window's default. Any other
        /// response keeps the current port.
        /// </summary>
        private void SelectPort(object sender, EventArgs args)
        {
            // A new entry's -1 (or 0) stands for the default port, so the window starts from that port.
            var window = new PortSelectionWindow(DEFAULT_PORT, this.port > 0 ? this.port : DEFAULT_PORT);
            // Falls back to the number itself when no translation exists for the button name.
            var portDefault = LocalizationManager.Source.GetTranslationWithNull(this.btnPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString();

            var response = (ResponseType)window.Run();

            if (response == ResponseType.Apply)
            {
                this.port = window.Port;
                // A chosen 3390 shows "3390", while a chosen 3389 shows the default text.
                this.btnPort.Label = port == DEFAULT_PORT ? portDefault : this.port.ToString();
            }
            else if (response == ResponseType.Accept)
            {
                this.port = window.DefaultPort;
                this.btnPort.Label = portDefault;
            }

            window.Destroy();
        }

        private void OnShowPasswordGenerator(object sender, EventArgs args)
        {
            // An empty or null result from the generator keeps the current password.
            var password = UIManager.ShowPasswordGenerator();
            txtPassword.Password = !string.IsNullOrEmpty(password) ? password : txtPassword.Password;
        }

        private void OnShowPortGenerator(object sender, EventArgs args)
        {
            // The generator receives the current port; a return of -1 means no port was produced,
            // and the current one is kept.
            var newPort = UIService.GeneratePort(new[] { this.port });

            this.port = newPort == -1 ? this.port : newPort;

            // A kept -1 stands for the default port, as on loading.
            this.btnPort.Label = port <= 0 || port == DEFAULT_PORT
                ? LocalizationManager.Source.GetTranslationWithNull(this.btnPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString()
                : this.port.ToString();
        }

        /// <summary>
        /// Adds a pattern for each extension in RDP_FILTER. A chosen name that does not end with
        /// the first extension, compared without case, gets it appended. The dialog is destroyed on
        /// every exit through the finally block.
        /// </summary>
        private void OnFilenameBrowse(object sender, EventArgs args)
        {
            var allowedExtensions = FilterConsts.RDP_FILTER;
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open,
                UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept)
            {
                Filter = new FileFilter(),
                CurrentName = txtRemoteDesktopFileName.Text
            };

            Array.ForEach(allowedExtensions, ext => dialog.Filter.AddPattern("*." + ext));

            try
            {
                if (dialog.Run() != (int)ResponseType.Accept) return;

                if (string.IsNullOrEmpty(dialog.Filename)) return;

                var outFileName = dialog.Filename;

                // The check ignores case, so a name that already ends with the extension in upper
                // case is left unchanged.
                if (!outFileName.EndsWith("." + allowedExtensions[0], true, null))
                {
                    outFileName = outFileName + "." + allowedExtensions[0];
                }

                txtRemoteDesktopFileName.Text = outFileName;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        /// <summary>
        /// Works like OnFilenameBrowse, but also records the bare file name in the label and loads
        /// the file's text into the content buffer that Save stores.
        /// </summary>
        private void OnEmbeddedFilenameBrowse(object sender, EventArgs args)
        {
            var allowedExtensions = FilterConsts.RDP_FILTER;
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open,
                UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept)
            {
                Filter = new FileFilter(),
                CurrentName = txtRemoteDesktopEmbeddedFileName.Text
            };

            Array.ForEach(allowedExtensions, ext => dialog.Filter.AddPattern("*." + ext));

            try
            {
                if (dialog.Run() != (int)ResponseType.Accept) return;

                if (string.IsNullOrEmpty(dialog.Filename)) return;

                var outFileName = dialog.Filename;

                if (!outFileName.EndsWith("." + allowedExtensions[0], true, null))
                {
                    outFileName = outFileName + "." + allowedExtensions[0];
                }

                txtRemoteDesktopEmbeddedFileName.Text = outFileName;
                // Only the file name part goes to the label, and Save stores it as DataFileName.
                lblEmbeddedFileName.Text = System.IO.Path.GetFileName(outFileName);
                txtEmbeddedContent.Buffer.Text = FileUtils.ReadAllText(outFileName);
            }
            finally
            {
                dialog.Destroy();
            }
        }

        private void OnHostChanged(object sender, EventArgs args)
        {
            // Publishes each host edit to other pages through OptionChangeManager under the name
            // "Host".
            OptionChangeManager.SignalChanges(this, "Host", this.txtHost.Text);
        }

        private void ToggleReconnectionIfDropped(object sender, EventArgs args)
        {
            // The attempt count is editable only while reconnection is checked.
            this.boxReconnectionAttempts.Sensitive = this.chkReconnect.Active;
        }

        private void ToggleDataCompression(object sender, EventArgs args)
        {
            // The compression level combo is editable only while compression is checked.
            this.cbDataCompression.Sensitive = this.chkDataCompression.Active;
        }

        private void ToggleBrowseFolderButton(object sender, EventArgs args)
        {
            this.btnBrowseFolders.Sensitive = this.chkRedirectSpecificFolders.Active;
        }

        private void ToggleAlternateShell(object sender, EventArgs args)
        {
            this.boxAlternateShell.Sensitive = this.chkStartProgramOnConnection.Active;
        }

        /// <summary>
        /// RemoteApp mode disables the start-program checkbox and the alternate shell box, and
        /// enables the remote application box.
        /// </summary>
        private void ToggleRemoteApp(object sender, EventArgs args)
        {
            this.chkStartProgramOnConnection.Sensitive = !this.chkRemoteApp.Active;
            this.boxAlternateShell.Sensitive = !this.chkRemoteApp.Active;
            this.boxRemoteApp.Sensitive = this.chkRemoteApp.Active;
        }

        private void ToggleLoginDelay(object sender, EventArgs args)
        {
            // The after-login box is editable only while the after-login program option is
            // checked.
            this.boxAfterLogin.Sensitive = this.chkExecuteAfterLogin.Active;
        }
    }
}
