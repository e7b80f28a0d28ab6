/*
 * Hosts a VNC session in a GTK event box. Setup turns a Connection into a VNCConfiguration, asking
 * for a password when none is stored, and wires the session's callbacks. Connect opens the
 * session, and PerformAfterConnect sizes the SessionView, binds its renderer to the session's
 * frame buffer and starts updates. GTK mouse, scroll and key events become RFB button masks and
 * keyvals sent through SendMouseInput and SendKeyboardInput. mouseMask, mouseDowns and keysPressed
 * remember what is held, so releases and focus loss stay consistent. Clipboard text flows both
 * ways through ClipboardManager, and ignoreClipboardUpdate stops server text from being sent
 * straight back.
 */
using Core;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using System;
using System.Collections.Generic;
using Client.Windows;

namespace Client.Views.Controls.Sessions
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class VNCControl : Gtk.EventBox
    {
        /// <summary>
        /// GetAuthenticationType hands these numeric codes to VNCConfiguration.AuthenticationType
        /// as they stand.
        /// </summary>
        private const uint AUTHENTIFICATION_ARD = 30;
        private const uint AUTHENTIFICATION_ARD_OBSERVE = 31;
        private const uint AUTHENTIFICATION_ARD_ASK = 32;
        private const uint AUTHENTIFICATION_MSLOGON = 113;
        private const uint AUTHENTIFICATION_ULTRA = 17;
        private const uint AUTHENTIFICATION_VNC = 2;
        private const int DEFAULT_PORT = 5900;
        /// <summary>
        /// Indexed directly by GTK button number 1 to 5, so slot 0 stays unused; GetMouseButtonMask
        /// reads slots 1 and 3 to emulate the middle button.
        /// </summary>
        private readonly bool[] mouseDowns = new bool[6];
        /// <summary>
        /// Keyvals sent as pressed and not yet released. Each press appends, even a repeat of a key
        /// already listed, and each release removes one occurrence.
        /// </summary>
        private readonly List<uint> keysPressed = new List<uint>();
        /// <summary>
        /// ServerClipboardChanged sets this just before it writes the local clipboard, and the next
        /// ClipboardUpdated call consumes it.
        /// </summary>
        private bool ignoreClipboardUpdate;
        /// <summary>
        /// Holds int.MaxValue until Connect stores the session's result.
        /// </summary>
        private int status = int.MaxValue;
        /// <summary>
        /// The RFB pointer button mask currently held (1 left, 2 middle, 4 right), sent with every
        /// mouse event so drags keep their buttons down.
        /// </summary>
        private int mouseMask;
        /// <summary>
        /// Setup creates this; members that use it without a null check expect Setup to have run.
        /// </summary>
        private IVNCSession session;

        public VNCControl()
        {
            // Scroll and pointer-motion events are requested so OnScrollEvent and
            // OnMotionNotifyEvent fire; CanFocus lets the box take keyboard focus.
            AddEvents((int)Gdk.EventMask.ScrollMask | (int)Gdk.EventMask.PointerMotionMask);

            CanFocus = true;
        }

        public Enums.DisplayStyle DisplayStyle { get; private set; }
        public SessionView SessionView { get; private set; }
        /// <summary>
        /// False when Setup has not yet created a session.
        /// </summary>
        public bool IsConnected => session?.IsRunning ?? false;

        public void Cancel()
        {
            session.Cancel();
        }

        public int Connect()
        {
            // Needs a successful Setup first, since that gives the session its configuration;
            // PerformAfterConnect then prepares the view.
            status = session.Connect();

            return status;
        }

        public void Disconnect()
        {
            // The clipboard listener added in PerformAfterConnect is removed first, so no local
            // clipboard change reaches a closing session.
            ClipboardManager.Listeners -= this.ClipboardUpdated;
            session.Disconnect();
        }

        /// <summary>
        /// Replays INPUT records as key events. Bit 0x2 of the keyboard flags marks a release, so a
        /// clear bit means a press, and the Scan field is sent as the keyval.
        /// </summary>
        public void DispatchInput(INPUT[] inputs)
        {
            foreach (var input in inputs)
            {
                var isDown = (input.Data.Keyboard.Flags & 2) == 0;
                ushort keyval = input.Data.Keyboard.Scan;
                // A scan value of 10 is replaced by the GDK Return keysym before sending; other
                // values pass through unchanged.
                if (keyval == 10)
                {
                    keyval = (ushort)Gdk.Key.Return;
                }
                
                session.SendKeyboardInput(keyval, isDown);
            }
        }

        public Pixbuf GetThumbnail(int width, int height)
        {
            return SessionView.Renderer.GetThumbnail(width, height);
        }

        public void PerformAfterConnect()
        {
            // The view is sized to the remote desktop and the renderer is bound to the session's
            // memory buffer before StartUpdateProcess, so region updates reach an initialized
            // renderer.
            SessionView.SetSize(session.Width, session.Height);
            SessionView.Renderer.Initialize(session.MemoryBuffer, session.Width, session.Height);
            session.StartUpdateProcess();

            // From here on, local clipboard changes go to ClipboardUpdated until Disconnect
            // removes the handler.
            ClipboardManager.Listeners += this.ClipboardUpdated;
        }

        public void ResetSessionViewSize()
        {
            SessionView.SetSize(session.Width, session.Height);
        }

        /// <summary>
        /// Presses Ctrl, Alt and Delete in that order, then releases them in reverse, so the server
        /// sees the whole chord held at once.
        /// </summary>
        public void SendCtrlAltDel()
        {
            session.SendKeyboardInput((uint) Gdk.Key.Control_L, true);
            session.SendKeyboardInput((uint) Gdk.Key.Alt_L, true);
            session.SendKeyboardInput((uint) Gdk.Key.Delete, true);
            session.SendKeyboardInput((uint) Gdk.Key.Delete, false);
            session.SendKeyboardInput((uint) Gdk.Key.Alt_L, false);
            session.SendKeyboardInput((uint) Gdk.Key.Control_L, false);
        }

        /// <summary>
        /// Builds the view and session and fills the configuration. Returns false only when the
        /// user cancels the password prompt, and then the session is left without a configuration.
        /// </summary>
        public bool Setup(Connection connection)
        {
            DisplayStyle = connection.VNC.Scaled ? Enums.DisplayStyle.Scale : Enums.DisplayStyle.Normal;

            SessionView = new SessionView(Enums.RendererType.Cairo, DisplayStyle);

            // The session reports desktop resizes, screen updates, display choice and server
            // clipboard text back through these delegates.
            session = new VNCSession
            {
                DesktopSizeChanged = this.DesktopSizeChanged,
                RegionUpdated = this.RegionUpdated,
                SelectDisplay = this.SelectDisplay,
                ServerClipboardChanged = this.ServerClipboardChanged,
            };

            // Port falls back to 5900 when HostPort is zero or below. The password is MsPassword
            // when an MS logon user is set, and the VNC password otherwise.
            var configuration = new VNCConfiguration
            {
                Host = connection.Host,
                Port = connection.HostPort > 0 ? connection.HostPort : DEFAULT_PORT,
                Username = DomainManager.GetUserFullName(connection.VNC.MsDomain, connection.VNC.MsUser),
                Password = StringUtils.ToSecureString(string.IsNullOrEmpty(connection.VNC.MsUser) ? connection.VNC.Password : connection.VNC.MsPassword),
                Encoding = this.GetEncoding(connection.VNC.PreferredEncoding),
                AuthenticationType = this.GetAuthenticationType(connection.VNC.AuthentificationType),
                DisableClipboard = connection.VNC.DisableClipboard,
                IsAppleRemoteDesktop = connection.ConnectionType == ConnectionType.AppleRemoteDesktop,
                ViewOnly = connection.VNC.ViewOnly,
                EmulateMiddleMouseButton = connection.VNC.EmulateThreeButton,
                InvertedMouseButtons = connection.VNC.SwapMouseButtons,
                CtrlKeyReplacement = (uint)connection.VNC.CtrlKeySymbol,
                AltKeyReplacement = (uint)connection.VNC.AltKeySymbol,
                ShiftKeyReplacement = (uint)connection.VNC.ShiftKeySymbol,
                WindowsKeyReplacement = (uint)connection.VNC.WindowskeySymbol,
                ProxyHostName = connection.VNC.ProxyHost,
                TrackMouseMovement = connection.VNC.TrackMouseMovement,
            };

            // With no stored password the user is asked, and the prompt's domain and user name
            // also replace the configured user name.
            if (configuration.Password.IsNullOrEmpty())
            {
                var form = new VNCCredentialsPromptWindow(connection);
                if (form.Run() == (int)Gtk.ResponseType.Cancel)
	            {
                    return false;		 
                }
                   
                configuration.Username = DomainManager.GetUserFullName(form.Domain, form.Username);
                configuration.Password = StringUtils.ToSecureString(form.Password);
            }

            // Configuration is assigned only after any prompt, so Connect sees the final
            // credentials.
            session.Configuration = configuration;

            return true;
        }

        protected override bool OnScrollEvent(EventScroll evnt)
        {
            var mask = 0;
            // Down maps to button 5 (mask 16) and Up to button 4 (mask 8).
            if (evnt.Direction == Gdk.ScrollDirection.Down)
            {
                mask = this.GetMouseButtonMask(5);
            }
            else if (evnt.Direction == Gdk.ScrollDirection.Up)
            {
                mask = this.GetMouseButtonMask(4);
            }

            // A wheel step is sent as a button press followed by a release at the same point, with
            // the held buttons kept down. Any other scroll direction sends the held buttons twice.
            this.SendMouseInput(this.mouseMask | mask, evnt.X, evnt.Y);
            this.SendMouseInput(this.mouseMask, evnt.X, evnt.Y);

            // Returning true marks the event handled, so GTK does not propagate it further.
            return true;
        }

        protected override bool OnButtonPressEvent(EventButton evnt)
        {
            // A click takes keyboard focus, so later key events come to this widget.
            if (!HasFocus)
            {
                GrabFocus();
                HasFocus = true;
            }

            // Only buttons 1 to 5 fit mouseDowns. Any other button gets mask 0 from
            // GetMouseButtonMask and just resends the held mask.
            if (evnt.Button > 0 && evnt.Button < 6)
            {
                this.mouseDowns[evnt.Button] = true;
            }

            // Emulation example: with EmulateMiddleMouseButton, pressing 3 sets mask 4. Pressing 1
            // while 3 is down then gives mask 2, so mouseMask becomes 6.
            var mask = this.GetMouseButtonMask(evnt.Button);
            this.mouseMask |= mask;
            this.SendMouseInput(this.mouseMask, evnt.X, evnt.Y);

            return true;
        }

        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            if (evnt.Button > 0 && evnt.Button < 6)
            {
                this.mouseDowns[evnt.Button] = false;
            }

            // The mask is computed after mouseDowns is cleared. With emulation, releasing button 1
            // while 3 is still down therefore clears bit 2, taking mouseMask from 6 back to 4.
            var mask = this.GetMouseButtonMask(evnt.Button);
            this.mouseMask &= ~mask;
            this.SendMouseInput(this.mouseMask, evnt.X, evnt.Y);

            return true;
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            session.Disconnect();
        }

        protected override bool OnFocusOutEvent(EventFocus evnt)
        {
            // Every key still recorded as held is released on the server, so none stays down after
            // focus leaves; returning false lets GTK's default focus-out handling run.
            foreach (var key in keysPressed)
            {
                session.SendKeyboardInput(key, false);
            }

            keysPressed.Clear();

            return false;
        }

        protected override bool OnKeyPressEvent(EventKey evnt)
        {
            // Without a running session the key is left unhandled and is not recorded.
            if (session == null || !session.IsRunning)
            {
                return false;
            }

            // Alternatively, use evnt.Key, however you would have to do some custom key translation for others
            var keyval = evnt.KeyValue;

            session.SendKeyboardInput(keyval, true);

            // Recorded so OnFocusOutEvent can release it if focus leaves before the key-up.
            keysPressed.Add(keyval);

            return true;
        }

        protected override bool OnKeyReleaseEvent(EventKey evnt)
        {
            if (session == null || !session.IsRunning)
            {
                return false;
            }

            // Alternatively, use evnt.Key, however you would have to do some custom key translation for others
            var keyval = evnt.KeyValue;

            session.SendKeyboardInput(keyval, false);

            // List.Remove drops only the first occurrence, so repeated presses of one key leave
            // later entries for OnFocusOutEvent.
            if (keysPressed.Contains(keyval))
            {
                keysPressed.Remove(keyval);
            }

            return true;
        }

        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            // Without TrackMouseMovement, motion is left to GTK. Otherwise the widget takes focus
            // and the position is sent with the held mask.
            if (!session.Configuration.TrackMouseMovement)
                return false;

            if(!IsFocus)
                GrabFocus();

            SendMouseInput(mouseMask, evnt.X, evnt.Y);
            
            return true;
        }
        
        protected override void OnShown()
        {
            base.OnShown();
            
            // SessionView is created in Setup, so Setup must run before the widget is shown.
            Add(SessionView);
            ShowAll();
        }

        /// <summary>
        /// Local clipboard listener: forwards the text to the server unless no session is running
        /// or clipboard sharing is disabled.
        /// </summary>
        private void ClipboardUpdated(object sender, string text)
        {
            if (session == null || !session.IsRunning || session.Configuration.DisableClipboard)
            {
                return;
            }

            // The flag set by ServerClipboardChanged is reset here, and that text is not sent
            // back to the server.
            if (this.ignoreClipboardUpdate)
            {
                this.ignoreClipboardUpdate = false;
                return;
            }

            session.SendClipboard(text);
        }

        private void DesktopSizeChanged(int newWidth, int newHeight)
        {
            // Re-initializes the renderer with the session buffer at the new size through
            // ThreadManager.Invoke; the null-conditional skips this when the view has no renderer.
            // The SessionView size is not changed here.
            ThreadManager.Invoke(() => SessionView.Renderer?.Initialize(session.MemoryBuffer, newWidth, newHeight), false);
        }

        /// <summary>
        /// None, and any value without a case, falls back to the plain VNC code.
        /// </summary>
        private uint GetAuthenticationType(VNCAuthentificationType type)
        {
            switch (type)
            {
                case VNCAuthentificationType.ARD:
                    return AUTHENTIFICATION_ARD;
                case VNCAuthentificationType.ARD_OBERSERVER:
                    return AUTHENTIFICATION_ARD_OBSERVE;
                case VNCAuthentificationType.ARD_ASK:
                    return AUTHENTIFICATION_ARD_ASK;
                case VNCAuthentificationType.MSLogon:
                    return AUTHENTIFICATION_MSLOGON;
                case VNCAuthentificationType.Ultra:
                    return AUTHENTIFICATION_ULTRA;
                case VNCAuthentificationType.None:
                default:
                    return AUTHENTIFICATION_VNC;
            }
        }

        /// <summary>
        /// Builds the table for the display picker, one row per display with a 1-based DisplayNo
        /// and every value stored as a string. For example, the first of two displays becomes row
        /// "1" with its IsPrimary, Height and Width.
        /// </summary>
        private static DataTable GetDataTableDisplayInfos(ushort numOfDisplays, Daldevel.NativeSessions.Display2[] displayInfos)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("DisplayNo");
            dataTable.Columns.Add("IsPrimary");
            dataTable.Columns.Add("Height");
            dataTable.Columns.Add("Width");

            for (var i = 0; i < numOfDisplays; i++)
            {
                var displayNo = i + 1;
                var isPrimary = displayInfos[i].IsPrimary;
                var width = displayInfos[i].Width;
                var height = displayInfos[i].Height;
                dataTable.Rows.Add(displayNo.ToString(), isPrimary.ToString(), height.ToString(), width.ToString());
            }

            return dataTable;
        }

        /// <summary>
        /// Raw, Tight, ZlibRaw (as ZLib) and ZRLE map across; every other preference becomes
        /// Hextile.
        /// </summary>
        private Encoding GetEncoding(VNCEncoding encoding)
        {
            if (encoding == VNCEncoding.Raw)
            {
                return Encoding.Raw;
            }

            if (encoding == VNCEncoding.Tight)
            {
                return Encoding.Tight;
            }

            if (encoding == VNCEncoding.ZlibRaw)
            {
                return Encoding.ZLib;
            }

            if (encoding == VNCEncoding.ZRLE)
            {
                return Encoding.Zrle;
            }

            return Encoding.Hextile;
        }

        /// <summary>
        /// Maps a GTK button number to an RFB button bit: 1 left, 2 middle, 4 right, 8 and 16 for
        /// wheel buttons 4 and 5, and 0 for anything else. InvertedMouseButtons gives button 2 the
        /// right bit and button 3 the middle bit. EmulateMiddleMouseButton turns button 1 or 3 into
        /// the middle bit while the other one is held.
        /// </summary>
        private byte GetMouseButtonMask(uint button)
        {
            var mask = 0;

            switch (button)
            {
                case 1:
                    mask = 1;

                    if (session.Configuration.EmulateMiddleMouseButton &&
                        this.mouseDowns[3])
                    {
                        mask = 2;
                    }

                    break;
                case 2:
                    mask = session.Configuration.InvertedMouseButtons
                               ? 4
                               : 2;
                    break;
                case 3:
                    mask = session.Configuration.InvertedMouseButtons
                               ? 2
                               : 4;

                    if (session.Configuration.EmulateMiddleMouseButton &&
                        this.mouseDowns[1])
                    {
                        mask = 2;
                    }

                    break;
                case 4:
                    mask = 8;
                    break;
                case 5:
                    mask = 16;
                    break;
            }

            return (byte) mask;
        }

        private void RegionUpdated(int x, int y, int width, int height)
        {
            SessionView.Renderer.RegionUpdated(new Rectangle(x, y, width, height));
        }

        private void SendMouseInput(int mask, double x, double y)
        {
            // Input is dropped when no session is running, so events before Connect or after
            // Disconnect do nothing.
            if (session == null || !session.IsRunning)
            {
                return;
            }

            // Widget coordinates are truncated to int and mapped through SessionView.ScaleInput
            // before sending.
            var (scaledX, scaledY) = SessionView.ScaleInput((int)x, (int)y);

            session.SendMouseInput(mask, scaledX, scaledY);
        }

        /// <summary>
        /// Chooses the remote display to show and returns 0 when the server reports none. The
        /// configured mode, or the option default when it is Default, decides. Select uses
        /// SelectDisplayIndex when it is below the display count. AlwaysOnTop keeps
        /// currentDisplayIndex if still valid, takes 0 for a single display, and otherwise asks the
        /// user. Any other mode goes straight to the primary search, and -1 is returned if no
        /// display is primary.
        /// </summary>
        private int SelectDisplay(DisplayInfo2 displays, int currentDisplayIndex)
        {
            int displayIndex = -1;
            var numOfDisplays = displays.numberOfDisplays;
            if (numOfDisplays == 0)
            {
                return 0;
            }

            var selectDisplayMode = session.Configuration.DisplayMode;
            if (selectDisplayMode == VNCSelectDisplayMode.Default)
            {
                selectDisplayMode = OptionService.DefaultVNCSelectDisplayMode;
            }

            switch (selectDisplayMode)
            {
                case VNCSelectDisplayMode.Select:
                    if (session.Configuration.SelectDisplayIndex < numOfDisplays)
                    {
                        displayIndex = session.Configuration.SelectDisplayIndex;
                    }
                    break;
                case VNCSelectDisplayMode.AlwaysOnTop:
                    if (currentDisplayIndex != -1 && currentDisplayIndex < numOfDisplays)
                    {
                        displayIndex = currentDisplayIndex;
                    }
                    else if (numOfDisplays == 1)
                    {
                        displayIndex = 0;
                    }
                    else
                    {
                        var dataTable = GetDataTableDisplayInfos(numOfDisplays, displays.displays);
                        // The picker runs through ThreadManager.Invoke, and its result is written
                        // into displayIndex from inside the lambda.
                        ThreadManager.Invoke(() => { displayIndex = UIService.ShowSelectScreenDisplay(dataTable); }, false);
                    }
                    break;
            }

            // Example: with three displays, Select mode and index 5 leaves -1, so the loop picks
            // the first display flagged IsPrimary.
            if (displayIndex == -1)
            {
                for (var i = 0; i < numOfDisplays; ++i)
                {
                    var isPrimary = displays.displays[i].IsPrimary;
                    if (isPrimary)
                    {
                        displayIndex = i;
                        break;
                    }
                }
            }

            return displayIndex;

        }

        /// <summary>
        /// Applies server clipboard text locally unless sharing is disabled; unlike
        /// ClipboardUpdated, it does not require the session to be running.
        /// </summary>
        private void ServerClipboardChanged(string text)
        {
            if (session == null || session.Configuration.DisableClipboard)
            {
                return;
            }

            this.ignoreClipboardUpdate = true;
            ClipboardManager.SetText(text);
        }
    }
}
