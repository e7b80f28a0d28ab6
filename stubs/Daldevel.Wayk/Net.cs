// Stand-in for Daldevel.Wayk.Net, the object layer over the Wayk Now engine (a native library
// that is not here). NowApi.Init reports that the engine cannot start; a sharee made anyway does
// not connect (its Status is NativeNow.NotAvailableStatus), so no channel opens and no event fires.
using System;
using System.Collections.Generic;
using System.Threading;
using Daldevel.Wayk.Native;

namespace Daldevel.Wayk.Net
{
    public enum NowDenState
    {
        Stopped,
        Starting,
        Started,
        Failed
    }

    /// <summary>
    /// An engine object, known by its handle.
    /// </summary>
    public class NowObject
    {
        private static readonly Dictionary<IntPtr, NowObject> Objects = new Dictionary<IntPtr, NowObject>();
        private static long next;

        protected NowObject()
        {
            Handle = new IntPtr(Interlocked.Increment(ref next));
            lock (Objects)
            {
                Objects[Handle] = this;
            }
        }

        protected NowObject(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public static explicit operator IntPtr(NowObject value) => value?.Handle ?? IntPtr.Zero;

        public static explicit operator NowObject(IntPtr handle)
        {
            lock (Objects)
            {
                return Objects.TryGetValue(handle, out var value) ? value : null;
            }
        }
    }

    public class NowSettings
    {
        public bool DisableWallpaper { get; set; }

        public bool DisableFullWindowDrag { get; set; }

        public bool DisableMenuAnimation { get; set; }

        public NowQualityMode QualityMode { get; set; }

        public string TargetHostname { get; set; }

        public string TargetPassword { get; set; }

        public uint TargetPort { get; set; }

        public NowLoginSessionType PreferredLoginSessionType { get; set; }
    }

    public class NowApp
    {
        public static NowApp Instance { get; } = new NowApp();

        public void LoadLicense()
        {
        }
    }

    public class NowLicense
    {
    }

    public class NowPfp
    {
        public string FriendlyName { get; set; }

        public string FriendlyText { get; set; }
    }

    public class NowAuth : NowObject
    {
        public event Func<NowAuth, bool> AuthBegin;

        public NowAuthType Type { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public NowPfp Pfp { get; } = new NowPfp();

        public bool IsSupported(NowAuthType type) => false;

        public void Init()
        {
        }
    }

    public class NowAccess : NowObject
    {
        public event Action<NowAccess, WaykAccessControl, ushort> OnEnable;

        public event Action<NowAccess, WaykAccessControl, ushort> OnFailure;

        public static string GetReasonText(WaykAccessControl control, ushort reason) => control + ": access refused (" + reason + ")";

        public void SendRequest(WaykAccessControl control)
        {
        }

        public bool IsEnabled(WaykAccessControl control) => false;

        public bool CanEnable(WaykAccessControl control) => false;
    }

    public class NowInput : NowObject
    {
        private bool viewOnly;

        public event Action<IntPtr> OnMouseCursor;

        public void ToggleViewOnlyMode()
        {
            viewOnly = !viewOnly;
        }

        public bool GetViewOnlyMode() => viewOnly;
    }

    public class NowKeyboard : NowObject
    {
        public void Input(uint input)
        {
        }
    }

    public class NowCodec : NowObject
    {
        public void SetSize(uint width, uint height)
        {
        }

        public void Decode(IntPtr destination, uint stride, uint x, uint y, uint width, uint height, IntPtr buffer, uint bufferSize, uint codecId)
        {
        }
    }

    public class NowCapabilities : NowObject
    {
        public NativeNowInputActionDef? GetInputActionDef(NowInputAction code) => null;
    }

    public class NowSurfaceManager : NowObject
    {
        public ushort SurfaceId { get; set; }

        public NowSurfaceDefStruct Surface => default(NowSurfaceDefStruct);

        public IEnumerable<NowSurfaceDefStruct> Surfaces => new NowSurfaceDefStruct[0];
    }

    public class NowGraphicsUpdateEventArgs : EventArgs
    {
        public uint X { get; set; }

        public uint Y { get; set; }

        public uint Width { get; set; }

        public uint Height { get; set; }

        public IntPtr Buffer { get; set; }

        public uint BufferSize { get; set; }

        public uint CodecId { get; set; }
    }

    public class NowChannel : NowObject
    {
    }

    public class NowInvitation : NowObject
    {
    }

    public class NowChatChannel : NowChannel
    {
        public event Action<NowChatChannel, string> NameChange;

        public event Action<NowChatChannel> Sync;

        public event Action<NowChatChannel, string, uint> Text;

        public void SendText(string text)
        {
        }
    }

    public class NowExecChannel : NowChannel
    {
        public event Action<IntPtr, byte[], uint, bool> SessionOutput;

        public uint ServerCapset => 0;

        public bool Execute(ExecStyle style, uint flags, string command, string parameters, string directory, bool wait) => false;
    }

    public class NowClipboardChannel : NowChannel
    {
        public void OnEnter()
        {
        }

        public void OnLeave()
        {
        }
    }

    public class NowFileTransferSession : NowObject
    {
        public NowFileTransferSession(IntPtr handle) : base(handle)
        {
        }

        public ushort ID => (ushort)Handle.ToInt64();

        public string FileName { get; set; }

        public ulong FileSize { get; set; }

        public ulong TransferSize { get; set; }
    }

    public class NowFileTransferChannel : NowChannel
    {
        public event Action<NowFileTransferChannel, NowFileTransferSession> OnSuspend;
        public event Action<NowFileTransferChannel, NowFileTransferSession> OnResume;
        public event Action<NowFileTransferChannel, NowFileTransferSession> OnRetry;
        public event Action<NowFileTransferChannel, NowFileTransferSession> OnAbort;
        public event Action<NowFileTransferChannel, NowFileTransferSession> OnCancel;
        public event Action<NowFileTransferChannel, NowFileTransferSession> OnFinish;
        public event Action<NowFileTransferChannel, NowFileTransferSession> OnUpdate;

        public IntPtr SendFile(string fileName) => IntPtr.Zero;

        public void Cancel(NowFileTransferSession session)
        {
        }

        public void Suspend(NowFileTransferSession session)
        {
        }

        public void Resume(NowFileTransferSession session)
        {
        }

        public NowFileTransferSession GetSessionByID(ushort id) => null;

        public bool TryRetry(string fileName, ushort id, out NowFileTransferSession session)
        {
            session = null;
            return false;
        }
    }

    public class NowDen : NowObject, IDisposable
    {
        private NowDen(string url)
        {
            Url = url;
        }

        public static event Action<string, NowDenState> OnStateChange;

        public static event Func<string, string, string> OnGetAccessToken;

        public string Url { get; }

        public bool OnDemand { get; set; }

        public bool Enabled { get; set; }

        public string AuthContextId { get; set; }

        public static NowDen Get(string url) => new NowDen(url);

        public void EditEnter()
        {
        }

        public void EditLeave()
        {
        }

        /// <summary>Without the engine the Den connection does not start.</summary>
        public void Start()
        {
            OnStateChange?.Invoke(Url, NowDenState.Failed);
        }

        /// <summary>Without the engine no session through the Den can be made.</summary>
        public NowDenError CreateAndTestRdpTcpSession(string host, ref string proxyHost, ref string preconnectionBlob) => NowDenError.NOW_DEN_FAILURE;

        public NowDenError CreateAndTestPwshSession(string host, string user, string password, ref string jetUrl) => NowDenError.NOW_DEN_FAILURE;

        public static string GetErrorMessage(NowDenError error) => WaykMarshaller.GetUtf8String(NativeNow.NowStatus_GetText(NativeNow.NotAvailableStatus));

        public void Dispose()
        {
        }
    }

    public class NowSharee : NowObject, IDisposable
    {
        private readonly NowSettings settings;

        public NowSharee(NowSettings settings)
        {
            this.settings = settings;
        }

        public event Action<NowSharee, NowGraphicsUpdateEventArgs> OnGraphicsUpdate;

        public event Func<string, int, bool> OnAssociateInfo;

        public event Action<NowSharee, string, NowChannel> ChannelOpen;

        public event Action<bool, string> OnTerminated;

        public NowKeyboard Keyboard { get; } = new NowKeyboard();

        public NowCapabilities Capabilities { get; } = new NowCapabilities();

        public NowAuth Auth { get; } = new NowAuth();

        public NowAccess Access { get; } = new NowAccess();

        public NowInput Input { get; } = new NowInput();

        public NowCodec Codec { get; } = new NowCodec();

        public NowSurfaceManager SurfaceManager { get; } = new NowSurfaceManager();

        public NowDen Den { get; set; }

        public uint SurfaceWidth => 0;

        public uint SurfaceHeight => 0;

        public uint Status { get; private set; }

        public bool Connect(string hostname, bool useDen, CancellationToken token)
        {
            Status = NativeNow.NotAvailableStatus;
            return false;
        }

        public void Start()
        {
        }

        public void SendMouseEvent(byte buttons, int x, int y)
        {
        }

        public void SendScrollEvent(byte buttons, int horizontal, int vertical)
        {
        }

        public void SendActionEvent(NowInputActionFlags flags, NowInputAction code)
        {
        }

        public void Close(uint reason)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Daldevel.Wayk.Net.Linux
{
    public static class NowApi
    {
        /// <summary>
        /// Starts the engine: there is none here, so this always answers false.
        /// </summary>
        public static bool Init(string language, string configPath, Enum logLevel, string logPath) => false;
    }
}
