/*
 * Packed, byte-aligned managed copy of the display info passed to DisplayInfo2Callback. VNCSession
 * copies it with Marshal.PtrToStructure and indexes the fixed 25-entry displays array directly
 * with the selected index.
 */
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DisplayInfo2
    {
        public ushort version;

        public ushort globalDisplayWidth;
        public ushort globalDisplayHeight;

        public ushort globalBackingWidth;
        public ushort globalBackingHeight;

        public int displayId;

        public uint displayFlags;

        public ushort numberOfDisplays;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public Display2[] displays;
    }
}
