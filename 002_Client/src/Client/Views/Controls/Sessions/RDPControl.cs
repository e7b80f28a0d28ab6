/*
 * Hosts an RDP session inside a GTK EventBox. Setup turns a stored Connection and the global
 * options into an RDPConfiguration and builds the SessionView. Connect creates the session
 * (sandboxed when the integration mode is Framed), may prompt for credentials, and connects.
 * PerformAfterConnect then wires the session's region, size, cursor and clipboard callbacks into
 * the view and starts updates, so callers must run Setup, Connect and PerformAfterConnect in that
 * order. While the session runs, GTK keyboard, mouse and scroll events are forwarded to it, server
 * clipboard text is mirrored locally without being echoed back, and server cursors are cached by
 * id. Helpers type macros as timed keystrokes, and Disconnect or widget destruction ends the
 * session.
 */
using Client.Views.Controls.Sessions;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

using Client.Enums;

using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

using Gdk;

using GLib;

using Gtk;

namespace Client.Views.Controls.Sessions
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    using Thread = System.Threading.Thread;
    /// <summary>
    /// The event mask set in the constructor and CanFocus let the control receive pointer motion,
    /// scroll and key events; focus is grabbed on click or motion so that typing reaches
    /// OnKeyPressEvent.
    /// </summary>
    public class RDPControl : EventBox
    {
        /// <summary>
        /// Setup uses this when the connection's HostPort is zero or negative; for example,
        /// HostPort 0 gives Port 3389.
        /// </summary>
        private const int DefaultPort = 3389;

        /// <summary>
        /// Setup creates this with AfterLoginDelay as its interval and leaves it disabled;
        /// PerformAfterConnect enables it only when an after-login program is configured.
        /// </summary>
        private System.Timers.Timer afterLoginTimer;

        /// <summary>
        /// Setup stores this after building the configuration; Connect replaces it with a
        /// deserialized snapshot when the credential prompt is cancelled.
        /// </summary>
        private Connection connection;

        /// <summary>
        /// ServerClipboardChanged sets this just before writing server text to the local clipboard,
        /// so the ClipboardUpdated call that follows skips sending it back and clears the flag.
        /// </summary>
        private bool ignoreClipboardUpdate;

        /// <summary>
        /// Holds the hardware keycodes pressed and not yet released, so OnFocusOutEvent can send
        /// releases for them. A code can appear more than once, because each press adds it and each
        /// release removes one occurrence.
        /// </summary>
        private List<uint> keysPressed = new List<uint>();

        /// <summary>
        /// ResolveScreenSize sets this for the Connection size, or when Default resolves to Default
        /// again; Connect then sizes the session to this widget's allocated size.
        /// </summary>
        private bool isCurrentWorkArea;

        private bool isSmartReconnecting;

        private bool needSmartReconnect;
        /// <summary>
        /// Setup stores this; ResolveScreenSize reads it to decide whether the Console size takes
        /// the main destination screen's bounds.
        /// </summary>
        private OpenConnectionMode openConnectionMode;

        /// <summary>
        /// Server cursors keyed by the id the session assigns. Every access takes a lock, because
        /// both session callbacks and queued UI actions touch the dictionary.
        /// </summary>
        private Dictionary<uint, RDPCursor> cursors = new Dictionary<uint, RDPCursor>();

        /// <summary>
        /// Serialized copy of the connection taken before the credential prompt; a cancel restores
        /// the connection from it.
        /// </summary>
        private string originalConnection;

        /// <summary>
        /// InitializeSession creates this on each Connect, as either a SandboxedRDPSession or an
        /// RDPSession. It stays null until the first Connect, which is why the input handlers check
        /// it.
        /// </summary>
        private IRDPSession session;

        /// <summary>
        /// Holds the outcome of the last Connect. Disconnect sets Succesful to false after stopping
        /// a running session, and LogOffMacro does nothing unless Succesful is true.
        /// </summary>
        private RDPConnectionResult result;

        public RDPControl()
            : base()
        {
            // An EventBox receives pointer motion and scroll events only when they are in its
            // event mask; without this, OnMotionNotifyEvent and OnScrollEvent would not fire.
            AddEvents((int)(Gdk.EventMask.PointerMotionMask | Gdk.EventMask.ScrollMask));
            CanFocus = true;
        }

        public SessionView SessionView { get; set; }

        public Enums.DisplayStyle DisplayStyle { get; private set; }

        public bool SmartResolution { get; private set; }

        public ErrorCodeReceived ErrorCodeReceived { get; set; }

        public RDPConnectionResult ConnectionResult => this.result;

        public int AutoReconnectionAttemps { get; set; }

        public bool AttemptingToReconnect { get; set; }

        public bool AutoReconnectEnabled { get; private set; }

        /// <summary>
        /// False both before any session exists and after the session has stopped.
        /// </summary>
        public bool IsConnected => session?.IsRunning == true;

        public bool SmartReconnecting { get; set; }

        public bool SmartReconnectActivated { get; private set; }

        private RDPConfiguration Configuration { get; set; }

        private ApplicationIntegrationMode IntegrationMode { get; set; }

        /// <summary>
        /// True when the session size differs from the previous allocation in either dimension. For
        /// example, a 1920x1080 session against a 1920x1000 allocation gives true. A session must
        /// already exist.
        /// </summary>
        public bool CheckForSmartReconnect(Gdk.Rectangle previousAllocation) => session.Width != previousAllocation.Width || session.Height != previousAllocation.Height;

        /// <summary>
        /// Returns 0 on success. It returns -1 when the session cannot be created, the credential
        /// prompt is cancelled, or both connect attempts fail. Setup must have run first, so that
        /// Configuration and connection are set.
        /// </summary>
        public int Connect()
        {
            if (!InitializeSession())
            {
                return -1;
            }

            // When screen resolution chose the current work area, the widget's allocated size
            // overrides the configured size.
            if (isCurrentWorkArea)
            {
                session.Width = AllocatedWidth;
                session.Height = AllocatedHeight;
            }

            // Lets the session ask for credentials during the connect through OnAuthentication.
            session.OnAuthentication = OnAuthentication;

            // During a smart reconnect the up-front prompt is skipped.
            if (this.Configuration.AlwaysPromptCredential && !SmartReconnecting)
            {
                // The prompt window is given the live connection object, and this snapshot is what
                // a cancel restores.
                this.originalConnection = SerializationManager.SaveObjectToString(this.connection);

                bool isCancel = false;
                ResponseType resultP = ResponseType.None;
                Windows.RDPCredentialsPromptWindow prompt = new Windows.RDPCredentialsPromptWindow(this.connection);
                // Runs the modal prompt through ThreadManager. OK writes the entered values into
                // both the session's and this control's configuration; isCancel is set inside the
                // action and read after Invoke returns.
                ThreadManager.Invoke(() =>
                {
                    resultP = (ResponseType)prompt.Run();
                    if (resultP == ResponseType.Ok)
                    {
                        this.session.Configuration.Domain = this.Configuration.Domain = prompt.Domain;
                        this.session.Configuration.Username = this.Configuration.Username = prompt.Username;
                        this.session.Configuration.Password = this.Configuration.Password = prompt.Password;

                        prompt.Destroy();
                    }
                    else
                    {
                        prompt.Destroy();
                        this.connection = SerializationManager.LoadObjectFromString<Connection>(this.originalConnection, false);
                        isCancel = true;
                    }
                }, false, false);

                if (isCancel)
                {
                    return -1;
                }

                this.SmartReconnecting = false;
            }

            // The first attempt uses the configured NLA setting.
            this.result = this.session.Connect();

            if (!this.result.Succesful)
            {
                // Window server and other may require to change the NLA after connecting and see the error
                // Active the opposite of the connection and retry for now.
                if (RDPHelper.GetConnectError(this.result.ErrorCode) == RDPHelper.ConnectError.ERRCONNECT_SECURITY_NEGO_CONNECT_FAILED)
                {
                    // For example, if UseNLA true fails with the negotiation error, the retry runs
                    // with UseNLA false; the flipped value stays in Configuration for later
                    // connects.
                    this.Configuration.UseNLA = !this.Configuration.UseNLA;
                    this.session.Configuration = this.Configuration;
                    this.result = this.session.Connect();
                }

                if (!this.result.Succesful)
                {
                    // After the final failure a sandboxed session is closed; a plain RDPSession is
                    // left as it is.
                    if (this.session is SandboxedRDPSession session)
                    {
                        session.Close();
                    }
                }
            }

            if (!this.result.Succesful)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Disconnect from the current RDP session
        /// </summary>
        public void Disconnect()
        {
            // Closes a sandboxed session first. For a running session it then removes the
            // clipboard listener and the region callback before disconnecting, so no more
            // clipboard text or region updates are delivered. Any exception during this is
            // swallowed.
            if (session != null)
            {
                if (session is SandboxedRDPSession sandboxedSession)
                {
                    sandboxedSession.Close();
                }

                if (session.IsRunning)
                {
                    try
                    {
                        ClipboardManager.Listeners -= this.ClipboardUpdated;

                        session.OnRegionUpdated = null;

                        session.Disconnect();
                        // Marks the last result unsuccessful, so LogOffMacro sends nothing
                        // afterwards.
                        result.Succesful = false;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Sends only inputs whose keyboard flag bit 0x2 is clear, each as a character cast from
        /// its scan code; all other inputs are dropped.
        /// </summary>
        public void DispatchInput(INPUT[] inputs)
        {
            foreach (INPUT input in inputs)
            {
                if ((input.Data.Keyboard.Flags & 0x2) == 0)
                {
                    session.SendKeyboardInput((char)input.Data.Keyboard.Scan);
                }
            }
        }

        /// <summary>
        /// Delegates to the renderer, so SessionView must already exist; Setup creates it.
        /// </summary>
        public Pixbuf GetThumbnail(int width, int height) => SessionView.Renderer.GetThumbnail(width, height);

        /// <summary>
        /// Does nothing unless the last connect succeeded. It sends a key combination chosen by
        /// server role, types the command chosen by the RDPLogOffMacroType option, and sends one
        /// final key after a pause. All sleeps block the calling thread.
        /// </summary>
        public void LogOffMacro()
        {
            if (!result.Succesful)
            {
                return;
            }

            // Terminal Services servers get one combination. Other targets get two combinations,
            // the first with its key marked extended, separated by a 250 ms pause.
            if (connection != null && connection.IsOfServerRole(ServerFeatureRole.TerminalServices))
            {
                SendKeyWithModifier(0x2E, 0x1D);
            }
            else
            {
                SendKeyWithModifier(0x13, 0x5B, 0, RDPConstants.KBD_FLAGS_EXTENDED);
                Thread.Sleep(250);

                SendKeyWithModifier(0x1E, 0x1D);
            }

            // Logout types the shutdown command with /l, and ForceLogout adds /f; any other value
            // types logoff.
            switch (OptionManager.Options.RDPLogOffMacroType)
            {
                case RDPLogOffMacroType.Logout:
                    SendKeystrokes("shutdown /l");
                    break;
                case RDPLogOffMacroType.ForceLogout:
                    SendKeystrokes("shutdown /l /f");
                    break;
                default:
                    SendKeystrokes("logoff");
                    break;
            }

            // Only send CR after a delay for 99% of the case to work
            Thread.Sleep(100);

            Thread.Sleep(100);
            // The two 100 ms sleeps leave 200 ms between the last typed character and this key.
            SendKey(0x1C);
        }

        /// <summary>
        /// Perform After Connect actions i.e. Register Events
        /// </summary>
        public void PerformAfterConnect()
        {
            // Must follow a successful Connect. It hooks region and size updates to the renderer,
            // sizes the view to the session and initializes the renderer over the session's memory
            // buffer. Cursor and clipboard handlers are registered before StartUpdateProcess, so
            // every callback is in place before updates begin.
            session.OnRegionUpdated = OnRegionUpdated;

            session.OnDesktopSizeChanged = OnDesktopSizeChanged;

            this.SessionView.SetSize(session.Width, session.Height);
            SessionView.Renderer.Initialize(session.MemoryBuffer, session.Width, session.Height);

            session.OnNewCursor = OnNewCursor;
            session.OnFreeCursor = OnFreeCursor;
            session.OnSetCursor = OnSetCursor;
            session.OnDefaultCursor = OnDefaultCursor;
            // On disconnection, the cursor callbacks and this handler unhook themselves; the
            // region and size handlers are not cleared here.
            session.OnDisconnectionCompleted = () =>
            {
                session.OnDisconnectionCompleted = null;

                session.OnNewCursor = null;
                session.OnSetCursor = null;
                session.OnFreeCursor = null;
                session.OnDefaultCursor = null;
            };

            // Paired with the removal in Disconnect; local clipboard changes reach the server
            // through ClipboardUpdated.
            ClipboardManager.Listeners += ClipboardUpdated;

            this.session.StartUpdateProcess();

            // Arms the after-login timer only when an after-login program is configured; when the
            // timer elapses it runs ExecuteAfterLoginProgram.
            this.afterLoginTimer.Enabled = this.Configuration.UseExecuteAfterLogin;
        }

        /// <summary>
        /// Reset the number of reconnect attemps
        /// </summary>
        public void ResetReconnectAttemps()
        {
            // Restores the per-connection attempt budget; Setup must already have stored the
            // connection.
            AutoReconnectionAttemps = connection.RDP.AutoReconnectionAttempts;
        }

        /// <summary>
        /// Reset the session view size (after server resolution change)
        /// </summary>
        public void ResetSessionViewSize() => SessionView.SetSize(this.session.Width, this.session.Height);

        /// <summary>
        /// Setup the RDPControl to initiate an RDP session using the given connection.
        /// </summary>
        /// <param name="connection"></param>
        public bool Setup(Connection connection, OpenConnectionMode openConnectionMode)
        {
            // Builds Configuration from the connection, falling back to global options wherever
            // the connection holds a Default value, and creates SessionView and the after-login
            // timer. The connection's integration mode is used unless it is None. The method
            // always returns true.
            IntegrationMode = connection.ApplicationIntegrationMode;
            if (IntegrationMode == ApplicationIntegrationMode.None)
            {
                IntegrationMode = OptionManager.Options.RDPApplicationIntegrationMode;
            }
            this.openConnectionMode = openConnectionMode;

            // If attempting to reconnect, don't get the attempts count from the connection, instead we keep the remaining number of attempts.
            this.AutoReconnectionAttemps = AttemptingToReconnect ? this.AutoReconnectionAttemps : connection.RDP.AutoReconnectionAttempts;
            this.AutoReconnectEnabled = connection.AutoReconnection;
            // Most fields are copied straight across. Port falls back to DefaultPort, a null
            // domain becomes empty, the codec level is resolved through GetCodecLevel, and the
            // gateway host is split into a name and a port, with 443 passed as the fallback port.
            this.Configuration = new RDPConfiguration
            {
                Host = connection.Host,
                Port = connection.HostPort <= 0 ? DefaultPort : connection.HostPort,
                Username = connection.RDP.UserName,
                Domain = connection.RDP.Domain ?? string.Empty,
                Password = connection.RDP.Password,
                CodecLevel = GetCodecLevel(connection.RDP.FreeRDPCodecLevel, false),
                UseNLA = connection.RDP.NetworkLevelAuthentication,
                UseTLS = connection.RDP.TlsSecurity,
                ScreenSizingMode = connection.RDP.ScreenSizingMode,
                ScreenSize = connection.ScreenSize,
                AlwaysPromptCredential = connection.PromptCredentials,
                UseConsoleMode = connection.Console,
                UseRestrictAdminMode = connection.RDP.RestrictedAdminMode,
                RedirectAudio = RDPService.GetSoundHookIntValue(connection.SoundHook),
                RedirectAudioCapture = connection.RDP.AudioCaptureRedirectionMode,
                RedirectPrinters = connection.UsesPrinters,
                RedirectSerialPorts = connection.UsesSerialPorts,
                RedirectHardDrives = connection.UsesHardDrives,
                RedirectClipboard = connection.UsesClipboard,
                RedirectSmartCards = connection.UsesSmartDevices,

                // Share Desktop
                RedirectAllDrives = connection.RDP.RedirectRootMac,
                RedirectHomeFolder = connection.RDP.RedirectHomeMac,
                RedirectSpecificFolders = connection.RDP.RedirectDrivesMac,
                RedirectedDrives = connection.RDP.RedirectedDrives,
                UseAlternateShell = !string.IsNullOrEmpty(connection.AlternateShell),
                UseSeamlessMode = connection.RDP.RemoteApp,
                UseExecuteAfterLogin = !string.IsNullOrEmpty(connection.RDP.AfterLoginProgram),
                AlternateShell = connection.AlternateShell,
                ShellWorkingDirectory = connection.ShellWorkingDirectory,
                RemoteApplicationProgram = connection.RDP.RemoteApplicationProgram,
                RemoteApplicationCmdLine = connection.RDP.RemoteApplicationCmdLine,
                AfterLoginProgram = connection.RDP.AfterLoginProgram,
                AfterLoginDelay = connection.RDP.AfterLoginDelay,
                DisableWallpaper = connection.DisableWallpaper,
                AllowFontSmoothing = connection.FontSmoothing,
                AllowDesktopComposition = connection.DesktopComposition,
                EnableBitmapCache = !connection.DisableBitmapCache,
                DisableFullWindowDrag = connection.DisableFullWindowDrag,
                DisableMenuAnims = connection.DisableMenuAnims,
                DisableThemes = connection.DisableThemes,
                LoadBalancingInfo = connection.RDP.LoadBalanceInfo,
                AuthentificationLevel = connection.AuthentificationLevel,
                GatewayHostname = BusinessHelper.TrimPort(connection.RDP.GatewayHostname),
                GatewayPort = (uint)BusinessHelper.ExtractPort(connection.RDP.GatewayHostname, 443),
                GatewayUsername = connection.RDP.GatewayUserName,
                GatewayPassword = connection.RDP.GatewayPassword,
                GatewayDomain = connection.RDP.GatewayDomain,
                GatewayBypassLocal = connection.RDP.GatewayUsageMethod != RDPGatewayUsageMethod.UseGateway,
                OpenGatewayIfNoPing = connection.RDP.PingForGateway,
                PromptCredentialOnce = connection.RDP.PromptCredentialOnce,
                GatewayProfileUsageMethod = connection.RDP.GatewayProfileUsageMethod,
                GatewayUsageMethod = connection.RDP.GatewayUsageMethod,
                HyperVInstance = connection.RDP.HyperVInstanceID,
                UseEnhancedMode = connection.RDP.UseEnhancedSessionMode,
                RDPType = connection.RDP.RDPType,
            };

            // Fullscreen stretches the remote image and every other sizing mode resizes. This
            // reads the connection's mode before ResolveScreenSettings resolves Default, so a
            // Default mode gives Resize here.
            this.DisplayStyle = this.Configuration.ScreenSizingMode == RDPScreenSizingMode.Fullscreen ? Enums.DisplayStyle.Stretch : Enums.DisplayStyle.Resize;

            this.connection = connection;
            // The connection's layout string is used first and the global option is the fallback;
            // when both are empty, KeyboardLayoutID is not set.
            string regionalDescription = this.connection.RDP.KeyboardLayoutStr;

            if (string.IsNullOrEmpty(regionalDescription))
            {
                regionalDescription = OptionManager.Options.RDPKeyboardLayout;
            }

            if (!string.IsNullOrEmpty(regionalDescription))
            {
                // on windows the conversion happens inside the plugin.  Linux has no plugin concept, so it's here
                this.Configuration.KeyboardLayoutID = RDPService.GetKeyboardLayoutId(regionalDescription);
            }

            // Needs this.connection and openConnectionMode assigned beforehand, because
            // ResolveScreenSize reads them; this call also creates SessionView.
            ResolveScreenSettings(this.Configuration);


            // When both gateway usage settings are explicit, the gateway host and port are
            // computed again from the connection. With PromptCredentialOnce, the session's
            // username, password and domain are also used for the gateway.
            if (this.Configuration.GatewayProfileUsageMethod != RDPGatewayProfileUsageMethod.Default && this.Configuration.GatewayUsageMethod != RDPGatewayUsageMethod.UseDefault)
            {
                this.Configuration.GatewayHostname = BusinessHelper.TrimPort(connection.RDP.GatewayHostname);
                this.Configuration.GatewayPort = (uint)BusinessHelper.ExtractPort(connection.RDP.GatewayHostname, 443);

                // RDP Gateway username, password and domain
                if (this.Configuration.PromptCredentialOnce)
                {
                    this.Configuration.GatewayUsername = this.Configuration.Username;
                    this.Configuration.GatewayPassword = this.Configuration.Password;
                    this.Configuration.GatewayDomain = this.Configuration.Domain;
                }
                else
                {
                    this.Configuration.GatewayUsername = this.Configuration.GatewayUsername;
                    this.Configuration.GatewayPassword = this.Configuration.GatewayPassword;
                    this.Configuration.GatewayDomain = this.Configuration.GatewayDomain;
                }

                this.Configuration.GatewayBypassLocal = connection.RDP.GatewayUsageMethod != RDPGatewayUsageMethod.UseGateway;
            }
            else if (connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.Default)
            {
                _ = connection.RDP.GatewayUsageMethod;
            }

            // Three-level choice: the connection's value if it is not Default, else the global
            // option if it is not Default, else false. For example, connection Default and option
            // True give SendUnicode true.
            if (this.connection.RDP.SendInputAsUnicode == DefaultBoolean.Default)
            {
                if (OptionManager.Options.RDPSendInputAsUnicode == DefaultBoolean.Default)
                {
                    this.Configuration.SendUnicode = false;
                }
                else
                {
                    this.Configuration.SendUnicode = OptionManager.Options.RDPSendInputAsUnicode == DefaultBoolean.True;
                }
            }
            else
            {
                this.Configuration.SendUnicode = this.connection.RDP.SendInputAsUnicode == DefaultBoolean.True;
            }

            // ScreenColor is set only when the resolved codec level is Medium or higher by enum
            // order; Default is first resolved through OptionService. Below Medium, ScreenColor is
            // not set.
            FreeRDPCodecLevel codecLevel = connection.RDP.FreeRDPCodecLevel;
            if (codecLevel == FreeRDPCodecLevel.Default)
            {
                codecLevel = OptionService.FreeRDPCodecLevel;
            }

            if (codecLevel >= FreeRDPCodecLevel.Medium)
            {
                this.Configuration.ScreenColor = RDPService.GetColorIntValue(connection.ScreenColor);
            }

            // Port parsed from the connection URL with -1 passed as the fallback; only the
            // pre-connection case below uses it.
            int port = BusinessHelper.ExtractPort(connection.Url, -1);

            // For a PreConection session with a HyperV instance, a non-positive URL port gives
            // 2179. The blob is the instance id, with ;EnhancedMode=1 appended in enhanced mode,
            // so abc becomes abc;EnhancedMode=1.
            if (this.Configuration.RDPType == RDPType.PreConection && !string.IsNullOrEmpty(this.Configuration.HyperVInstance))
            {
                this.Configuration.Port = port <= 0 ? 2179 : port;
                string parameter = StringUtils.NullToEmpty(this.Configuration.HyperVInstance);
                if (this.Configuration.UseEnhancedMode)
                {
                    parameter += ";EnhancedMode=1";
                }

                this.Configuration.PreConnectionBlob = parameter;
            }

            // register end signal
            this.afterLoginTimer = new System.Timers.Timer(this.Configuration.AfterLoginDelay);
            // Created disabled; PerformAfterConnect decides whether to start it.
            this.afterLoginTimer.Enabled = false;
            this.afterLoginTimer.Elapsed += this.ExecuteAfterLoginProgram;

            return true;
        }

        /// <summary>
        /// Send a key down then key up
        /// </summary>
        /// <param name="key"></param>
        /// <param name="additionalKeyFlags"></param>
        internal void SendKey(uint key, int additionalKeyFlags = 0)
        {
            try
            {
                // Sends the press and then the release with the same extra flags; exceptions are
                // swallowed, so a macro keeps going after a failed key.
                this.session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_DOWN | additionalKeyFlags);
                this.session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_RELEASE | additionalKeyFlags);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Send a modifier (Ctrl or Alt) AND a key together to the session
        /// </summary>
        /// <param name="key"></param>
        /// <param name="modifier"></param>
        internal void SendKeyWithModifier(uint key, uint modifier, int additionalKeyFlags = 0, int additionalModifierFlags = 0)
        {
            // Presses the modifier, presses the key, releases the key, then releases the modifier,
            // so the server sees the key while the modifier is held. Unlike SendKey, exceptions
            // propagate to the caller.
            session.SendKeyboardInput(modifier, RDPConstants.KBD_FLAGS_DOWN | additionalModifierFlags);
            session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_DOWN | additionalKeyFlags);

            session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_RELEASE | additionalKeyFlags);
            session.SendKeyboardInput(modifier, RDPConstants.KBD_FLAGS_RELEASE | additionalModifierFlags);
        }

        /// <summary>
        /// Send a macro (macro_name) to the session
        /// </summary>
        /// <param name="keys"></param>
        internal void SendKeystrokes(string keys)
        {
            // Sends each character as its own keystroke with a 4 ms pause; a 10-character string
            // therefore sleeps at least 40 ms on the calling thread.
            if (string.IsNullOrEmpty(keys))
            {
                return;
            }

            foreach (char t in keys)
            {
                session.SendKeyboardInput(t);
                Thread.Sleep(0x4);
            }
        }

        protected override bool OnButtonPressEvent(EventButton evnt)
        {
            // A click gives the control keyboard focus, so later key events reach it.
            if (!HasFocus)
            {
                GrabFocus();
                HasFocus = true;
            }

            // A press sends PTRFLAGS_DOWN combined with the button flag, and OnButtonReleaseEvent
            // sends the button flag alone. Buttons 4 and 5 map to wheel flags and any other button
            // maps to 0.
            var flags = RDPConstants.PTRFLAGS_DOWN | this.GetMouseButtonFlags(evnt.Button);
            this.SendMouseInput(flags, evnt.X, evnt.Y);

            return true;
        }

        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            var flags = this.GetMouseButtonFlags(evnt.Button);
            this.SendMouseInput(flags, evnt.X, evnt.Y);

            return true;
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            // This disconnect runs even when the session was never connected and whatever its
            // state; a null session is skipped.
            session?.Disconnect();
        }

        protected override bool OnScrollEvent(EventScroll evnt)
        {
            // A down or up scroll sends one wheel event each, with down adding the negative flag;
            // other directions send nothing but are still reported as handled.
            if (evnt.Direction == ScrollDirection.Down)
            {
                this.SendMouseInput(RDPConstants.PTRFLAGS_WHEEL | RDPConstants.PTRFLAGS_WHEEL_NEGATIVE | 0x88, (int)evnt.X, (int)evnt.Y);
            }

            if (evnt.Direction == ScrollDirection.Up)
            {
                this.SendMouseInput(RDPConstants.PTRFLAGS_WHEEL | 0x78, (int)evnt.X, (int)evnt.Y);
            }

            return true;
        }

        protected override bool OnFocusOutEvent(EventFocus evnt)
        {
            // Sends a release for every keycode still recorded, so the server does not keep keys
            // held after focus leaves. Returning false lets GTK's default focus handling run.
            foreach (var key in keysPressed)
            {
                this.session.SendKeyboardInput(key, false);
            }

            keysPressed.Clear();

            return false;
        }

        protected override bool OnKeyPressEvent(EventKey evnt)
        {
            // With no running session the method returns false so GTK handles the key normally;
            // returning true consumes it.
            if (this.session == null || !this.session.IsRunning)
            {
                return false;
            }

            this.session.SendKeyboardInput(evnt.Key, evnt.State, evnt.KeyValue, evnt.HardwareKeycode, true);
            // Recorded by hardware keycode, the same value the release handler removes and
            // OnFocusOutEvent releases.
            keysPressed.Add(evnt.HardwareKeycode);

            return true;
        }

        protected override bool OnKeyReleaseEvent(EventKey evnt)
        {
            if (this.session == null || !this.session.IsRunning)
            {
                return false;
            }

            this.session.SendKeyboardInput(evnt.Key, evnt.State, evnt.KeyValue, evnt.HardwareKeycode, false);
            if (keysPressed.Contains(evnt.HardwareKeycode))
            {
                keysPressed.Remove(evnt.HardwareKeycode);
            }

            return true;
        }

        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            // Pointer motion also grabs focus, so moving the pointer over the session directs
            // typing to it.
            if (!this.IsFocus)
            {
                this.GrabFocus();
            }

            this.SendMouseInput(RDPConstants.PTRFLAGS_MOVE, evnt.X, evnt.Y);

            return true;
        }
        
        protected override void OnShown()
        {
            base.OnShown();
            // The view is added when the widget is first shown, so Setup must have created
            // SessionView before then.
            Add(this.SessionView);
            ShowAll();
        }

        private void ClipboardUpdated(object sender, string text)
        {
            // Nothing is sent when no session is running or clipboard redirection is off.
            if (this.session == null || !this.session.IsRunning || !this.Configuration.RedirectClipboard)
            {
                return;
            }

            // The flag that marks clipboard text set from the server is cleared here, and that text
            // is not sent back.
            if (this.ignoreClipboardUpdate)
            {
                this.ignoreClipboardUpdate = false;
                return;
            }

            this.session.SendClipboard(text);
        }

        private void ExecuteAfterLoginProgram(object sender, System.Timers.ElapsedEventArgs args)
        {
            // During a smart reconnect the handler returns without stopping the timer, so it fires
            // again after another interval. Otherwise the timer is stopped before anything else,
            // so each start runs the program at most once.
            if (string.IsNullOrEmpty(this.Configuration.AfterLoginProgram) || this.SmartReconnecting)
            {
                return;
            }

            this.afterLoginTimer.Stop();
            if (!this.session.IsRunning)
            {
                return;
            }

            // Sends two key combinations 150 ms apart, then the program text, then a final key
            // after another 150 ms. SendModifiedKey flags the modifier as extended and holds each
            // combination for 10 ms.
            this.SendModifiedKey(0x5B, 0x13);
            Thread.Sleep(150);
            this.SendModifiedKey(0x1D, 0x1E);

            this.SendKeystrokes(this.Configuration.AfterLoginProgram);
            Thread.Sleep(150);
            this.SendKey(0x1C, 0);
        }

        /// <summary>
        /// Explicit levels map to their int values. Default resolves once through the global option
        /// with isDefault true; a Default found there, or any unknown value, becomes Lossless. For
        /// example, connection Default with option Medium gives Medium, and Default in both gives
        /// Lossless.
        /// </summary>
        private int GetCodecLevel(FreeRDPCodecLevel codec, bool isDefault)
        {
            switch (codec)
            {
                case FreeRDPCodecLevel.Off:
                    {
                        return (int)FreeRDPCodecLevel.Off;
                    }

                case FreeRDPCodecLevel.Medium:
                    {
                        return (int)FreeRDPCodecLevel.Medium;
                    }

                case FreeRDPCodecLevel.Lossless:
                    {
                        return (int)FreeRDPCodecLevel.Lossless;
                    }

                case FreeRDPCodecLevel.Default:
                    {
                        if (isDefault)
                        {
                            return (int)FreeRDPCodecLevel.Lossless;
                        }

                        return this.GetCodecLevel(OptionManager.Options.FreeRDPCodecLevel, true);
                    }

                default:
                    {
                        return (int)FreeRDPCodecLevel.Lossless;
                    }
            }
        }

        /// <summary>
        /// Retrieve the current display size in Linux
        /// </summary>
        /// <returns>A rectangle representing the current display size</returns>
        private Gdk.Rectangle GetDisplaySize()
        {
            // Runs xrandr, blocks until it exits, and reads the first WIDTHxHEIGHT+0+0 match in
            // its output as the size of the display at the origin. For example, 2560x1440+0+0
            // gives 2560 by 1440.
            using (System.Diagnostics.Process process = new System.Diagnostics.Process()
            {
                StartInfo = { UseShellExecute = false, RedirectStandardOutput = true, FileName = "xrandr" }
            })
            {
                process.Start();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // Regex to match the current resolution, e.g., "1280x720"
                Regex regex = new Regex(@"(\d+)x(\d+)\+0\+0");
                Match match = regex.Match(output);
                return new Gdk.Rectangle(0, 0, int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
            }
        }

        /// <summary>
        /// X button numbers 1 to 3 map to the left, middle and right flags and 4 and 5 to the wheel
        /// flags; any other button gives 0, so its event carries no button flag.
        /// </summary>
        private int GetMouseButtonFlags(uint button)
        {
            switch (button)
            {
                case 0x1:
                    return RDPConstants.PTRFLAGS_LBUTTON;

                case 0x2:
                    return RDPConstants.PTRFLAGS_MBUTTON;

                case 0x3:
                    return RDPConstants.PTRFLAGS_RBUTTON;
                case 0x4:
                    return RDPConstants.PTRFLAGS_WHEEL;
                case 0x5:
                    return RDPConstants.PTRFLAGS_WHEEL_NEGATIVE;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Init the inner RDP Session
        /// </summary>
        /// <returns></returns>
        private bool InitializeSession()
        {
            try
            {
                // Framed integration gets the sandboxed session and every other mode gets
                // RDPSession. A construction failure is logged and returns false, which Connect
                // turns into -1.
                session = this.IntegrationMode == ApplicationIntegrationMode.Framed
                    ? new SandboxedRDPSession()
                    : new RDPSession();
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return false;
            }

            // Hands over the configuration and the error and clipboard callbacks before any
            // connect attempt.
            session.Configuration = this.Configuration;
            session.ErrorCodeReceived = ErrorCodeReceived;

            session.ServerClipboardChanged = ServerClipboardChanged;


            // Fix HighDPI Screen Resize Issue (resize down got cut)
            session.Height = this.Configuration.Height;
            session.Width = this.Configuration.Width;

            return true;
        }

        private void OnDefaultCursor()
        {
            // Setting Window.Cursor to null restores the default pointer. This runs on the UI
            // thread and does nothing while the widget has no GDK window.
            UIService.Invoke(() =>
            {
                if (Window != null)
                {
                    Window.Cursor = null;
                }
            });
        }

        private void OnDesktopSizeChanged(int width, int height)
        {
            // Reads the session's current width and height instead of the callback arguments, then
            // rebuilds the renderer over the session memory buffer on the UI thread; a null
            // renderer is skipped.
            ThreadManager.Invoke(() =>
            {
                var newWidth = session.Width;
                var newHeight = session.Height;
                SessionView.Renderer?.Initialize(session.MemoryBuffer, newWidth, newHeight);
            }, false, false);
        }

        private IntPtr OnFreeCursor(uint id)
        {
            // Removes the cursor and returns its native data pointer to the session; an unknown id
            // returns IntPtr.Zero.
            lock (cursors)
            {
                if (!cursors.ContainsKey(id))
                {
                    return IntPtr.Zero;
                }

                RDPCursor cursor = cursors[id];
                cursors.Remove(id);
                return cursor.data;
            }
        }

        private void OnNewCursor(uint id, IntPtr data, int x, int y, int w, int h, int hotX, int hotY)
        {
            // Copies w*h*4 bytes from the native buffer into a Pixbuf with alpha and builds a GDK
            // cursor at the given hotspot; for example, 32x32 gives 4096 bytes with a 128-byte row
            // stride. The raw pointer is kept so OnFreeCursor can return it. Adding an id that is
            // already present throws inside the UI action.
            UIService.Invoke(() =>
            {
                var rdpCursor = new RDPCursor();

                var length = w * h * 4;
                byte[] argb = new byte[length];
                Marshal.Copy(data, argb, 0, length);

                var pixbuf = new Pixbuf(new Bytes(argb), Colorspace.Rgb, true, 8, w, h, w * 4);
                rdpCursor.data = data;
                rdpCursor.cursor = new Cursor(Display, pixbuf, hotX, hotY);
                lock (cursors)
                {
                    cursors.Add(id, rdpCursor);
                }
            });
        }

        private void OnRegionUpdated(int x, int y, int width, int height)
        {
            // Forwards each dirty rectangle from the session to the renderer; PerformAfterConnect
            // hooks this and Disconnect unhooks it.
            SessionView.Renderer.RegionUpdated(new Gdk.Rectangle(x, y, width, height));
        }

        private bool OnAuthentication(ref string username, ref string password, ref string domain)
        {
            // Starts as Reject, so the attempt counts as refused unless the prompt returns another
            // response. The values are copied to locals inside the UI action because the prompt is
            // destroyed there.
            ResponseType response = ResponseType.Reject;

            Windows.RDPCredentialsPromptWindow prompt = new Windows.RDPCredentialsPromptWindow(this.connection);
            string promptUsername = null, promptPassword = null, promptDomain = null;
            ThreadManager.Invoke(() =>
            {
                response = (ResponseType)prompt.Run();
                promptUsername = prompt.Username;
                promptPassword = prompt.Password;
                promptDomain = prompt.Domain;
                prompt.Destroy();
            }, false, false);
            // Cancel or Reject leaves the ref arguments untouched and returns false; any other
            // response, including a closed window, hands the prompt's values back.
            if (response == ResponseType.Cancel || response == ResponseType.Reject)
            {
                return false;
            }

            username = promptUsername;
            password = promptPassword;
            domain = promptDomain;

            return true;
        }

        private void OnSetCursor(uint id)
        {
            // The lookup happens off the UI thread, so the queued action checks again for an id
            // freed before it runs.
            lock (cursors)
            {
                if (!cursors.ContainsKey(id))
                {
                    return;
                }
            }

            UIService.Invoke(() =>
            {
                RDPCursor rdpCursor;
                lock (cursors)
                {
                    if (!cursors.TryGetValue(id, out rdpCursor))
                    {
                        return;
                    }
                }

                if (Window != null)
                {
                    Window.Cursor = rdpCursor.cursor;
                }
            });
        }

        /// <summary>
        /// Sets the configuration's Width and Height from the chosen size. Default delegates once
        /// to the global RDPDisplaySize; a Default found there, like Connection, only sets
        /// isCurrentWorkArea, so Connect uses the widget's allocated size.
        /// </summary>
        private void ResolveScreenSize(RDPConfiguration configuration, ScreenSize size, bool isDefault)
        {
            switch (size)
            {
                case ScreenSize.Custom:
                    {
                        configuration.Width = this.connection.RDP.CustomWidth;
                        configuration.Height = this.connection.RDP.CustomHeight;
                        break;
                    }

                case ScreenSize.Console:
                    {
                        // In console open mode the main destination screen's bounds are used, and
                        // nothing is set if no screen is found; other open modes use the
                        // connection's stored width and height.
                        if (this.openConnectionMode == OpenConnectionMode.Console)
                        {
                            var screen = ScreenHelperService.GetMainDestinationScreen();

                            if (screen != null)
                            {
                                configuration.Width = (int)screen.Bounds.Width;
                                configuration.Height = (int)screen.Bounds.Height;
                            }

                            break;
                        }

                        configuration.Width = this.connection.RdpScreenWidth;
                        configuration.Height = this.connection.RdpScreenHeight;
                        break;
                    }

                case ScreenSize.WorkingArea:
                    {
                        // WorkingArea takes the display size reported by xrandr through
                        // GetDisplaySize.
                        var bounds = GetDisplaySize();
                        configuration.Width = bounds.Width;
                        configuration.Height = bounds.Height;
                        break;
                    }

                case ScreenSize.Default:
                    {
                        if (isDefault)
                        {
                            // mstsc is also buggy in this regards, therefore this hack is actually somewhat backwards-compatible
                            this.isCurrentWorkArea = true;
                        }
                        else
                        {
                            this.ResolveScreenSize(configuration, OptionManager.Options.RDPDisplaySize, true);
                        }

                        break;
                    }

                case ScreenSize.Connection:
                    {
                        this.isCurrentWorkArea = true;
                        break;
                    }

                default:
                    {
                        configuration.Width = this.connection.RdpScreenWidth;
                        configuration.Height = this.connection.RdpScreenHeight;
                        break;
                    }
            }
        }

        /// <summary>
        /// Retrieve an appropriate byte mask for the mouse button
        /// </summary>
        /// <param name="button"></param>
        /// <returns></returns>
        private byte GetMouseButtonMask(uint button)
        {
            int buttons = 0;
            switch (button)
            {
                case 0x1:
                    buttons = 0x1;
                    break;

                case 0x2:
                    buttons = 0x2;
                    break;

                case 0x3:
                    buttons = 0x3;
                    break;
                case 0x4:
                    buttons = 0x8;
                    break;
                case 0x5:
                    buttons = 0x10;
                    break;
            }

            return (byte)buttons;
        }

        /// <summary>
        /// Configures screen sizing settings for the RDP session.
        /// </summary>
        /// <param name="configuration">The <see cref="RDPConfiguration"/> object that holds the configuration settings for the RDP connection.</param>
        private void ResolveScreenSettings(RDPConfiguration configuration)
        {
            // Sizing is resolved first because SessionView is built from the resolved sizing mode;
            // the screen size is resolved after the view exists.
            this.ResolveScreenSizing(configuration, configuration.ScreenSizingMode, false);
            this.SessionView = new SessionView(Enums.RendererType.Cairo, configuration.ScreenSizingMode == RDPScreenSizingMode.Fullscreen ? Enums.DisplayStyle.Stretch : Enums.DisplayStyle.Resize);
            this.ResolveScreenSize(configuration, configuration.ScreenSize, false);
        }

        /// <summary>
        /// Resolves the screen sizing mode for the RDP connection based on the given configuration and mode.
        /// </summary>
        /// <param name="configuration">The <see cref="RDPConfiguration"/> object that will hold the resolved configuration settings.</param>
        /// <param name="mode">The <see cref="RDPScreenSizingMode"/> that determines the desired screen sizing mode (e.g., Smart Sizing, Fullscreen, etc.).</param>
        /// <param name="isDefault">A boolean value indicating whether the provided mode is the default and should not attempt to recurse further.</param>
        private void ResolveScreenSizing(RDPConfiguration configuration, RDPScreenSizingMode mode, bool isDefault)
        {
            // Default delegates once to the global option with isDefault true. A second Default
            // stops there, leaving configuration.ScreenSizingMode unchanged and SmartResolution
            // false. SmartSizing sets SmartReconnectActivated and sets SmartResolution only when
            // the screen size is also Default.
            switch (mode)
            {
                case RDPScreenSizingMode.Default:
                    {
                        if (isDefault)
                        {
                            // fallback to FullScreen in case of a nested "default" value
                            mode = RDPScreenSizingMode.Fullscreen;
                            this.SmartResolution = false;

                            // do not recurse further!
                            break;
                        }

                        isDefault = true;
                        this.ResolveScreenSizing(configuration, OptionManager.Options.RDPScreenSizingMode, isDefault);
                        break;
                    }

                case RDPScreenSizingMode.SmartSizing:
                    {
                        configuration.ScreenSizingMode = RDPScreenSizingMode.SmartSizing;
                        this.SmartResolution = configuration.ScreenSize == ScreenSize.Default;
                        this.SmartReconnectActivated = true;
                        break;
                    }

                case RDPScreenSizingMode.Custom:
                    {
                        configuration.ScreenSizingMode = RDPScreenSizingMode.Custom;
                        this.SmartResolution = false;

                        // because RDP's container does not handle scaling
                        configuration.SmartSizing = true;
                        break;
                    }

                case RDPScreenSizingMode.Fullscreen:
                    {
                        configuration.ScreenSizingMode = RDPScreenSizingMode.Fullscreen;
                        this.SmartResolution = false;
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Function Send mouse/touch event into the session
        /// </summary>
        private void SendMouseInput(int flags, double x, double y)
        {
            // Mouse events are dropped when no session is running. Coordinates are truncated to
            // int and passed through SessionView.ScaleInput before sending.
            if (this.session == null || !this.session.IsRunning)
            {
                return;
            }

            var (newX, newY) = this.SessionView.ScaleInput((int)x, (int)y);

            // sending int is faster than float
            this.session.SendMouseInput(flags, newX, newY);
        }

        /// <summary>
        /// Send a modifier (Ctrl or Alt) AND a key together to the session
        /// </summary>
        /// <param name="key"></param>
        /// <param name="modifier"></param>
        private void SendModifiedKey(uint modifier, uint key)
        {
            // Like SendKeyWithModifier, but the modifier comes first in the signature, is always
            // flagged extended, the combination is held for 10 ms, and exceptions are swallowed.
            try
            {
                this.session.SendKeyboardInput(modifier, RDPConstants.KBD_FLAGS_DOWN | RDPConstants.KBD_FLAGS_EXTENDED);
                this.session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_DOWN);
                Thread.Sleep(10);
                this.session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_RELEASE);
                this.session.SendKeyboardInput(modifier, RDPConstants.KBD_FLAGS_RELEASE | RDPConstants.KBD_FLAGS_EXTENDED);
            }
            catch (Exception)
            {
            }
        }

        private void ServerClipboardChanged(string text)
        {
            if (this.session == null || !this.Configuration.RedirectClipboard)
            {
                return;
            }

            // Set before SetText so that the clipboard listener's callback for this change is
            // skipped rather than sending the text back to the server.
            this.ignoreClipboardUpdate = true;
            ClipboardManager.SetText(text);
        }
    }
}
