namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Virtual key codes sent by the keyboard simulator.
    /// </summary>
    public enum VirtualKeyCode
    {
        ADD,
        BACK,
        CAPITAL,
        CONTROL,
        DELETE,
        DIVIDE,
        DOWN,
        END,
        ESCAPE,
        F1,
        F10,
        F11,
        F12,
        F13,
        F14,
        F15,
        F16,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        HOME,
        INSERT,
        LEFT,
        MENU,
        MULTIPLY,
        NOOP,
        RETURN,
        RIGHT,
        SHIFT,
        SUBTRACT,
        TAB,
        UP
    }
}
