/*
 * Runs a single VNC or Apple Remote Desktop connection on top of the native library. Connect
 * creates a native context, registers static callbacks and records the session in a static table
 * keyed by that context, so callbacks can find their instance. StartUpdateProcess then starts a
 * thread that waits for native events and processes them while the pixel buffer is locked. The
 * thread reallocates the buffer when the selected display changes size, and unregisters,
 * disconnects and disposes everything when Disconnect clears IsRunning or event handling fails.
 * Input and clipboard methods forward directly to the native context.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using Daldevel.Utils;

namespace Daldevel.NativeSessions
{
    public class VNCSession : IVNCSession
    {
        /// <summary>
        /// Values for SetConnectionMode: ARD (2) when Configuration.IsAppleRemoteDesktop is set,
        /// otherwise plain VNC (1).
        /// </summary>
        private const byte CONNECTION_MODE_ARD = 2;
        private const byte CONNECTION_MODE_VNC = 1;
        /// <summary>
        /// Lets the static callbacks, which receive only the context pointer, find their session;
        /// guarded by SessionsLock because callbacks, Connect and the update thread may touch it
        /// from different threads.
        /// </summary>
        private static readonly Dictionary<IntPtr, VNCSession> SessionsByContext = new Dictionary<IntPtr, VNCSession>();
        private static readonly object SessionsLock = new object();
        /// <summary>
        /// Delegates handed to native code are kept in fields so the garbage collector cannot
        /// reclaim them while native code still holds and calls them.
        /// </summary>
        private ARDNativeAPI.DisplayInfo2Callback displayInfoCallback;
        private ARDNativeAPI.RegionUpdatedCallback regionUpdatedCallback;
        private ARDNativeAPI.VncDisplayChangeCallback vncDisplayChangeCallback;
        private ARDNativeAPI.ServerClipboardCallback serverClipboardCallback;
        private ARDNativeAPI.VncVerifyCertificateCallback verifyCertificateCallback;
        /// <summary>
        /// Last display info received in ARD mode; numberOfDisplays stays 0 until the first
        /// callback.
        /// </summary>
        private DisplayInfo2 displayInfo;
        /// <summary>
        /// Index into displayInfo.displays of the selected display; -1 before any selection or when
        /// the selector returns a negative value.
        /// </summary>
        private int currentScreenIndex = -1;
        /// <summary>
        /// Set by OnDisplayInfoCallback, then read and cleared by UpdateProcess after event
        /// handling.
        /// </summary>
        private bool resolutionChanged;
        public VNCConfiguration Configuration { get; set; }
        public DesktopSizeChanged DesktopSizeChanged { get; set; }
        public int Height { get; private set; }
        public bool IsRunning { get; private set; }
        public IMemoryBuffer MemoryBuffer { get; private set; }
        public int Width { get; private set; }
        public RegionUpdated RegionUpdated { get; set; }
        /// <summary>
        /// Chooses the display in ARD mode; when unset, display 0 is used.
        /// </summary>
        public DisplaySelectionDelegate SelectDisplay { get; set; }
        public ServerClipboardChanged ServerClipboardChanged { get; set; }
        public VerifyCertificate VerifyCertificate { get; set; }

        /// <summary>
        /// Native handle from CreateContext; IntPtr.Zero until Connect runs.
        /// </summary>
        private IntPtr Context
        {
            get;
            set;
        }

        public void Cancel()
        {
            if (Context == IntPtr.Zero)
                return;
            ARDNativeAPI.Cancel(Context);
        }

        public int Connect()
        {
            Context = ARDNativeAPI.CreateContext(Configuration.Host, Configuration.Port, Configuration.Username, StringUtils.FromSecureString(Configuration.Password), false);

            // Stored before registration so each delegate lives as long as this session.
            regionUpdatedCallback = OnRegionUpdated;
            serverClipboardCallback = ServerClipboardCallback;
            verifyCertificateCallback = VerifyCertificateCallback;

            ARDNativeAPI.SetOnRegionUpdated(Context, regionUpdatedCallback);
            ARDNativeAPI.SetSecurityType(Context, Configuration.AuthenticationType);
            ARDNativeAPI.SetVncPreferredEncoding(Context, (uint)Configuration.Encoding);
            if (!string.IsNullOrEmpty(Configuration.ProxyHostName))
                ARDNativeAPI.SetProxyHostname(Context, Configuration.ProxyHostName);
            // ARD mode wires display selection, quality, the ARD clipboard and session selection;
            // plain VNC wires resize, cut text and certificate verification instead.
            if (Configuration.IsAppleRemoteDesktop)
            {
                displayInfoCallback = OnDisplayInfoCallback;
                ARDNativeAPI.SetConnectionMode(Context, CONNECTION_MODE_ARD);
                ARDNativeAPI.SetQualityMode(Context, Configuration.Quality);
                ARDNativeAPI.SetOnDisplayInfo(Context, displayInfoCallback);
                ARDNativeAPI.SetOnServerClipboard(Context, serverClipboardCallback);
                ARDNativeAPI.SetSessionSelectRequestType(Context, (uint)Configuration.SessionSelectRequestType);
            }
            else
            {
                vncDisplayChangeCallback = VncDisplayChangeCallback;
                ARDNativeAPI.SetConnectionMode(Context, CONNECTION_MODE_VNC);
                ARDNativeAPI.SetOnVncDisplayChange(Context, vncDisplayChangeCallback);
                ARDNativeAPI.SetOnVncServerServerCutText(Context, serverClipboardCallback);
                ARDNativeAPI.SetOnVncVerifyCertificate(Context, verifyCertificateCallback);
            }

            // Registered before the native connect so that any callback arriving during it can
            // already be mapped to this session.
            lock (SessionsLock)
                SessionsByContext.Add(Context, this);
            if (ARDNativeAPI.Connect(Context) < 0)
            {
                // On failure the entry is removed and the native context disconnected before
                // returning -1.
                lock (SessionsLock)
                    SessionsByContext.Remove(Context);
                ARDNativeAPI.Disconnect(Context);
                return -1;
            }

            Width = (int)ARDNativeAPI.GetServerWidth(Context);
            Height = (int)ARDNativeAPI.GetServerHeight(Context);
            // Four bytes per pixel, e.g. 1920x1080 gives 8,294,400 bytes. Native code receives
            // this buffer only in the update loop, through SetDisplayBuffer.
            MemoryBuffer = UnmanagedMemoryBuffer.NewInstance((Width * Height) * 4);
            return 0;
        }

        public void Disconnect()
        {
            // Handlers are cleared first, so no further events reach the caller even when the
            // session never started running.
            RegionUpdated = null;
            DesktopSizeChanged = null;
            ServerClipboardChanged = null;
            if (!IsRunning)
                return;

            // The update loop checks IsRunning only after WaitForSingleOjbect returns; once it
            // exits, it unregisters the session, disconnects natively and disposes the buffer.
            IsRunning = false;
            if (Context == IntPtr.Zero)
                return;
            ARDNativeAPI.RequestFramebufferUpdate(Context, false);
        }

        public void StartUpdateProcess()
        {
            // Set before the thread starts so the loop condition holds on its first check; the new
            // thread is a foreground thread, so it keeps the process alive until the loop ends.
            IsRunning = true;
            var thread = new Thread(UpdateProcess)
            {
                Priority = ThreadPriority.Highest
            };
            thread.Start(Context);
        }

        public void SendClipboard(string text)
        {
            if (text == null)
                return;

            // The length sent is the string's char count.
            ARDNativeAPI.SendClipboard(Context, text, text.Length);
        }

        public void SendKeyboardInput(uint keysym, bool down)
        {
            if (Configuration.ViewOnly)
                return;

            // View-only sessions drop keyboard and mouse input; only the keysym is sent, with
            // keycode 0.
            ARDNativeAPI.SendKeyboardInput(Context, 0, keysym, down);
        }

        public void SendMouseInput(int mask, int x, int y)
        {
            if (Configuration.ViewOnly)
                return;

            // The casts keep only the low bits, so mask must be 0–255 and coordinates 0–65535 to
            // arrive unchanged; for example, x = -1 is sent as 65535.
            ARDNativeAPI.SendMouseInput(Context, (byte)mask, (ushort)x, (ushort)y);
        }

        /// <summary>
        /// Static so it can be handed to native code; it finds the session through the context
        /// pointer and returns 0 when none is registered.
        /// </summary>
        private static uint OnDisplayInfoCallback(IntPtr context, IntPtr updateRect, IntPtr displayInfo2)
        {
            var session = FindSession(context);
            if (session == null)
                return 0;

            var info = (DisplayInfo2)Marshal.PtrToStructure(displayInfo2, typeof(DisplayInfo2));
            // Without a SelectDisplay handler, display 0 is chosen; the returned index addresses
            // the 25-entry displays array directly.
            int index = session.SelectDisplay?.Invoke(info, session.currentScreenIndex) ?? 0;
            if (index > -1)
            {
                // When no display info has been received or no display is selected yet, the old
                // size is taken as 0x0, so the first selection always flags a change.
                int oldScreenWidth = session.displayInfo.numberOfDisplays == 0 || session.currentScreenIndex < 0 ? 0 : session.displayInfo.displays[session.currentScreenIndex].Width;
                int oldScreenHeight = session.displayInfo.numberOfDisplays == 0 || session.currentScreenIndex < 0 ? 0 : session.displayInfo.displays[session.currentScreenIndex].Height;

                Display2 screen = info.displays[index];
                // Example: the previous display was 1440x900 and the newly selected one is
                // 2560x1440, so the flag is set; selecting a display of the same size leaves it
                // unchanged.
                if (oldScreenWidth != screen.Width || oldScreenHeight != screen.Height)
                    session.resolutionChanged = true;
            }
            // Stored even when index is negative, so the next callback compares against no
            // selection.
            session.displayInfo = info;
            session.currentScreenIndex = index;
            return index > -1 ? info.displays[index].displayId : 0;
        }

        private static void OnRegionUpdated(IntPtr context, int x, int y, int width, int height)
        {
            var session = FindSession(context);
            if (session == null)
                return;
            // Exceptions from the handler propagate back into the native call.
            session.RegionUpdated?.Invoke(x, y, width, height);
        }

        private static VNCSession FindSession(IntPtr context)
        {
            // Lookups take the same lock as every add and remove on the table.
            lock (SessionsLock)
            {
                VNCSession session;
                return SessionsByContext.TryGetValue(context, out session) ? session : null;
            }
        }

        private static void ServerClipboardCallback(IntPtr context, IntPtr ptr, int length)
        {
            var session = FindSession(context);
            if (session == null)
                return;
            // With the clipboard disabled in configuration, server text is dropped.
            if (session.Configuration.DisableClipboard)
                return;
            try
            {
                // Reads up to the first null terminator; the length argument only shortens the
                // result.
                string text = Marshal.PtrToStringAuto(ptr);
                if (text == null)
                    return;
                // Example: text "hello world" with length 5 gives "hello"; a length above 11 keeps
                // all of it. A negative length makes Substring throw, which the catch swallows, so
                // nothing is delivered.
                string correctLengthText = text.Substring(0, text.Length > length ? length : text.Length);
                session.ServerClipboardChanged?.Invoke(correctLengthText);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private static int VerifyCertificateCallback(IntPtr context, IntPtr data, int size)
        {
            var session = FindSession(context);
            if (session == null)
                return -1;
            return session.VerifyCertificate?.Invoke(data, size) ?? -1;
        }

        /// <summary>
        /// Plain-VNC resize: the size is read again from native code and a fresh buffer is
        /// allocated. Native code only writes into the new buffer after the next SetDisplayBuffer
        /// call in the update loop.
        /// </summary>
        private static void VncDisplayChangeCallback(IntPtr context, IntPtr updateRect)
        {
            var session = FindSession(context);
            if (session == null)
                return;

            session.Width = (int) ARDNativeAPI.GetServerWidth(session.Context);
            session.Height = (int) ARDNativeAPI.GetServerHeight(session.Context);

            session.MemoryBuffer = UnmanagedMemoryBuffer.NewInstance((session.Width * session.Height) * 4);

            session.DesktopSizeChanged?.Invoke(session.Width, session.Height);
        }

        /// <summary>
        /// Called on every loop iteration, so a buffer reallocated after a resize reaches native
        /// code before the next event pass.
        /// </summary>
        private void SetDisplayBuffer()
        {
            ARDNativeAPI.SetDisplayBuffer(Context, MemoryBuffer.Handle);
        }

        private void UpdateProcess(object param)
        {
            // The context comes in as the thread parameter, and the session is looked up from the
            // table.
            var context = (IntPtr)param;
            VNCSession session;
            lock (SessionsLock)
            {
                if (SessionsByContext == null || SessionsByContext.Count <= 0)
                    return;
                session = SessionsByContext[context];
            }
            while (session.IsRunning)
            {
                ARDNativeAPI.WaitForSingleOjbect(session.Context);
                int res;
                // The buffer's lock is held while native events run and may write pixels, so other
                // code that locks MemoryBuffer.Lock waits until the pass is done.
                lock (session.MemoryBuffer.Lock)
                {
                    session.SetDisplayBuffer();
                    res = ARDNativeAPI.CheckEventHandles(session.Context);
                }

                if (res < 0)
                {
                    break;
                }
                // Handled after the lock is released; the lock was taken on the old buffer object,
                // so replacing MemoryBuffer here does not affect it.
                if (session.resolutionChanged)
                {
                    session.resolutionChanged = false;

                    session.Width = (int) ARDNativeAPI.GetServerWidth(session.Context);
                    session.Height = (int) ARDNativeAPI.GetServerHeight(session.Context);

                    session.MemoryBuffer = UnmanagedMemoryBuffer.NewInstance((session.Width * session.Height) * 4);

                    session.DesktopSizeChanged?.Invoke(session.Width, session.Height);
                }
            }
            // Teardown runs whether the loop ended through Disconnect or because event handling
            // failed.
            lock (SessionsLock)
            {
                if (SessionsByContext.ContainsKey(Context))
                    SessionsByContext.Remove(Context);
            }
            try
            {
                // Exceptions from the native disconnect are swallowed so the buffer below is still
                // disposed.
                ARDNativeAPI.Disconnect(session.Context);
            }
            catch
            {
                // ignored
            }
            session.MemoryBuffer?.Dispose();
        }
    }
}
