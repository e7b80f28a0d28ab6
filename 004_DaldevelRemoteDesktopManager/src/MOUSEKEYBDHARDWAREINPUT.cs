using System.Runtime.InteropServices;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The data of an INPUT: one of mouse, keyboard or hardware input, all at the same place, as
    /// in the native input layout. INPUT.Type tells which one holds.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct MOUSEKEYBDHARDWAREINPUT
    {
        [FieldOffset(0)]
        public HARDWAREINPUT Hardware;

        [FieldOffset(0)]
        public KEYBDINPUT Keyboard;

        [FieldOffset(0)]
        public MOUSEINPUT Mouse;
    }
}
