/*
 * Wraps a native remote-view sharee session and re-raises its callbacks as .NET events. Initialize
 * must run first. It sets the UI language, loads the license, builds the NowSharee from the
 * settings, reads its sub-objects, optionally starts a Den, and subscribes the base callbacks.
 * Connect and then Start open the session and size the codec and the renderer's pixel buffer.
 * Graphics updates are decoded into that buffer under its lock, then forwarded to the renderer
 * through ThreadManager. The chat, exec, file-transfer and clipboard objects are set only when
 * their channels open, so members that use them need the channel open first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Renderers;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using Gdk;
using Encoding = System.Text.Encoding;

namespace Client.Views.Controls.WaykNow
{
	public class WaykSharee
	{
		//objects
		private readonly NowInvitation nowInvitation;
		private NowAccess nowAccess;
		private NowApp nowApp;
		private NowAuth nowAuth;
		private NowCapabilities nowCapabilities;
		private NowChatChannel nowChat;
		private NowCodec nowCodec;
		private NowExecChannel nowExec;
		private NowFileTransferChannel nowFileTransfer;
		private NowClipboardChannel nowClipboard;
		private NowInput nowInput;
		private NowKeyboard nowKeyboard;
		private NowLicense nowLicense;
		private NowPfp nowPfp;
		private NowSettings nowSettings;
		private NowSharee nowSharee;
		private NowSurfaceManager nowSurfaceManager;
		/// <summary>
		/// Created in Initialize, passed to Connect, cancelled by Close and disposed by
		/// Uninitialize.
		/// </summary>
		private CancellationTokenSource token;
		public WaykShareeSettings Settings;
		public IRenderer Renderer { get; set; }
		/// <summary>
		/// Initialize subscribes OnRegionUpdated, so raising this forwards the rectangle to the
		/// renderer.
		/// </summary>
		public RegionUpdated RegionUpdated;
		/// <summary>
		/// Both sizes read 0 until Initialize has created the sharee.
		/// </summary>
		public uint SurfaceWidth => nowSharee?.SurfaceWidth ?? 0;
		public uint SurfaceHeight => nowSharee?.SurfaceHeight ?? 0;

		public WaykSharee(WaykShareeSettings settings)
		{
			Settings = settings;
		}

		/// <summary>
		/// Returns Result.Success, or an error result carrying the exception text. Any exception
		/// thrown during setup is logged and not rethrown.
		/// </summary>
		public Result Initialize()
		{
			WaykManager.Init();
			Result res = Result.Success;
			token = new CancellationTokenSource();

			nowApp = NowApp.Instance;
			RegionUpdated += OnRegionUpdated;

			try
			{
				var i18n = NativeNow.NowI18n_Get(false);

				// The native language is "fr" only when the current culture's two-letter code is
				// "fr", and "en" otherwise. Settings.Language is not read here.
				using (NativeUtf8String nativeString = LocalizationManager.CurrentCulture.TwoLetterISOLanguageName == "fr" ? "fr" : "en")
				{
					NativeNow.NowI18n_SetLanguage(i18n, nativeString);
				}

				NativeNow.NowI18n_Init(i18n);

				nowApp.LoadLicense();
				// The sharee must exist before its keyboard, auth, access, input, codec and
				// surface manager can be read from it.
				nowSharee = new NowSharee(GetNowSettings(Settings));
				nowKeyboard = nowSharee.Keyboard;
				nowLicense = new NowLicense();
				nowCapabilities = nowSharee.Capabilities;
				nowAuth = nowSharee.Auth;
				nowAccess = nowSharee.Access;
				nowInput = nowSharee.Input;
				nowCodec = nowSharee.Codec;
				nowSurfaceManager = nowSharee.SurfaceManager;
				if (Settings.UseWaykDen)
				{
					// Den options are changed between EditEnter and EditLeave. AuthContextId is
					// the Guid's string form, or null when no Guid is set.
					using (NowDen den = NowDen.Get(Settings.Denuri.AbsoluteUri))
					{
						den.EditEnter();
						den.OnDemand = true;
						den.Enabled = true;
						den.EditLeave();

						den.AuthContextId = Settings.DenAuthContextId.HasValue ? Settings.DenAuthContextId.ToString() : null;

						den.Start();
						nowSharee.Den = den;
					}
				}
				// Subscribed last, because it attaches to nowSharee, nowInput, nowAuth and
				// nowAccess, which are all assigned above.
				SetCallbacks();
			}
			catch (Exception e)
			{
				LogManager.LogError(e);
				res = new Result(new Error(e.ToString()));
			}
			return res;
		}

		/// <summary>
		/// Takes the same buffer lock as the decode in NowSharee_OnGraphicsUpdate, so the
		/// renderer's region update never overlaps a decode into that buffer.
		/// </summary>
		private void OnRegionUpdated(int x, int y, int width, int height)
		{
			lock (Renderer.MemoryBuffer.Lock)
			{
				Renderer.RegionUpdated(new Rectangle(x, y, width, height));
			}
		}

		/// <summary>
		/// Returns the raw native invitation handle with the link set. OpenLink and GetDenUrl take
		/// this handle.
		/// </summary>
		public IntPtr CreateInvitation(string link)
		{
			IntPtr openInvitation = NativeNow.NowInvitation_New();
			NativeNowInvitation.SetWaykLink(openInvitation, link);

			return openInvitation;
		}

		public int OpenLink(IntPtr invitation, string link)
		{
			return NativeNowInvitation.OpenLink(invitation, link);
		}

		public IntPtr GetDenUrl(IntPtr invitation)
		{
			return NativeNowInvitation.GetDenUrl(invitation);
		}

		public void SetRenderer(IRenderer renderer)
		{
			Renderer = renderer;
		}

		/// <summary>
		/// Copies the settings with casts. A negative Port becomes a large uint, for example -1
		/// gives 4294967295. The default 4489 passes through unchanged.
		/// </summary>
		private NowSettings GetNowSettings(WaykShareeSettings settings)
		{
			return new NowSettings()
			{
				DisableWallpaper = settings.DisableWallpaper,
				DisableFullWindowDrag = settings.DisableFullWindowDrag,
				DisableMenuAnimation = settings.DisableMenuAnimation,
				QualityMode = (NowQualityMode)settings.QualityMode,
				TargetHostname = settings.Hostname,
				TargetPassword = settings.Password,
				TargetPort = (uint)settings.Port,
				PreferredLoginSessionType = (NowLoginSessionType)settings.LoginSessionType
			};
		}

		/// <summary>
		/// On failure, the error carries the native status code and the text the native library
		/// gives for it.
		/// </summary>
		public Result Connect()
		{
			if (nowSharee.Connect(Settings.Hostname, Settings.UseWaykDen, token.Token))
				return new Result(true);
			string text = GetText(nowSharee.Status);
			return new Result(new Error((int)nowSharee.Status, text));
		}

		/// <summary>
		/// Does nothing before Initialize. The renderer buffer holds 4 bytes per pixel, so a
		/// 1920x1080 surface allocates 8,294,400 bytes.
		/// </summary>
		public void Start()
		{
			if (nowSharee == null || nowCodec == null)
				return;
			nowCodec.SetSize(SurfaceWidth, SurfaceHeight);
			nowSharee.Start();
			Renderer.Initialize(UnmanagedMemoryBuffer.NewInstance((int)(SurfaceWidth * SurfaceHeight) * 4), (int)SurfaceWidth, (int)SurfaceHeight);
		}

		private string GetText(uint status)
		{
			return WaykMarshaller.GetUtf8String(NativeNow.NowStatus_GetText(status));
		}

		public bool SendMouseScroll(WaykMouseButtons flags, ScrollDirection direction)
		{
			// Down maps to -100. Every other direction, including Up, Left and Right, maps to
			// +100. Always reports true.
			var directionFactor = direction == ScrollDirection.Down ? -100 : 100;
			nowSharee.SendScrollEvent((byte)flags, 0, directionFactor);
			return true;
		}

		/// <summary>
		/// Same path as SendMouseInput: the view coordinates are scaled by the renderer before
		/// being sent. Always returns true.
		/// </summary>
		public bool SendMouseUp(WaykMouseButtons flags, int x, int y)
		{
			var (scaledX, scaledY) = Renderer.ScaleInput(x, y);
			nowSharee.SendMouseEvent((byte)flags, scaledX, scaledY);
			return true;
		}

		public bool SendMouseInput(WaykMouseButtons flags, int x, int y)
		{
			var (scaledX, scaledY) = Renderer.ScaleInput(x, y);
			nowSharee.SendMouseEvent((byte)flags, scaledX, scaledY);
			return true;
		}

		/// <summary>
		/// The Surface property is read and its value discarded, and then the renderer is
		/// reinitialized with the sizes of the selected surface.
		/// </summary>
		public void SetSurface(ushort id)
		{
			nowSurfaceManager.SurfaceId = id;
			var _ = nowSurfaceManager.Surface;
			Renderer.Initialize(UnmanagedMemoryBuffer.NewInstance((int)(SurfaceWidth * SurfaceHeight) * 4), (int)SurfaceWidth, (int)SurfaceHeight);
		}

		/// <summary>
		/// Packs the pressed state into bit 16 over the virtual key. Virtual key 0x41 pressed gives
		/// 0x10041, and released gives 0x41.
		/// </summary>
		public bool SendKeyInput(uint key, bool down)
		{
			var virtualKey = NativeNow.NowTie_GetVirtualKeyCodeFromKeyCode(key, 2);
			var input = (uint)((down ? 1 : 0) << 16 | virtualKey);
			nowKeyboard.Input(input);
			return true;
		}

		/// <summary>
		/// Cancels the token first, so a Connect still waiting on it sees the cancellation, and
		/// then closes the sharee.
		/// </summary>
		public void Close()
		{
			token.Cancel();
			nowSharee.Close(0x10001);
		}

		public delegate void OnAccessControlEnabledHandler();
		public delegate void OnAccessControlFailedHandler(string reason);
		public delegate void OnAccessControlStateChangedHandler(WaykAccessControl control, bool enabled);
		public delegate void OnFileTransferAbortedHandler(ushort id);
		public delegate void OnFileTransferCancelledHandler(ushort id);
		public delegate void OnFileTransferFinishedHandler(ushort id);
		public delegate void OnFileTransferResumedHandler(ushort id);
		public delegate void OnFileTransferSuspendedHandler(ushort id);
		public delegate void OnFileTransferUpdatedHandler(NowFileTransferSession session);
		public delegate bool OnInfoAssociatedHandler(string msg, int flags);
		public delegate void OnMouseCursorHandler(IntPtr cursor);
		public delegate void OnNameChangedHandler(string friendlyname);
		public delegate void OnOutputtedHandler(IntPtr session, string output);
		public delegate bool OnShareeTerminatedHandler(bool passive, string msg);
		public delegate string OnSyncedHandler();
		public delegate void OnTextedHandler(string msg, uint timestamp);
		public event OnAccessControlEnabledHandler OnAccessControlEnabled;
		public event OnAccessControlFailedHandler OnAccessControlFailed;
		public event OnAccessControlStateChangedHandler OnAccessControlStateChanged;
		public event OnFileTransferAbortedHandler OnFileTransferAborted;
		public event OnFileTransferCancelledHandler OnFileTransferCancelled;
		public event OnFileTransferFinishedHandler OnFileTransferFinished;
		public event OnFileTransferResumedHandler OnFileTransferResumed;
		public event OnFileTransferSuspendedHandler OnFileTransferSuspended;
		public event OnFileTransferUpdatedHandler OnFileTransferUpdated;
		public event OnInfoAssociatedHandler OnInfoAssociated;
		public event OnMouseCursorHandler OnMouseCursor;
		public event OnNameChangedHandler OnNameChanged;
		public event OnOutputtedHandler OnOutputted;
		public event OnShareeTerminatedHandler OnShareeTerminated;
		public event OnSyncedHandler OnSynced;
		public event OnTextedHandler OnTexted;

		/// <summary>
		/// Only session-level handlers are attached here. Channel handlers are attached in
		/// WaykSharee_OnChannelOpen once each channel exists.
		/// </summary>
		private void SetCallbacks()
		{
			nowSharee.OnGraphicsUpdate += NowSharee_OnGraphicsUpdate;
			nowSharee.OnAssociateInfo += WaykSharee_OnAssociateInfo;
			nowSharee.ChannelOpen += WaykSharee_OnChannelOpen;
			nowSharee.OnTerminated += WaykSharee_OnTerminated;
			nowInput.OnMouseCursor += WaykSharee_OnMouseCursor;
			nowAuth.AuthBegin += WaykSharee_OnAuthBegin;
			this.nowAccess.OnEnable += WaykSharee_AccessControlOnEnable;
			this.nowAccess.OnFailure += WaykSharee_AccessControlOnFailure;
		}

		private void SetChatCallbacks()
		{
			nowChat.NameChange += NowChat_OnNameChange;
			nowChat.Sync += NowChat_OnSync;
			nowChat.Text += NowChat_OnText;
		}

		private void SetExecCallbacks()
		{
			nowExec.SessionOutput += WaykSharee_OnExecOutput;
		}

		private void SetFileTransferCallbacks()
		{
			nowFileTransfer.OnSuspend += WaykSharee_FileTransferOnSuspend;
			nowFileTransfer.OnResume += WaykSharee_FileTransferOnResume;
			nowFileTransfer.OnRetry += WaykSharee_FileTransferOnRetry;
			nowFileTransfer.OnAbort += WaykSharee_FileTransferOnAbort;
			nowFileTransfer.OnCancel += WaykSharee_FileTransferOnCancel;
			nowFileTransfer.OnFinish += WaykSharee_FileTransferOnFinish;
			nowFileTransfer.OnUpdate += WaykSharee_FileTransferOnUpdate;
		}

		private void NowChat_OnText(NowChatChannel nowchat, string msg, uint timestamp)
		{
			OnTexted?.Invoke(msg, timestamp);
		}

		private void NowChat_OnSync(NowChatChannel nowchat)
		{
			OnSynced?.Invoke();
		}

		private void NowChat_OnNameChange(NowChatChannel nowchat, string friendlyname)
		{
			OnNameChanged?.Invoke(friendlyname);
		}

		/// <summary>
		/// A zero length yields an empty string. Otherwise only the first length bytes are decoded
		/// as UTF-8.
		/// </summary>
		private void WaykSharee_OnExecOutput(IntPtr session, byte[] output, uint length, bool eof)
		{
			var txt = string.Empty;
			if (length > 0) txt = Encoding.UTF8.GetString(output, 0, (int)length);

			OnOutputted?.Invoke(session, txt);
		}

		private void WaykSharee_FileTransferOnUpdate(NowFileTransferChannel sender, NowFileTransferSession session)
		{
			OnFileTransferUpdated?.Invoke(session);
		}

		private void WaykSharee_FileTransferOnFinish(NowFileTransferChannel sender, NowFileTransferSession session)
		{
			OnFileTransferFinished?.Invoke(session.ID);
		}

		private void WaykSharee_FileTransferOnCancel(NowFileTransferChannel sender, NowFileTransferSession session)
		{
			OnFileTransferCancelled?.Invoke(session.ID);
		}

		private void WaykSharee_FileTransferOnAbort(NowFileTransferChannel sender, NowFileTransferSession session)
		{
			OnFileTransferAborted?.Invoke(session.ID);
		}

		/// <summary>
		/// A retry is reported to listeners as a resume, through the same event as
		/// WaykSharee_FileTransferOnResume.
		/// </summary>
		private void WaykSharee_FileTransferOnRetry(NowFileTransferChannel sender, NowFileTransferSession session)
		{
			OnFileTransferResumed?.Invoke(session.ID);
		}

		private void WaykSharee_FileTransferOnResume(NowFileTransferChannel sender, NowFileTransferSession session)
		{
			OnFileTransferResumed?.Invoke(session.ID);
		}

		private void WaykSharee_FileTransferOnSuspend(NowFileTransferChannel sender, NowFileTransferSession session)
		{
			OnFileTransferSuspended?.Invoke(session.ID);
		}

		/// <summary>
		/// Turns the numeric reason into text before raising the event.
		/// </summary>
		private void WaykSharee_AccessControlOnFailure(NowAccess nowaccess, WaykAccessControl control, ushort reason)
		{
			OnAccessControlFailed?.Invoke(NowAccess.GetReasonText(control, reason));
		}

		private void WaykSharee_AccessControlOnEnable(NowAccess nowaccess, WaykAccessControl control, ushort onfailurereason)
		{
			OnAccessControlEnabled?.Invoke();
		}

		private void WaykSharee_AccessControlOnStateChange(NowAccess nowaccess, WaykAccessControl control, bool enabled)
		{
			OnAccessControlStateChanged?.Invoke(control, enabled);
		}

		/// <summary>
		/// Picks the auth method from Settings.AuthType cast to a byte. Friendly is used only if
		/// the native side supports it, and otherwise returns false. AccessToken sets only the
		/// password. Password sets the username and password. Any other value returns false.
		/// </summary>
		private bool WaykSharee_OnAuthBegin(NowAuth ctx)
		{
			var authType = (byte) Settings.AuthType;
			switch ((NowAuthType)authType)
			{
				case NowAuthType.Friendly:
					if (nowAuth.IsSupported(NowAuthType.Friendly))
					{
						var friendlyName = Settings.FriendlyName;
						var friendlyText = Settings.FriendlyText;
						nowAuth.Type = NowAuthType.Friendly;
						nowAuth.Init();
						ctx.Pfp.FriendlyName = friendlyName;
						ctx.Pfp.FriendlyText = friendlyText;

						return true;
					}
					break;

				case NowAuthType.AccessToken:
					nowAuth.Password = Settings.Password;
					nowAuth.Type = (NowAuthType)authType;
					nowAuth.Init();
					return true;

				case NowAuthType.Password:
					nowAuth.Username = Settings.Username;
					nowAuth.Password = Settings.Password;
					nowAuth.Type = (NowAuthType)authType;
					nowAuth.Init();
					return true;
			}
			return false;
		}

		private void WaykSharee_OnMouseCursor(IntPtr icon)
		{
			OnMouseCursor?.Invoke(icon);
		}

		private void WaykSharee_OnTerminated(bool passive, string text)
		{
			OnShareeTerminated?.Invoke(passive, text);
		}

		/// <summary>
		/// Each type test runs on its own. A channel that opens again replaces the stored object,
		/// and the handlers are subscribed on the new one.
		/// </summary>
		private void WaykSharee_OnChannelOpen(NowSharee sharee, string name, NowChannel channel)
		{
			if (channel is NowFileTransferChannel fileTransferChannel)
			{
				nowFileTransfer = fileTransferChannel;
				SetFileTransferCallbacks();
			}

			if (channel is NowChatChannel chatChannel)
			{
				nowChat = chatChannel;
				SetChatCallbacks();
			}

			if (channel is NowExecChannel execChannel)
			{
				nowExec = execChannel;
				SetExecCallbacks();
			}

			if (channel is NowClipboardChannel clipboardChannel)
			{
				nowClipboard = clipboardChannel;
			}
		}

		/// <summary>
		/// Returns false when nothing is subscribed. With several subscribers, the C# multicast
		/// call returns the last one's result.
		/// </summary>
		private bool WaykSharee_OnAssociateInfo(string msg, int flags)
		{
			if (OnInfoAssociated != null) return OnInfoAssociated(msg, flags);
			return false;
		}

		/// <summary>
		/// The row stride is SurfaceWidth * 4, for example 7680 bytes for a width of 1920. The
		/// decode runs under the buffer lock, and the region event is then raised through
		/// ThreadManager.Invoke.
		/// </summary>
		private void NowSharee_OnGraphicsUpdate(NowSharee sharee, NowGraphicsUpdateEventArgs graphics)
		{
			lock (Renderer.MemoryBuffer.Lock)
			{
				nowCodec.Decode(Renderer.MemoryBuffer.Handle, SurfaceWidth * 4, graphics.X, graphics.Y, graphics.Width, graphics.Height, graphics.Buffer, graphics.BufferSize, graphics.CodecId);
			}
			ThreadManager.Invoke(() => { RegionUpdated?.Invoke((int)graphics.X, (int)graphics.Y, (int)graphics.Width, (int)graphics.Height); });
		}

		/// <summary>
		/// The keys are the labels from SetSurfaceName. Two surfaces with the same label would make
		/// ToDictionary throw.
		/// </summary>
		public Dictionary<string, ushort> GetAvailableDisplays()
		{
			return nowSurfaceManager.Surfaces.ToDictionary(this.SetSurfaceName, surface => surface.surfaceId);
		}

		/// <summary>
		/// Builds a geometry label. Surface 1 with left 1920, top 0, right 3840 and bottom 1080
		/// gives "[1] 1920x1080 +1920+0". A negative offset such as -1280 keeps its own minus sign
		/// and gets no plus.
		/// </summary>
		private string SetSurfaceName(NowSurfaceDefStruct surface)
		{
			int width = surface.right - surface.left;
			int height = surface.bottom - surface.top;

			return $"[{surface.surfaceId}] {width}x{height} {(surface.left < 0 ? string.Empty : "+")}{surface.left}{(surface.top < 0 ? string.Empty : "+")}{surface.top}";
		}

		public void ToggleViewOnlyMode()
		{
			nowInput.ToggleViewOnlyMode();
		}

		public bool ViewOnlyMode => !nowInput.GetViewOnlyMode();

		public void SendActionEvent(NowInputActionFlags flags, NowInputAction code)
		{
			nowSharee.SendActionEvent(flags, code);
		}

		public void SendRequest(WaykAccessControl id)
		{
			nowAccess.SendRequest(id);
		}

		public bool GetAccessControlIsEnabled(WaykAccessControl accessControl)
		{
			return nowAccess.IsEnabled(accessControl);
		}

		public bool GetAccessControlCanEnable(WaykAccessControl accessControl)
		{
			return nowAccess.CanEnable(accessControl);
		}

		/// <summary>
		/// Returns 0 until an exec channel has opened.
		/// </summary>
		public uint GetServerCapset()
		{
			return nowExec?.ServerCapset ?? 0;
		}

		private NativeNowInputActionDef? GetInputActionDef(IntPtr capabilities, ushort code)
		{
			return nowCapabilities.GetInputActionDef((NowInputAction)code);
		}

		private IntPtr GetCapabilities() => (IntPtr)nowSharee.Capabilities;

		/// <summary>
		/// True only when the Ctrl+Alt+Del action is defined and its flags equal exactly Up.
		/// </summary>
		public bool ShowCtrlAltDel()
		{
			var resultCad = GetInputActionDef(GetCapabilities(), (ushort)NowInputAction.CtrlAltDel);
			return resultCad != null && resultCad.Value.flags == NowInputActionFlags.Up;
		}

		public IntPtr SendFile(string fileName)
		{
			return nowFileTransfer.SendFile(fileName);
		}

		/// <summary>
		/// All the Send* exec helpers call Execute on the open exec channel, differing only in the
		/// style and in which of command, parameters, directory or shell they pass. Each requires
		/// the exec channel to have opened.
		/// </summary>
		public bool SendRun(string command)
		{
			return nowExec.Execute(ExecStyle.Run, 0, command, null, null, false);
		}

		public bool SendCommand(string command)
		{
			return nowExec.Execute(ExecStyle.CommandLine, 0, command, null, null, false);
		}

		public bool SendStartProcess(string command, string parameters, string directory)
		{
			return nowExec.Execute(ExecStyle.StartProcess, 0, command, parameters, directory, false);
		}

		public bool SendBatch(string content)
		{
			return nowExec.Execute(ExecStyle.Batch, 0, content, null, null, false);
		}

		public bool SendShell(string content, string shell)
		{
			return nowExec.Execute(ExecStyle.Shell, 0, content, shell, null, false);
		}

		public bool SendPowerShell(string content)
		{
			return nowExec.Execute(ExecStyle.PowerShell, 0, content, null, null, false);
		}

		public bool SendAppleScript(string content)
		{
			return nowExec.Execute(ExecStyle.AppleScript, 0, content, null, null, false);
		}

		/// <summary>
		/// Returns 0 before Initialize has created the surface manager.
		/// </summary>
		public int ActiveDisplay => nowSurfaceManager?.SurfaceId ?? 0;

		/// <summary>
		/// Takes a native session handle, such as the one SendFile returns, and converts it back to
		/// a session object.
		/// </summary>
		public void CancelFileTransfer(IntPtr session)
		{
			nowFileTransfer.Cancel((NowFileTransferSession)(NowObject)session);
		}

		/// <summary>
		/// The id is cast to ushort, so values above 65535 wrap. For example, 65537 selects session
		/// 1.
		/// </summary>
		public void SuspendFileTransfer(int id)
		{
			nowFileTransfer.Suspend(nowFileTransfer.GetSessionByID((ushort)id));
		}

		public void ResumeFileTransfer(int id)
		{
			nowFileTransfer.Resume(nowFileTransfer.GetSessionByID((ushort)id));
		}

		public bool RetryFileTransfer(out NowFileTransferSession session, int id, string filename)
		{
			return nowFileTransfer.TryRetry(filename, (ushort)id, out session);
		}

		public void SendText(string msg)
		{
			nowChat.SendText(msg);
		}

		/// <summary>
		/// Does nothing until a clipboard channel has opened.
		/// </summary>
		public void ClipboardChannel_Enter()
		{
			nowClipboard?.OnEnter();
		}

		public void ClipboardChannel_Leave()
		{
			nowClipboard?.OnLeave();
		}

		/// <summary>
		/// Passes the string to the native NowT and returns the result read back as UTF-8. The
		/// native string is released after the call.
		/// </summary>
		public string T(string value)
		{
			using (NativeUtf8String nativeString = value)
			{
				return WaykMarshaller.GetUtf8String(NativeNow.NowT(nativeString));
			}
		}

		/// <summary>
		/// Disposes the token and the sharee. Call it after Close, because Close still uses both.
		/// </summary>
		public void Uninitialize()
		{
			token.Dispose();
			nowSharee.Dispose();
		}
	}
}
