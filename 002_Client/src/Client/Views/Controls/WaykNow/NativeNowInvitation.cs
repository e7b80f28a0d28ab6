/*
 * P/Invoke bindings to the Wayk native library's invitation functions, all using the Cdecl calling
 * convention. New returns the handle that the other calls take as their first argument.
 */
using System;
using System.Runtime.InteropServices;

namespace Client.Views.Controls.WaykNow
{
    public static class NativeNowInvitation
    {
        [DllImport("DaldevelWayk.so", EntryPoint = "NowInvitation_New", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr New();

        [DllImport("DaldevelWayk.so", EntryPoint = "NowInvitation_SetWaykLink", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetWaykLink(IntPtr invitation, string link);

        [DllImport("DaldevelWayk.so", EntryPoint = "NowInvitation_OpenLink", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OpenLink(IntPtr invitation, string link);

        /// <summary>
        /// GetTargetId and GetDenUrl return raw native pointers rather than strings, and the caller
        /// converts them.
        /// </summary>
        [DllImport("DaldevelWayk.so", EntryPoint = "NowInvitation_GetTargetId", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetTargetId(IntPtr invitation);

        [DllImport("DaldevelWayk.so", EntryPoint = "NowInvitation_GetDenUrl", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetDenUrl(IntPtr invitation);
    }
}
