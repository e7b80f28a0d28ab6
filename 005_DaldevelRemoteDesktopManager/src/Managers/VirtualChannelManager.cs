namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using Newtonsoft.Json;

    /// <summary>
    /// Sends messages from inside a remote desktop session to the client that opened it, on a
    /// static virtual channel of the current session (the Windows terminal services API). Where
    /// there is no such channel (any other system), the message is logged as not sent.
    /// </summary>
    public static class VirtualChannelManager
    {
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        private const int WTS_CURRENT_SESSION = -1;

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern IntPtr WTSVirtualChannelOpen(IntPtr server, int sessionId, [MarshalAs(UnmanagedType.LPStr)] string virtualName);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSVirtualChannelWrite(IntPtr channelHandle, byte[] buffer, int length, out int bytesWritten);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSVirtualChannelClose(IntPtr channelHandle);

        /// <summary>
        /// The message goes as UTF-8 JSON. False when the channel cannot be opened or written.
        /// </summary>
        public static bool SendMessage(string channelName, object message)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                LogManager.LogDebug($"Virtual channel '{channelName}' is not available on this system; message not sent.");
                return false;
            }

            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            var handle = WTSVirtualChannelOpen(WTS_CURRENT_SERVER_HANDLE, WTS_CURRENT_SESSION, channelName);
            if (handle == IntPtr.Zero)
            {
                LogManager.LogDebug($"Unable to open virtual channel '{channelName}' (error {Marshal.GetLastWin32Error()}).");
                return false;
            }

            try
            {
                return WTSVirtualChannelWrite(handle, data, data.Length, out int written) && written == data.Length;
            }
            finally
            {
                WTSVirtualChannelClose(handle);
            }
        }
    }
}
