/*
 * Binds a native RDP client library through P/Invoke and declares the managed types its callers
 * use around it. The static NativeRDP class holds Cdecl delegate types for callbacks the library
 * raises and extern imports for what it exposes. CreateInstance returns the handle that every
 * other import takes, except the shared-buffer pair, GetErrorInfoString, the two key-code lookups
 * and SetLogOutputFile; FreeInstance takes it back. The top-level delegates match the native
 * callback shapes with the leading context pointer dropped, for handlers that do not deal with it.
 * PixelFormat is a byte-exact struct for native memory, and RDPCursor pairs a native cursor
 * pointer with a Gdk cursor and a buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Gdk;

namespace Daldevel.NativeSessions
{
	/// <summary>
	/// Matches AuthenticateCallback without the context pointer; the ref parameters let a handler
	/// replace the credentials in place and answer with a bool.
	/// </summary>
	public delegate bool OnAuthentication(ref string username, ref string password, ref string domain);

	/// <summary>
	/// Same parameters as NewCursorCallback without the context: cursor id, raw pixel pointer,
	/// position, size and hotspot.
	/// </summary>
	public delegate void OnNewCursor(uint id, IntPtr data, int x, int y, int w, int h, int hotX, int hotY);

	/// <summary>
	/// Returns IntPtr as FreeCursorCallback does, so a handler can hand a pointer back to the
	/// native side for the freed id.
	/// </summary>
	public delegate IntPtr OnFreeCursor(uint id);

	public delegate void OnSetCursor(uint id);

	public delegate void OnDefaultCursor();

	/// <summary>
	/// Same rectangle arguments as RegionUpdatedCallback, minus the context.
	/// </summary>
	public delegate void RegionUpdated(int x, int y, int width, int height);

	/// <summary>
	/// Takes a managed string, while the native ClipboardUpdateCallback delivers a pointer and a
	/// length, so the bytes must be converted to text before this is raised.
	/// </summary>
	public delegate void ServerClipboardChanged(string text);

	public delegate void OnDisconnectionCompleted();

	/// <summary>
	/// Takes only a raw block and its size and returns an int, a narrower shape than
	/// VerifyX509CertificateCallback, which also passes hostname, port and flags.
	/// </summary>
	public delegate int VerifyCertificate(IntPtr data, int size);

	/// <summary>
	/// Pack = 1 removes all alignment gaps: the four single bytes sit at offsets 0 to 3, the three
	/// ushort maxima at 4, 6 and 8, the shifts at 10 to 12 and the padding at 13 to 15, for 16
	/// bytes in all.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PixelFormat
	{
		public byte bitsPerPixel;
		public byte depth;
		public byte bigEndian;
		public byte trueColor;
		public ushort redMax;
		public ushort greenMax;
		public ushort blueMax;
		public byte redShift;
		public byte greenShift;
		public byte blueShift;
		/// <summary>
		/// ByValArray with SizeConst 3 marshals padding inline as exactly three bytes rather than
		/// as a pointer, which is what keeps the unmanaged size at 16.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public byte[] padding;
	}

	/// <summary>
	/// Unmanaged fields sit beside managed references here, so the struct is not meant for
	/// marshaling and is kept on the managed side only.
	/// </summary>
	public struct RDPCursor
	{
		public IntPtr data;
		public Gdk.Cursor cursor;
		public IMemoryBuffer buffer;
	}

	public enum SessionSelectRequestType
	{
		AskToShare,
		Share,
		Virtual
	}

	public static class NativeRDP
	{
		/// <summary>
		/// The name carries no extension, so the runtime's library probing supplies the
		/// platform-specific suffix when it resolves the import.
		/// </summary>
		public const string LibName = "lib/libDaldevelRDP";

		#region Delegates

		/// <summary>
		/// A delegate passed to native code is kept alive by the marshaler only for the duration of
		/// that call, so any instance handed to a SetOn registration must be held in a field for as
		/// long as the library may call it, or the garbage collector can reclaim it and leave a
		/// dangling function pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void NewCursorCallback(IntPtr context, uint id, IntPtr data, int x, int y, int w, int h, int hotX, int hotY);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FreeCursorCallback(IntPtr context, uint id);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void SetCursorCallback(IntPtr context, uint id);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void DefaultCursorCallback(IntPtr context);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr DesktopSizeChangedCallback(IntPtr context, int width, int height);

		/// <summary>
		/// The ref strings come in from the native side and are written back after the handler
		/// returns, so edits to username, password or domain reach the library.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool AuthenticateCallback(IntPtr context, ref string username, ref string password, ref string domain);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void ErrorCallback(IntPtr context, int code);

		/// <summary>
		/// The bool return is marshaled as a 4-byte integer by default, so the native side must
		/// read it as an int-sized boolean.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool VerifyCertificateCallback(IntPtr context, string subject, string issuer, string fingerprint);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int VerifyX509CertificateCallback(IntPtr context, IntPtr data, int length, string hostname, int port, uint flags);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void ChannelReceivedDataCallback(IntPtr context, string channelName, IntPtr buffer, uint size);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void ClipboardUpdateCallback(IntPtr context, IntPtr buffer, int length);

		#endregion

		#region Import

		/// <summary>
		/// All channel names travel in one string, so any separator between them must match what
		/// the native side splits on.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_create_virtual_channels")]
		public static extern int CreateVirtualChannels(IntPtr instance, string channelNames);

		/// <summary>
		/// Takes the instance and a raw buffer pointer and returns an int status whose meaning is
		/// set by the native side.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_check_event_handles")]
		public static extern int CheckEventHandles(IntPtr instance, IntPtr buffer);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_connect")]
		public static extern int Connect(IntPtr instance);

		/// <summary>
		/// The returned handle is the only way to reach the session; it is passed to every
		/// instance-taking import and given back through FreeInstance.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_new")]
		public static extern IntPtr CreateInstance();

		/// <summary>
		/// Buffers are identified by name: DestroySharedBuffer takes the same name rather than the
		/// pointer CreateSharedBuffer returned.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_create_shared_buffer")]
		public static extern IntPtr CreateSharedBuffer(string name, int size);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_destroy_shared_buffer")]
		public static extern void DestroySharedBuffer(string name);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_disconnect")]
		public static extern void Disconnect(IntPtr instance);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_free")]
		public static extern void FreeInstance(IntPtr instance);

		/// <summary>
		/// Returned as IntPtr rather than string so the marshaler does not try to free the native
		/// text; the caller converts it with a Marshal.PtrToString method.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_get_error_info_string")]
		public static extern IntPtr GetErrorInfoString(int code);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_get_last_error")]
		public static extern int GetLastError(IntPtr instance);

		/// <summary>
		/// The two lookups need no instance, and their uint types chain: a value from
		/// GetVKFromKeyCode can be passed as the keycode here, and the result matches
		/// SendScanCode's scancode parameter.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_get_scancode_from_vk")]
		public static extern uint GetScanCodeFromVK(uint keycode, uint keyboardType);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_get_vk_from_keycode")]
		public static extern uint GetVKFromKeyCode(uint keycode, uint flags);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_redirect_drive")]
		public static extern void RedirectDrive(IntPtr instance, string name, string path);

		/// <summary>
		/// The length is passed separately from the string, so it must agree with the text the
		/// native side will read.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_clipboard_data")]
		public static extern void SendClipboard(IntPtr instance, string text, int length);

		/// <summary>
		/// The flags are passed straight through as an int, so their bit values are set by the
		/// native library.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_cursor_event")]
		public static extern void SendCursorEvent(IntPtr instance, int x, int y, int flags);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_input")]
		public static extern void SendKeyEvent(IntPtr instance, int keycode, bool down);

		/// <summary>
		/// Flags come first here, unlike SendKeyEvent and SendVirtualKeyCode, which take the key
		/// first and a down bool.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_scancode")]
		public static extern void SendScanCode(IntPtr instance, int flags, uint scancode);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_unicode")]
		public static extern void SendUnicode(IntPtr instance, int unicode);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_vkcode")]
		public static extern void SendVirtualKeyCode(IntPtr instance, int keycode, bool down);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_alternate_shell")]
		public static extern void SetAlternateShell(IntPtr instance, string shell);

		/// <summary>
		/// Width, height, colour depth and port are unsigned, so negative managed values must be
		/// rejected before this call rather than wrapping to large numbers.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_connection_info")]
		public static extern bool SetConnectionInfo(IntPtr instance, string hostname, string username, string password, string domain, uint width, uint height, uint color_depth, uint port, int codecLevel);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_security_info")]
		public static extern bool SetSecurityInfo(IntPtr instance, bool useTLS, bool useNLA);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_console_mode")]
		public static extern bool SetConsoleMode(IntPtr instance, bool useConsoleMode, bool useRestrictedAdminMode);

		/// <summary>
		/// The bool return marshals as a 4-byte integer, like every other bool-returning setter
		/// here.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_gateway_settings")]
		public static extern bool SetGatewaySettings(IntPtr instance, string hostname, uint port, string username, string password, string domain, bool bypassLocal);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_hyperv_info")]
		public static extern bool SetHyperVInfo(IntPtr instance, string pcb);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_keyboard_layout")]
		public static extern bool SetKeyboardLayout(IntPtr instance, int layoutID);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_load_balance_info")]
		public static extern bool SetLoadBalanceInfo(IntPtr instance, string info);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_log_output")]
		public static extern void SetLogOutputFile(string path, string name);

		/// <summary>
		/// The callback is stored by the native side past this call, so the delegate passed here
		/// must stay referenced, as noted on the delegate types.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_authenticate")]
		public static extern void SetOnAuthenticate(IntPtr instance, AuthenticateCallback fn);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_channel_set_on_received_data")]
		public static extern uint SetOnChannelReceivedData(IntPtr instance, ChannelReceivedDataCallback callback);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_clipboard_update")]
		public static extern void SetOnClipboardUpdate(IntPtr instance, ClipboardUpdateCallback fn);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_cursor_notifications")]
		public static extern void SetOnCursorNotifications(IntPtr instance, NewCursorCallback newCursor, FreeCursorCallback freeCursor, SetCursorCallback setCursor, DefaultCursorCallback defaultCursor);

		/// <summary>
		/// Takes a raw pointer of the same type CreateSharedBuffer returns.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_initial_buffer")]
		public static extern void SetInitialBuffer(IntPtr instance, IntPtr buffer);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_error")]
		public static extern void SetOnError(IntPtr instance, ErrorCallback fn);

		/// <summary>
		/// Reuses AuthenticateCallback, so one delegate shape serves both session and gateway
		/// credentials.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_gateway_authenticate")]
		public static extern void SetOnGatewayAuthenticate(IntPtr instance, AuthenticateCallback fn);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_on_region_updated")]
		public static extern void SetOnRegionUpdated(IntPtr instance, RegionUpdatedCallback callback);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_on_desktop_size_changed")]
		public static extern void SetOnDesktopSizeChanged(IntPtr instance, DesktopSizeChangedCallback callback);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_verify_certificate")]
		public static extern void SetOnVerifyCertificate(IntPtr instance, VerifyCertificateCallback fn);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_verify_x509_certificate")]
		public static extern void SetOnVerifyX509Certificate(IntPtr instance, VerifyX509CertificateCallback fn);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_data_directory")]
		public static extern void SetPaths(IntPtr instance, string home);

		/// <summary>
		/// The seven bools are positional and map to the native parameters only by order, so their
		/// sequence must match the export exactly.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_performance_flags")]
		public static extern bool SetPerformanceFlags(IntPtr instance, bool disableWallpaper, bool allowFontSmoothing, bool allowDesktopComposition, bool bitmapCacheEnabled, bool disableFullWindowDrag, bool disableMenuAnims, bool disableThemes);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_all_drives")]
		public static extern void SetRedirectAllDrives(IntPtr instance, bool redirect);

		/// <summary>
		/// Audio redirection is an int mode while capture is a bool, so the audio argument can
		/// carry more than on or off.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_audio")]
		public static extern bool SetRedirectAudio(IntPtr instance, int redirectAudio, bool redirectCapture);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_clipboard")]
		public static extern bool SetRedirectClipboard(IntPtr instance, bool redirectClipboard);

		/// <summary>
		/// These three redirect setters return int where most other setters return bool, so callers
		/// cannot test their results the same way.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_home_drive")]
		public static extern int SetRedirectHomeDrive(IntPtr instance, bool redirect);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_printers")]
		public static extern int SetRedirectPrinters(IntPtr instance, bool redirect);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_smartcards")]
		public static extern int SetRedirectSmartCards(IntPtr instance, bool redirect);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_scale_factor")]
		public static extern bool SetScaleFactor(IntPtr instance, uint desktopScaleFactor, uint deviceScaleFactor);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_shell_working_directory")]
		public static extern void SetShellWorkingDirectory(IntPtr instance, string directory);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_smart_sizing")]
		public static extern bool SetSmartSizing(IntPtr instance, bool smartSizing);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_shall_disconnect")]
		public static extern bool ShallDisconnect(IntPtr instance);

		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_sync_toggle_keys")]
		public static extern void SyncToggleKeys(IntPtr instance);

		/// <summary>
		/// The message is marshaled as a BSTR, a length-prefixed UTF-16 string, unlike the channel
		/// name, which uses default string marshaling; size is passed alongside it separately.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_channel_write")]
		public static extern uint VirtualChannelWrite(IntPtr instance, string channelName, [MarshalAs(UnmanagedType.BStr)] string message, int size);

		/// <summary>
		/// Takes only the instance and returns an int, leaving the wait's outcome codes to the
		/// native side.
		/// </summary>
		[DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_waitforsingleobject")]
		public static extern int WaitForSingleObject(IntPtr instance);

		#endregion

	}

}
