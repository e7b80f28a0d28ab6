/*
 * Hosts a Wayk sharee session in a GTK event box. Setup creates the SessionView and its Cairo
 * renderer and asks for a password when the settings have none. It then builds a WaykSharee around
 * the settings and renderer and initializes it. Connect and Start follow, and Stop and
 * Uninitialize close the session down. Held mouse buttons live in currentMouseFlags and held keys,
 * by hardware keycode, in keysPressed, so they can be released when focus leaves; focus changes
 * also enter and leave the sharee's clipboard channel. Static NowDen handlers supply access tokens
 * from the current data source or from stored credentials.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Renderers;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using Daldevel.WaykDen.Credentials;
using Gdk;
using System;
using System.Collections.Generic;
using Client.Views.Controls.WaykNow;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Pango;
using DisplayStyle = Client.Enums.DisplayStyle;
using Key = Gdk.Key;

namespace Client.Views.Controls.Sessions
{
    public class WaykControl : Gtk.EventBox
    {
        /// <summary>
        /// Null until Setup; most members call it directly, so they expect Setup to have run first.
        /// </summary>
        public WaykSharee WaykSharee;

        /// <summary>
        /// Hardware keycodes sent as down and not yet released; OnFocusOutEvent releases them all
        /// at once.
        /// </summary>
        private readonly List<ushort> keysPressed = new List<ushort>();

        public WaykControl()
        {
            // Key press and release masks are requested as well as scroll and motion.
            AddEvents((int)Gdk.EventMask.ScrollMask | (int)Gdk.EventMask.PointerMotionMask |
                      (int)Gdk.EventMask.KeyPressMask | (int)Gdk.EventMask.KeyReleaseMask);

            CanFocus = true;

            // Each constructed control adds these handlers to the static NowDen events again.
            Daldevel.Wayk.Net.NowDen.OnStateChange += NowDen_OnStateChange;
            Daldevel.Wayk.Net.NowDen.OnGetAccessToken += NowDen_OnGetAccessToken;
        }
        
        public DisplayStyle DisplayStyle { get; private set; }
        
        public SessionView SessionView { get; private set; }

        private IRenderer Renderer { get; set; }
        
        /// <summary>
        /// Guards Uninitialize so the sharee is uninitialized at most once per control.
        /// </summary>
        private bool Uninitialized { get; set; }

        public WaykShareeSettings Settings => this.WaykSharee.Settings;

        public float ZoomScale
        {
            get => Renderer.Zoom;
            set => Renderer.Zoom = value;
        }

        private bool autoScale;
        /// <summary>
        /// Switches the view between scaled and normal style. When turned on, it also asks the
        /// renderer widget for the control's current allocated size.
        /// </summary>
        public bool AutoScale
        {
            get => this.autoScale;
            set
            {
                this.SessionView?.SwitchDisplayStyle(value ? DisplayStyle.Scale : DisplayStyle.Normal);

                if (value)
                {
                    ((Gtk.Widget)Renderer)?.SetSizeRequest(AllocatedWidth, AllocatedHeight);
                }

                this.autoScale = value;
            }
        }

        /// <summary>
        /// With AutoScale the renderer is refitted to the allocation; otherwise the zoom goes back
        /// to 1.
        /// </summary>
        public void ResetSessionViewSize()
        {
            if (this.AutoScale)
            {
                ((Gtk.Widget)Renderer)?.SetSizeRequest(AllocatedWidth, AllocatedHeight);
            }
            else
            {
                this.ZoomScale = 1;
            }
        }

        /// <summary>
        /// The renderer must exist before WaykSharee is built and given it. Cancelling the prompt
        /// returns Result(false) with no error and leaves WaykSharee null; an entered password is
        /// written back into settings.
        /// </summary>
        public Result Setup(WaykShareeSettings settings, bool scaled)
        {
            DisplayStyle = scaled ? DisplayStyle.Scale : DisplayStyle.Normal;

            SessionView = new SessionView(Enums.RendererType.Cairo, DisplayStyle);
            Renderer = SessionView.Renderer;

            if (string.IsNullOrEmpty(settings.Password))
            {
                var form = new WaykPasswordPromptWindow();
                if (form.Run() == (int)Gtk.ResponseType.Cancel)
                {
                    return new Result(false);		 
                }
                
                settings.Password = form.Password;
            }

            this.WaykSharee = new WaykSharee(settings);
            this.WaykSharee.SetRenderer(Renderer);

            return this.WaykSharee.Initialize();
        }

        public void Detach()
        {
            this.SessionView.SetSize(-1, -1);
            this.SessionView.SwitchDisplayStyle(DisplayStyle.Scale);
        }

        public Pixbuf GetThumbnail(int width, int height)
        {
            return this.SessionView.Renderer.GetThumbnail(width, height);
        }

        protected override void OnShown()
        {
            base.OnShown();
            
            Add(SessionView);
            ShowAll();
        }

        public Result Connect()
        {
            return this.WaykSharee.Connect();
        }

        public void Start()
        {
            this.WaykSharee.Start();
        }

        /// <summary>
        /// The set of Wayk buttons currently held. Presses OR a button in, releases clear it, and
        /// every mouse message carries the whole set.
        /// </summary>
        private WaykMouseButtons currentMouseFlags;

        protected override bool OnScrollEvent(EventScroll evnt)
        {
            return this.WaykSharee.SendMouseScroll(this.currentMouseFlags, evnt.Direction);
        }

        protected override bool OnButtonPressEvent(EventButton evnt)
        {
            if (!HasFocus)
            {
                HasFocus = true;
            }

            this.currentMouseFlags |= WaykHelper.GetWaykMouseButton((GtkMouseButtons)evnt.Button);

            return this.WaykSharee.SendMouseInput(this.currentMouseFlags, (int)evnt.X, (int)evnt.Y);
        }

        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            // The flags are cleared through byte arithmetic, and SendMouseUp then reports the
            // buttons still held.
            this.currentMouseFlags = (WaykMouseButtons)((byte)this.currentMouseFlags & ~(byte)WaykHelper.GetWaykMouseButton((GtkMouseButtons)evnt.Button));

            return this.WaykSharee.SendMouseUp(this.currentMouseFlags, (int)evnt.X, (int)evnt.Y);
        }

        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            if (!IsFocus)
                GrabFocus();
            
            return this.WaykSharee.SendMouseInput(this.currentMouseFlags, (int)evnt.X, (int)evnt.Y);
        }

        /// <summary>
        /// The hardware keycode is forwarded rather than the keyval, and is recorded before sending
        /// so a later focus loss can release it.
        /// </summary>
        protected override bool OnKeyPressEvent(EventKey evnt)
        {
            this.keysPressed.Add(evnt.HardwareKeycode);

            return this.WaykSharee.SendKeyInput(evnt.HardwareKeycode, true);
        }

        /// <summary>
        /// Only one recorded occurrence is removed per release.
        /// </summary>
        protected override bool OnKeyReleaseEvent(EventKey evnt)
        {
            if (this.keysPressed.Contains(evnt.HardwareKeycode))
            {
                this.keysPressed.Remove(evnt.HardwareKeycode);
            }

            return this.WaykSharee.SendKeyInput(evnt.HardwareKeycode, false);
        }

        public void Stop()
        {
            this.WaykSharee.Close();
        }
        
        public void Uninitialize()
        {
            if (Uninitialized)
                return;
            
            Uninitialized = true;

            this.WaykSharee.Uninitialize();
        }

        public nint SendFile(string fileName)
        {
            return this.WaykSharee.SendFile(fileName);
        }

        /// <summary>
        /// Gaining focus enters the sharee's clipboard channel; OnFocusOutEvent leaves it again.
        /// </summary>
        protected override bool OnFocusInEvent(EventFocus evnt)
        {
            this.WaykSharee.ClipboardChannel_Enter();
            
            return true;
        }

        /// <summary>
        /// Also releases every key still recorded, so none stays down remotely; returning false
        /// lets GTK continue its default handling.
        /// </summary>
        protected override bool OnFocusOutEvent(EventFocus evnt)
        {
            this.WaykSharee.ClipboardChannel_Leave();

            foreach (var key in this.keysPressed)
            {
                this.WaykSharee.SendKeyInput(key, false);
            }

            this.keysPressed.Clear();

            return false;
        }
        
        /// <summary>
        /// When the active data source is a Wayk data source whose ID equals authContextId, its web
        /// credential is used. Otherwise a GUID authContextId is looked up in WaykDenManager. The
        /// result is null when neither finds a credential or the ID is not a GUID.
        /// </summary>
        private static string NowDen_OnGetAccessToken(string url, string authContextId)
        {
            Credential credential = null;

            if (ConnectionManager.DataSource is WaykConnectionDataSource && ConnectionManager.DataSourceID == authContextId)
            {
                credential = (ConnectionManager.DataSource as WaykConnectionDataSource)?.WebAuthentication.Credential;
            }
            else if (Guid.TryParse(authContextId, out var guid))
            {
                credential = WaykDenManager.GetCredential(guid);
            }

            return credential?.GetAccessToken();
        }

        /// <summary>
        /// State changes are received but not acted on.
        /// </summary>
        private static void NowDen_OnStateChange(string url, NowDenState state)
        {

        }
    }
}
