/*
 * Declares the P/Invoke entry points into a native VNC/ARD client library and the callback
 * signatures it calls back through. Every call except SetLogOutputFile takes the opaque context
 * pointer returned by CreateContext. The Set* calls configure that context and register managed
 * callbacks, which VNCSession does before Connect. After connecting, VNCSession repeatedly calls
 * WaitForSingleOjbect and then CheckEventHandles. Each callback receives the same context pointer
 * back, which lets the managed side map the call to its session.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
    internal static class ARDNativeAPI
    {
        /// <summary>
        /// Relative library path shared by every import below; DllImport resolves and loads it on
        /// the first call made through any of them.
        /// </summary>
        public const string LibName = "lib/libDaldevelVnc.so";

        /// <summary>
        /// VNCSession's handler reads a packed DisplayInfo2 from displayInfo2 and returns the
        /// chosen display's displayId, or 0 when no display is chosen.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint DisplayInfo2Callback(IntPtr context, IntPtr updateRect, IntPtr displayInfo2);

        /// <summary>
        /// Reports a changed rectangle; VNCSession forwards the four values unchanged to its
        /// RegionUpdated handler.
        /// </summary>
        public delegate void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height);

        /// <summary>
        /// Delivers a text pointer plus a length. VNCSession registers one handler of this shape
        /// for both ARD clipboard and VNC cut-text events, and truncates the text to length.
        /// </summary>
        public delegate void ServerClipboardCallback(IntPtr context, IntPtr text, int length);

        /// <summary>
        /// Passed as a uint to SetSessionSelectRequestType in ARD mode.
        /// </summary>
        public enum SessionSelectRequestType
        {
            AskToShare = 0,
            Share = 1,
            Virtual = 2
        }

        /// <summary>
        /// Registered only in plain VNC mode; VNCSession's handler re-reads the server size on each
        /// call.
        /// </summary>
        public delegate void VncDisplayChangeCallback(IntPtr context, IntPtr updateRect);

        /// <summary>
        /// The int result goes back to native code; VNCSession returns -1 when there is no session
        /// or no handler.
        /// </summary>
        public delegate int VncVerifyCertificateCallback(IntPtr context, IntPtr data, int size);

        /// <summary>
        /// VNCSession calls this only when a context exists.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_cancel_connection", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Cancel(IntPtr context);

        /// <summary>
        /// VNCSession's update loop ends when this returns a negative value.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_check_event_handles", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CheckEventHandles(IntPtr context);

        /// <summary>
        /// A negative result is treated as a failed connection.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Connect(IntPtr context);

        /// <summary>
        /// The returned pointer identifies the session in every later call and callback; VNCSession
        /// passes the password as a plain string and forceVNC as false.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_context_new", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(string host, int port, string username, string password, bool forceVNC);

        [DllImport(LibName, EntryPoint = "freevnc_disconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Disconnect(IntPtr context);

        /// <summary>
        /// Read after Connect and after resizes; VNCSession sizes its pixel buffer at 4 bytes per
        /// pixel from this and the width.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_server_height", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetServerHeight(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_server_width", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetServerWidth(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_apple_remote_desktop", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsAppleRemoteDesktop(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_request_framebuffer_update", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RequestFramebufferUpdate(IntPtr context, bool incremental);

        [DllImport(LibName, EntryPoint = "freevnc_request_server_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RequestServerClipboard(IntPtr context);

        /// <summary>
        /// The length is supplied by the caller; VNCSession passes the string's char count.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendClipboard(IntPtr context, string text, int length);

        [DllImport(LibName, EntryPoint = "freevnc_send_switch_desktop", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendSwitchDesktop(IntPtr context, ushort x, ushort y);

        [DllImport(LibName, EntryPoint = "freevnc_set_desktop_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDesktopSize(IntPtr context, ushort width, ushort height);

        /// <summary>
        /// VNCSession always passes 0 as keycode and sends only the keysym.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_keyboard_event", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendKeyboardInput(IntPtr context, uint keycode, uint keysym, bool down);

        [DllImport(LibName, EntryPoint = "freevnc_send_mouse_input", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendMouseInput(IntPtr context, byte buttonMask, ushort x, ushort y);

        /// <summary>
        /// VNCSession passes 1 for plain VNC and 2 for ARD.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_connection_mode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetConnectionMode(IntPtr context, byte mode);

        /// <summary>
        /// VNCSession hands over its current MemoryBuffer pointer before every CheckEventHandles
        /// call, while holding that buffer's lock.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_display_buffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDisplayBuffer(IntPtr context, IntPtr buffer);

        /// <summary>
        /// The only import without a context argument.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_log_output", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetLogOutputFile(string path, string name);

        /// <summary>
        /// The delegates registered here must stay referenced on the managed side for as long as
        /// native code may call them.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freenvc_set_on_display_info", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDisplayInfo(IntPtr context, DisplayInfo2Callback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_region_updated", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnRegionUpdated(IntPtr context, RegionUpdatedCallback fn);

        [DllImport(LibName, EntryPoint = "freenvc_set_on_server_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnServerClipboard(IntPtr context, ServerClipboardCallback fn);

        [DllImport(LibName, EntryPoint = "freenvc_set_on_display_change", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVncDisplayChange(IntPtr context, VncDisplayChangeCallback fn);

        [DllImport(LibName, EntryPoint = "freenvc_set_on_verify_certificate", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVncVerifyCertificate(IntPtr context, VncVerifyCertificateCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_proxy_hostname", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetProxyHostname(IntPtr context, string host);

        [DllImport(LibName, EntryPoint = "freevnc_set_quality_mode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetQualityMode(IntPtr context, uint qualityMode);

        [DllImport(LibName, EntryPoint = "freevnc_set_security_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSecurityType(IntPtr context, uint securityType);

        [DllImport(LibName, EntryPoint = "freevnc_set_session_select_request_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSessionSelectRequestType(IntPtr context, uint type);

        [DllImport(LibName, EntryPoint = "freevnc_set_session_visibility", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSessionVisibility(IntPtr context, bool visibility, string message);

        [DllImport(LibName, EntryPoint = "freevnc_set_preferred_encoding", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetVncPreferredEncoding(IntPtr context, uint encoding);

        /// <summary>
        /// VNCSession calls this at the top of each update-loop iteration, before
        /// CheckEventHandles.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_waitforsingleobject", CallingConvention = CallingConvention.Cdecl)]
        public static extern void WaitForSingleOjbect(IntPtr context);

        /// <summary>
        /// Plain-VNC counterpart of SetOnServerClipboard, taking the same callback shape.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_on_server_cut_text", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVncServerServerCutText(IntPtr context, ServerClipboardCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_is_remote_sizing_supported", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsRemoteSizingSupported(IntPtr context);
    }
}
