// Stand-in for Daldevel.Wayk.Native, the binding of the Wayk Now engine (a native library that is
// not here): the calls, enums and structs the Wayk views use. With no engine, texts come back as
// given, and no invitation or surface exists.
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    public enum NowAuthType : byte
    {
        None,
        Password,
        Credentials,
        Otp,
        Certificate,
        AccessToken,
        Friendly
    }

    public enum WaykAccessControl : ushort
    {
        Viewing,
        Interact,
        Clipboard,
        FileTransfer,
        RemoteExec,
        Chat,
        RemoteExecution = RemoteExec
    }

    [Flags]
    public enum NowInputActionFlags : ushort
    {
        None = 0,
        Up = 1
    }

    public enum NowInputAction : ushort
    {
        None,
        CtrlAltDel
    }

    public enum NowQualityMode : uint
    {
        Low,
        Medium,
        High
    }

    public enum NowLoginSessionType : uint
    {
        Console,
        Remote
    }

    public enum ExecStyle
    {
        Run,
        CommandLine,
        StartProcess,
        Batch,
        Shell,
        PowerShell,
        AppleScript
    }

    /// <summary>
    /// The execution styles a server offers, one bit each in its exec capset.
    /// </summary>
    [Flags]
    public enum WaykExecCap : uint
    {
        Run = 0x01,
        Cmd = 0x02,
        Process = 0x04,
        Batch = 0x08,
        Shell = 0x10,
        PowerShell = 0x20,
        AppleScript = 0x40
    }

    public struct NativeNowInputActionDef
    {
        public NowInputAction code;
        public NowInputActionFlags flags;
    }

    /// <summary>
    /// The parameters of a remote execution session; the program only keeps one.
    /// </summary>
    public struct NowExecSessionParameters
    {
    }

    public struct NowSurfaceDefStruct
    {
        public ushort surfaceId;
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public enum NowDenError
    {
        NOW_DEN_SUCCESS,
        NOW_DEN_FAILURE
    }

    /// <summary>
    /// A string handed to the engine as UTF-8 in unmanaged memory.
    /// </summary>
    public sealed class NativeUtf8String : IDisposable
    {
        private NativeUtf8String(string value)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty);
            Handle = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, Handle, bytes.Length);
            Marshal.WriteByte(Handle, bytes.Length, 0);
        }

        public IntPtr Handle { get; private set; }

        public static implicit operator NativeUtf8String(string value) => new NativeUtf8String(value);

        public static implicit operator IntPtr(NativeUtf8String value) => value?.Handle ?? IntPtr.Zero;

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Handle);
                Handle = IntPtr.Zero;
            }
        }
    }

    public static class WaykMarshaller
    {
        public static string GetUtf8String(IntPtr value)
        {
            if (value == IntPtr.Zero)
            {
                return string.Empty;
            }
            int length = 0;
            while (Marshal.ReadByte(value, length) != 0)
            {
                length++;
            }
            var bytes = new byte[length];
            Marshal.Copy(value, bytes, 0, length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }

    public static class NativeNow
    {
        /// <summary>The status a sharee reports when there is no engine.</summary>
        public const uint NotAvailableStatus = 0xFFFF;

        private static readonly NativeUtf8String NotAvailableText = "The Wayk Now engine is not available on this system.";

        public static IntPtr NowI18n_Get(bool create) => IntPtr.Zero;

        public static void NowI18n_SetLanguage(IntPtr i18n, IntPtr language)
        {
        }

        public static void NowI18n_Init(IntPtr i18n)
        {
        }

        public static IntPtr NowInvitation_New() => IntPtr.Zero;

        public static IntPtr NowStatus_GetText(uint status) => NotAvailableText.Handle;

        public static uint NowTie_GetVirtualKeyCodeFromKeyCode(uint keyCode, int keyboardType) => keyCode;

        /// <summary>Translation: without the engine's catalog a text is its own translation.</summary>
        public static IntPtr NowT(NativeUtf8String text) => text.Handle;
    }

    public static class NativeNowInvitation
    {
        public static void SetWaykLink(IntPtr invitation, string link)
        {
        }

        public static int OpenLink(IntPtr invitation, string link) => -1;

        public static IntPtr GetDenUrl(IntPtr invitation) => IntPtr.Zero;
    }
}
