/*
 * Wraps one native RDP instance. Connect allocates a frame buffer, creates the instance, registers
 * it in a static map, pushes configuration and callbacks, then connects. StartUpdateProcess must
 * follow a successful Connect: its thread pumps native events until Disconnect clears IsRunning or
 * the native side fails, then frees the instance and buffer and raises OnDisconnectionCompleted.
 * Native callbacks arrive as static methods keyed by the instance pointer and are forwarded to
 * that session's handler properties, while the Send methods forward input only while the loop runs
 * and the instance is live.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

using static Daldevel.NativeSessions.NativeRDP;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.NativeSessions
{
	public class RDPSession: IRDPSession
	{
		/// <summary>
		/// Maps each native instance pointer to its session so the static callbacks can find the
		/// right object. Connect adds an entry, and it is removed when the connect fails or when
		/// UpdateProcess ends; the map is shared by every session.
		/// </summary>
		static readonly Dictionary<IntPtr, RDPSession> SessionsByInstance = new Dictionary<IntPtr, RDPSession>();
		/// <summary>
		/// Keys that are always sent as scan codes, even when SendUnicode is on;
		/// BuildUnicodeExcludeList fills it on each Connect.
		/// </summary>
		readonly HashSet<Gdk.Key> ExcludedUnicodeKeys = new HashSet<Gdk.Key>();
		/// <summary>
		/// The delegates handed to native code are held in these fields so they stay reachable
		/// while the native instance may still call them. A delegate referenced only from the
		/// native side could be garbage collected.
		/// </summary>
		RegionUpdatedCallback regionUpdatedCallback;
		AuthenticateCallback authenticateCallback;
		DesktopSizeChangedCallback desktopSizeChangedCallback;
		VerifyX509CertificateCallback verifyX509CertificateCallback;
		NewCursorCallback newCursorCallback;
		FreeCursorCallback freeCursorCallback;
		SetCursorCallback setCursorCallback;
		DefaultCursorCallback defaultCursorCallback;
		ClipboardUpdateCallback clipboardUpdateCallback;
		ErrorCallback errorCallback;
		int width;
		int height;

		public RDPConfiguration Configuration { get; set; }
		IntPtr Instance { get; set; }

		/// <summary>
		/// Used only when IPCContainer is true, as the identifier passed to
		/// SharedMemoryBuffer.NewInstanceCreate.
		/// </summary>
		public string IPCContainderID { get; set; }
		public bool IPCContainer { get; set; }
		public IMemoryBuffer MemoryBuffer { get; private set; }
		public OnAuthentication OnAuthentication { get; set; }
		public OnDisconnectionCompleted OnDisconnectionCompleted { get; set; }
		public OnNewCursor OnNewCursor { get; set; }
		public OnFreeCursor OnFreeCursor { get; set; }
		public OnSetCursor OnSetCursor { get; set; }
		public OnDefaultCursor OnDefaultCursor { get; set; }
		public RegionUpdated OnRegionUpdated { get; set; }
		public DesktopSizeChanged OnDesktopSizeChanged { get; set; }
		public ServerClipboardChanged ServerClipboardChanged { get; set; }
		public ErrorCodeReceived ErrorCodeReceived { get; set; }

		public int Height { get => height; set => height = value; }
		/// <summary>
		/// Odd widths are rounded up to even: 1025 becomes 1026 and 1024 stays 1024. The buffer
		/// size and the width sent to the server both use the rounded value.
		/// </summary>
		public int Width { get => width; set => width = value + value % 2; }

		/// <summary>
		/// Set by StartUpdateProcess and cleared by Disconnect; the update loop and every Send
		/// method check it.
		/// </summary>
		public bool IsRunning { get; private set; }

		public RDPConnectionResult Connect()
		{
			BuildUnicodeExcludeList();

			// The size is Width * Height * 4 bytes, so 1366x768 gives 4,196,352. IPCContainer
			// chooses a shared buffer over unmanaged memory.
			MemoryBuffer = this.IPCContainer ? SharedMemoryBuffer.NewInstanceCreate(this.IPCContainderID, Width * Height * 4) : UnmanagedMemoryBuffer.NewInstance(Width * Height * 4);
			if (MemoryBuffer == null)
			{
				// int.MaxValue is the code used for failures that carry no native error code.
				return new RDPConnectionResult { ErrorCode = int.MaxValue, Succesful = false };
			}

			Instance = CreateInstance();

			if (Instance == IntPtr.Zero)
			{
				return new RDPConnectionResult { ErrorCode = int.MaxValue, Succesful = false };
			}

			// Registered before any callback is attached so the static callbacks can resolve this
			// session. Add throws if the pointer is already present.
			SessionsByInstance.Add(Instance, this);

			// The error callback is attached first, before any configuration call.
			errorCallback = OnErrorCallback;
			SetOnError(this.Instance, errorCallback);

			// The native instance gets this buffer's handle; a resize later replaces the buffer in
			// OnDesktopSizeChangedCallback.
			SetInitialBuffer(Instance, MemoryBuffer.Handle);
			SetPaths(Instance, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			SetConsoleMode(Instance, Configuration.UseConsoleMode, Configuration.UseRestrictAdminMode);
			SetSmartSizing(Instance, Configuration.SmartSizing);
			SetPerformanceFlags(Instance, Configuration.DisableWallpaper, Configuration.AllowFontSmoothing, Configuration.AllowDesktopComposition, Configuration.EnableBitmapCache, Configuration.DisableFullWindowDrag, Configuration.DisableMenuAnims, Configuration.DisableThemes);
			SetRedirectClipboard(Instance, Configuration.RedirectClipboard);
			SetRedirectSmartCards(Instance, Configuration.RedirectSmartCards);
			SyncToggleKeys(Instance);

			// An alternate shell and its working directory are sent only when seamless mode is
			// off.
			if (!Configuration.UseSeamlessMode && Configuration.UseAlternateShell)
			{
				SetAlternateShell(Instance, Configuration.AlternateShell);
				SetShellWorkingDirectory(Instance, Configuration.ShellWorkingDirectory);
			}

			if (Configuration.RedirectHardDrives)
			{
				SetRedirectAllDrives(Instance, Configuration.RedirectAllDrives);
				SetRedirectHomeDrive(Instance, Configuration.RedirectHomeFolder);

				// Specific folders are added only inside the RedirectHardDrives branch, and only
				// when the list is non-empty and the option is on.
				if (!Configuration.RedirectedDrives.IsEmpty() && Configuration.RedirectSpecificFolders)
				{
					foreach (var drivePath in Configuration.RedirectedDrives)
					{
						// The drive name is the text after the last '/'. "/home/me/Share" gives
						// "Share", a path with no slash is used whole, and a trailing slash gives
						// an empty name.
						var driveName = drivePath.Substring(drivePath.LastIndexOf('/') + 1);
						RedirectDrive(Instance, driveName, drivePath);
					}
				}
			}

			if (!string.IsNullOrEmpty(Configuration.LoadBalancingInfo))
			{
				SetLoadBalanceInfo(Instance, Configuration.LoadBalancingInfo);
			}

			// Width and Height are the rounded property values, cast to unsigned.
			SetConnectionInfo(Instance, Configuration.Host, Configuration.Username, Configuration.Password, Configuration.Domain, (uint)Width, (uint)Height, (uint)Configuration.ScreenColor, (uint)Configuration.Port, Configuration.CodecLevel);
			SetSecurityInfo(Instance, Configuration.UseTLS, Configuration.UseNLA);

			// The pre-connection blob is sent only for Hyper-V connections and only when it is
			// non-empty.
			if (Configuration.RDPType == RDPType.HyperV && !string.IsNullOrEmpty(Configuration.PreConnectionBlob))
			{
				NativeRDP.SetHyperVInfo(Instance, Configuration.PreConnectionBlob);
			}

			// Each callback is stored in its field before it is registered, so the native side
			// only ever receives delegates this object keeps alive.
			regionUpdatedCallback = OnRegionUpdatedCallback;
			authenticateCallback = OnAuthenticateCallback;
			verifyX509CertificateCallback = OnVerifyX509CertificateCallback;
			desktopSizeChangedCallback = OnDesktopSizeChangedCallback;

			newCursorCallback = OnNewCursorCallback;
			freeCursorCallback = OnFreeCursorCallback;
			setCursorCallback = OnSetCursorCallback;
			defaultCursorCallback = OnDefaultCursorCallback;
			clipboardUpdateCallback = OnClipboardUpdateCallback;

			SetOnRegionUpdated(Instance, regionUpdatedCallback);
			SetOnAuthenticate(Instance, authenticateCallback);
			SetOnDesktopSizeChanged(Instance, desktopSizeChangedCallback);
			SetOnVerifyX509Certificate(Instance, verifyX509CertificateCallback);
			SetOnCursorNotifications(Instance, newCursorCallback, freeCursorCallback, setCursorCallback, defaultCursorCallback);
			SetOnClipboardUpdate(Instance, clipboardUpdateCallback);

			if (!string.IsNullOrEmpty(Configuration.GatewayHostname))
			{
				// Sent only when a gateway host is given; null gateway credentials are replaced by
				// empty strings.
				SetGatewaySettings(Instance,
					Configuration.GatewayHostname ?? string.Empty,
					Configuration.GatewayPort,
					Configuration.GatewayUsername ?? string.Empty,
					Configuration.GatewayPassword ?? string.Empty,
					Configuration.GatewayDomain ?? string.Empty,
					Configuration.GatewayBypassLocal);
			}

			SetKeyboardLayout(Instance, Configuration.KeyboardLayoutID);

			var res = NativeRDP.Connect(Instance);
			// Zero or less means failure. The last error is read before FreeInstance because it is
			// read from the instance, and a zero error is reported as int.MaxValue so a failed
			// result never carries 0.
			if (res <= 0)
			{
				var error = GetLastError();

				// The map entry is removed before the instance is freed so the map never holds a
				// freed pointer.
				SessionsByInstance.Remove(Instance);
				FreeInstance(Instance);

				return new RDPConnectionResult { ErrorCode = (error == 0) ? int.MaxValue : error, Succesful = false };
			}

			return new RDPConnectionResult { Succesful = true };
		}

		/// <summary>
		/// Makes no native call. It detaches the frame handlers and clears IsRunning, which ends
		/// the update loop after its current wait; the loop then disconnects and frees the
		/// instance.
		/// </summary>
		public void Disconnect()
		{
			OnRegionUpdated = null;
			OnDesktopSizeChanged = null;

			IsRunning = false;
		}

		public void SendKeyboardInput(Gdk.Key key, Gdk.ModifierType state, uint keyValue, ushort hardwareKeycode, bool down)
		{
			if (!IsRunning || Instance == IntPtr.Zero) return;

			// Unicode is used only when it is enabled, the key is not excluded and Control is not
			// held, so Ctrl shortcuts still go as scan codes. Only the press is sent; the release
			// is dropped.
			if (Configuration.SendUnicode && !ExcludedUnicodeKeys.Contains(key) && (state & Gdk.ModifierType.ControlMask) == 0)
			{
				if (down)
				{
					SendUnicode(Instance, Convert.ToInt32(keyValue));
				}
			}
			else
			{
				// The evdev hardware keycode is mapped to a virtual key and then to a scan code.
				// The KBDEXT bit becomes KBD_FLAGS_EXTENDED, and only the low byte is sent as the
				// scan code.
				var scanCode = GetScanCodeFromVK(GetVKFromKeyCode(hardwareKeycode, RDPConstants.KEYCODE_TYPE_EVDEV), 4/*WINPR_KBD_TYPE_IBM_ENHANCED*/);
				var extended = (scanCode & RDPConstants.KBDEXT) != 0;
				scanCode &= 0xFF;

				var flags = down ? RDPConstants.KBD_FLAGS_DOWN : RDPConstants.KBD_FLAGS_RELEASE;
				if (extended)
				{
					flags |= RDPConstants.KBD_FLAGS_EXTENDED;
				}

				NativeRDP.SendScanCode(this.Instance, flags, scanCode);
			}
		}

		/// <summary>
		/// Sends a caller-built scan code and flags unchanged.
		/// </summary>
		public void SendKeyboardInput(uint scanCode, int flags)
		{
			if (!IsRunning || Instance == IntPtr.Zero) return;

			NativeRDP.SendScanCode(this.Instance, flags, scanCode);
		}

		/// <summary>
		/// Same mapping as the Gdk overload but with no Unicode path; here the scan code is sent
		/// without masking to its low byte.
		/// </summary>
		public void SendKeyboardInput(uint hardwareKeycode, bool down)
		{
			if (!IsRunning || Instance == IntPtr.Zero) return;

			var scanCode = GetScanCodeFromVK(GetVKFromKeyCode(hardwareKeycode, RDPConstants.KEYCODE_TYPE_EVDEV), 4/*WINPR_KBD_TYPE_IBM_ENHANCED*/);
			var extended = (scanCode & RDPConstants.KBDEXT) != 0;

			var flags = down ? RDPConstants.KBD_FLAGS_DOWN : RDPConstants.KBD_FLAGS_RELEASE;
			if (extended)
			{
				flags |= RDPConstants.KBD_FLAGS_EXTENDED;
			}

			NativeRDP.SendScanCode(this.Instance, flags, scanCode);
		}

		/// <summary>
		/// Passes the char, a single UTF-16 code unit, to SendUnicode.
		/// </summary>
		public void SendKeyboardInput(char unicodeChar)
		{
			if (!IsRunning || Instance == IntPtr.Zero) return;

			NativeRDP.SendUnicode(this.Instance, unicodeChar);
		}

		/// <summary>
		/// The flags are passed through unchanged; note that the native call takes x and y before
		/// flags.
		/// </summary>
		public void SendMouseInput(int flags, int x, int y)
		{
			if (!IsRunning || Instance == IntPtr.Zero) return;

			NativeRDP.SendCursorEvent(this.Instance, x, y, flags);
		}

		/// <summary>
		/// The length passed is the count of UTF-16 code units, not bytes.
		/// </summary>
		public void SendClipboard(string text)
		{
			if (!IsRunning || Instance == IntPtr.Zero || text == null) return;

			NativeRDP.SendClipboard(Instance, text, text.Length);
		}

		int GetLastError()
		{
			return NativeRDP.GetLastError(Instance);
		}

		/// <summary>
		/// Returns 1 for AskUser, AlwaysConnect and Warn, and 0 for any other level or an
		/// unregistered instance.
		/// </summary>
		int OnVerifyX509CertificateCallback(IntPtr instance, IntPtr data, int length, string hostname, int port, uint flags)
		{
			if (!SessionsByInstance.ContainsKey(instance))
			{
				return 0;
			}

			var _ = SessionsByInstance[instance];
			if (Configuration.AuthentificationLevel == AuthentificationLevel.AskUser ||
				Configuration.AuthentificationLevel == AuthentificationLevel.AlwaysConnect)
			{
				return 1;
			}
			else if (Configuration.AuthentificationLevel == AuthentificationLevel.Warn)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Forwards the native credential request to the session's OnAuthentication, which may
		/// rewrite username, password and domain through the ref parameters. Returns false when the
		/// instance is unknown or no handler is set.
		/// </summary>
		static bool OnAuthenticateCallback(IntPtr instance, ref string username, ref string password, ref string domain)
		{
			if (!SessionsByInstance.ContainsKey(instance))
			{
				return false;
			}

			var session = SessionsByInstance[instance];
			if (session.OnAuthentication != null)
			{
				var result = session.OnAuthentication(ref username, ref password, ref domain);
				return result;
			}
			return false;
		}

		static void OnClipboardUpdateCallback(IntPtr instance, IntPtr buffer, int length)
		{
			if (!SessionsByInstance.ContainsKey(instance) || buffer == IntPtr.Zero)
			{
				return;
			}

			var session = SessionsByInstance[instance];

			if (session == null)
			{
				return;
			}

			try
			{
				// PtrToStringAuto reads up to the first terminating null, then the text is cut to
				// at most length characters, so a 10-character string with length 6 yields its
				// first 6. Any exception is swallowed so none crosses back into the native caller.
				var text = Marshal.PtrToStringAuto(buffer);

				if (text == null)
				{
					return;
				}

				var truncatedString = text.Substring(0, text.Length > length ? length : text.Length);
				session.ServerClipboardChanged?.Invoke(truncatedString);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Runs when the server changes the desktop size. Width rounds odd values up, so 1025x768
		/// gives a 1026*768*4 = 3,151,872-byte buffer. The old buffer is disposed before the new
		/// one is made and the new handle is returned to the native caller, while the handler gets
		/// the unrounded width; an unknown instance returns zero.
		/// </summary>
		static IntPtr OnDesktopSizeChangedCallback(IntPtr instance, int width, int height)
		{
			if (!SessionsByInstance.ContainsKey(instance))
			{
				return IntPtr.Zero;
			}

			var session = SessionsByInstance[instance];
			session.Width = width;
			session.Height = height;

			session.MemoryBuffer.Dispose();
			session.MemoryBuffer = session.IPCContainer ? SharedMemoryBuffer.NewInstanceCreate(session.IPCContainderID, session.Width * session.Height * 4) : UnmanagedMemoryBuffer.NewInstance(session.Width * session.Height * 4);

			session.OnDesktopSizeChanged?.Invoke(width, height);

			return session.MemoryBuffer.Handle;
		}

		/// <summary>
		/// Forwards a native error code to the session's ErrorCodeReceived handler.
		/// </summary>
		static void OnErrorCallback(IntPtr instance, int code)
		{
			var session = SessionsByInstance[instance];
			if (session == null)
			{
				return;
			}

			session.ErrorCodeReceived?.Invoke(code);
		}

		/// <summary>
		/// Forwards the changed rectangle; once Disconnect clears OnRegionUpdated these calls do
		/// nothing.
		/// </summary>
		static void OnRegionUpdatedCallback(IntPtr instance, int x, int y, int width, int height)
		{
			if (!SessionsByInstance.ContainsKey(instance))
			{
				return;
			}

			var session = SessionsByInstance[instance];
			session.OnRegionUpdated?.Invoke(x, y, width, height);
		}

		/// <summary>
		/// Passes the native cursor data pointer straight to the handler; nothing here copies or
		/// frees it.
		/// </summary>
		static void OnNewCursorCallback(IntPtr instance, uint id, IntPtr data, int x, int y, int w, int h, int hotX, int hotY)
		{
			if (!SessionsByInstance.ContainsKey(instance))
			{
				return;
			}

			var session = SessionsByInstance[instance];
			session.OnNewCursor?.Invoke(id, data, x, y, w, h, hotX, hotY);
		}

		static void OnDefaultCursorCallback(IntPtr instance)
		{
			if (!SessionsByInstance.ContainsKey(instance))
			{
				return;
			}

			var session = SessionsByInstance[instance];
			session.OnDefaultCursor?.Invoke();
		}

		static void OnSetCursorCallback(IntPtr instance, uint id)
		{
			if (!SessionsByInstance.ContainsKey(instance))
			{
				return;
			}

			var session = SessionsByInstance[instance];
			session.OnSetCursor?.Invoke(id);
		}

		/// <summary>
		/// Returns whatever OnFreeCursor returns for this id, or zero when the instance or the
		/// handler is missing.
		/// </summary>
		static IntPtr OnFreeCursorCallback(IntPtr instance, uint id)
		{
			if (!SessionsByInstance.ContainsKey(instance))
			{
				return IntPtr.Zero;
			}

			var session = SessionsByInstance[instance];

			if (session.OnFreeCursor == null)
			{
				return IntPtr.Zero;
			}

			return session.OnFreeCursor(id);
		}

		/// <summary>
		/// Navigation, function, keypad, modifier and lock keys always go as scan codes. Repeating
		/// entries or calling this again on reconnect adds nothing, since a HashSet keeps one copy.
		/// </summary>
		void BuildUnicodeExcludeList()
		{
			ExcludedUnicodeKeys.Add(Gdk.Key.BackSpace); //backspace (0xff08)
			ExcludedUnicodeKeys.Add(Gdk.Key.Left); //left arrow (0xff51)
			ExcludedUnicodeKeys.Add(Gdk.Key.Up); //up arrow (0xff52)
			ExcludedUnicodeKeys.Add(Gdk.Key.Right); //right arrow (0xff53)
			ExcludedUnicodeKeys.Add(Gdk.Key.Down); //down arrow (0xff54)
			ExcludedUnicodeKeys.Add(Gdk.Key.Insert); //insert (0xff63)
			ExcludedUnicodeKeys.Add(Gdk.Key.Home); //home (0xff50)
			ExcludedUnicodeKeys.Add(Gdk.Key.Page_Up); //page up (0xff55)
			ExcludedUnicodeKeys.Add(Gdk.Key.Delete); //delete (0xffff)
			ExcludedUnicodeKeys.Add(Gdk.Key.End); //end (0xff57)
			ExcludedUnicodeKeys.Add(Gdk.Key.Page_Down); //page down (0xff56)
			ExcludedUnicodeKeys.Add(Gdk.Key.Print); //print (0xff61)
			ExcludedUnicodeKeys.Add(Gdk.Key.Key_3270_PrintScreen); //print screen (0xfd1d)
			ExcludedUnicodeKeys.Add(Gdk.Key.Scroll_Lock); //scroll lock (0xff14)
			ExcludedUnicodeKeys.Add(Gdk.Key.Break); //break (0xff6b)
			ExcludedUnicodeKeys.Add(Gdk.Key.Pause); //pause (0xff13)
			ExcludedUnicodeKeys.Add(Gdk.Key.Home); //home (0xff50)
			ExcludedUnicodeKeys.Add(Gdk.Key.End); //end (0xff57)
			ExcludedUnicodeKeys.Add(Gdk.Key.Num_Lock); //num lock (0xff7f)
			ExcludedUnicodeKeys.Add(Gdk.Key.Tab); //tab (0xff09)
			ExcludedUnicodeKeys.Add(Gdk.Key.Return); //return (0xff0d)
			ExcludedUnicodeKeys.Add(Gdk.Key.Escape); //escape (0xff1b)
			ExcludedUnicodeKeys.Add(Gdk.Key.F1); //f1 (0xffbe)
			ExcludedUnicodeKeys.Add(Gdk.Key.F2); //f2 (0xffbf)
			ExcludedUnicodeKeys.Add(Gdk.Key.F3); //f3  (0xffc0)
			ExcludedUnicodeKeys.Add(Gdk.Key.F4); //f4 (0xffc1)
			ExcludedUnicodeKeys.Add(Gdk.Key.F5); //f5 (0xffc2)
			ExcludedUnicodeKeys.Add(Gdk.Key.F6); //f6 (0xffc3)
			ExcludedUnicodeKeys.Add(Gdk.Key.F7); //f7 (0xffc4)
			ExcludedUnicodeKeys.Add(Gdk.Key.F8); //f8 (0xffc5)
			ExcludedUnicodeKeys.Add(Gdk.Key.F9); //f9 (0xffc6)
			ExcludedUnicodeKeys.Add(Gdk.Key.F10); //f10 (0xffc7)
			ExcludedUnicodeKeys.Add(Gdk.Key.F11); //f11, L1 (0xffc8)
			ExcludedUnicodeKeys.Add(Gdk.Key.F12); //f12, L2 (0xffc9)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Enter); //keypad enter (0xff8d)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Add); //keypad add (0xffab)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Subtract); //keypad subtract (0xffad)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Multiply); //keypad multiply (0xffaa)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Divide); //keypad divide (0xffaf)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Decimal); //keypad decimal (0xffae)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_0); //keypad 0 (0xffb0)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_1); //keypad 1 (0xffb1)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_2); //keypad 2 (0xffb2)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_3); //keypad 3 (0xffb3)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_4); //keypad 4 (0xffb4)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_5); //keypad 5 (0xffb5)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_6); //keypad 6 (0xffb6)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_7); //keypad 7 (0xffb7)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_8); //keypad 8 (0xffb8)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_9); //keypad 9 (0xffb9)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Begin); //keypad begin (0xff9d)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Home); //keypad home (0xff95)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Up); //keypad up (0xff97)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Page_Up); //keypad page up (0xff9a)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Left); //keypad left (0xff96)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Right); //keypad right (0xff98)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_End); //keypad end (0xff9c)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Down); //keypad down (0xff99)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Page_Down); //keypad page down (0xff9b)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Insert); //keypad insert (0xff9e)
			ExcludedUnicodeKeys.Add(Gdk.Key.KP_Delete); //keypad delete (0xff9f)
			ExcludedUnicodeKeys.Add(Gdk.Key.Control_L); //control left (0xffe3)
			ExcludedUnicodeKeys.Add(Gdk.Key.Control_R); //control right (0xffe4)
			ExcludedUnicodeKeys.Add(Gdk.Key.Shift_L); //shift left (0xffe1)
			ExcludedUnicodeKeys.Add(Gdk.Key.Shift_R); //shift right (0xffe2)
			ExcludedUnicodeKeys.Add(Gdk.Key.Alt_L); //alt left (0xffe9)
			ExcludedUnicodeKeys.Add(Gdk.Key.Alt_R); //alt right (0xffea)
			ExcludedUnicodeKeys.Add(Gdk.Key.Super_L); //super left (0xffeb)
			ExcludedUnicodeKeys.Add(Gdk.Key.Super_R); //super right (0xffec)
			ExcludedUnicodeKeys.Add(Gdk.Key.Caps_Lock); //caps lock (0xffe5)
		}

		/// <summary>
		/// Call only after a successful Connect. IsRunning is set before the thread starts so the
		/// loop's first check passes, and the instance pointer is passed as the thread argument.
		/// </summary>
		public void StartUpdateProcess()
		{
			IsRunning = true;
			var thread = new Thread(UpdateProcess)
			{
				Priority = ThreadPriority.Highest,
			};
			thread.Start(Instance);
		}

		void UpdateProcess(object param)
		{
			var instance = (IntPtr)param;
			// Returns at once when no session is registered at all.
			if (SessionsByInstance == null || SessionsByInstance.Count <= 0)
			{
				return;
			}

			var session = SessionsByInstance[instance];

			// Each pass waits for native events, then processes them with the current buffer
			// handle, so a buffer replaced by a resize is used on the next pass. A result of zero
			// or less ends the loop.
			while (session.IsRunning)
			{
				WaitForSingleObject(session.Instance);

				var res = CheckEventHandles(session.Instance, session.MemoryBuffer.Handle);
				if (res <= 0)
				{
					break;
				}
			}

			// IsRunning still set means the loop ended on a native failure, so Disconnect detaches
			// the frame handlers and clears the flag.
			if (session.IsRunning)
			{
				Disconnect();
			}

			try
			{
				// Disconnect runs before FreeInstance, then Instance is zeroed so the Send methods
				// return early. Exceptions are ignored so the cleanup below still runs.
				NativeRDP.Disconnect(session.Instance);
				NativeRDP.FreeInstance(session.Instance);
				session.Instance = IntPtr.Zero;
			}
			catch
			{
				// ignored
			}

			if (SessionsByInstance.ContainsKey(instance))
			{
				SessionsByInstance.Remove(instance);
			}

			// The buffer is disposed only after the instance is freed, and
			// OnDisconnectionCompleted is raised last.
			session.MemoryBuffer?.Dispose();
			OnDisconnectionCompleted?.Invoke();
		}
	}
}
