using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Bits of KEYBDINPUT.Flags in the INPUT records that the keyboard simulator dispatches.
    /// </summary>
    [Flags]
    public enum KeyboardInputFlag : uint
    {
        KeyUp = 0x2
    }
}
