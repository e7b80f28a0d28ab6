/*
 * Gathers named integer values for keyboard and pointer input: keyboard event flags, pointer event
 * flags, keycode source types, three keyboard layout kinds and a lookup table that holds only
 * those layout kinds. All members are static readonly, not const, so they are read at run time and
 * can't appear in switch case labels or attribute arguments. The flag values are single bits meant
 * to be OR-ed together, and some share a bit value across families: for example KBD_FLAGS_RELEASE
 * and PTRFLAGS_DOWN are both 0x8000.
 */
namespace Daldevel.NativeSessions
{
    public class RDPConstants
    {
        /// <summary>
        /// Instances carry no state; every value is reached through the type.
        /// </summary>
        public RDPConstants()
        {
        }
     
        public static readonly int APPLE_KEYBOARD_TYPE_ANSI = 0;
        public static readonly int APPLE_KEYBOARD_TYPE_ISO = 1;
        public static readonly int APPLE_KEYBOARD_TYPE_JIS = 2;
        public static readonly uint APPLE_VK_ANSI_Grave = 50;
        public static readonly uint APPLE_VK_CapsLock = 57;
        public static readonly uint APPLE_VK_ISO_Section = 10;
        /// <summary>
        /// Declared as ushort while the KBD_FLAGS_ values are int, so OR-ing it with one of them
        /// gives an int. It has the same bit value as KBD_FLAGS_EXTENDED.
        /// </summary>
        public static readonly ushort KBDEXT = 0x0100;
        /// <summary>
        /// Keyboard flags combine bitwise: KBD_FLAGS_DOWN | KBD_FLAGS_EXTENDED gives 0x4100, while
        /// KBD_FLAGS_RELEASE | KBD_FLAGS_EXTENDED gives 0x8100.
        /// </summary>
        public static readonly int KBD_FLAGS_DOWN = 0x4000;
        public static readonly int KBD_FLAGS_EXTENDED = 0x0100;
        public static readonly int KBD_FLAGS_RELEASE = 0x8000;
        /// <summary>
        /// Declared as uint, so combining these with an int operand promotes the result to long.
        /// </summary>
        public static readonly uint KEYCODE_TYPE_APPLE = 1;
        public static readonly uint KEYCODE_TYPE_EVDEV = 2;
        /// <summary>
        /// Pointer flags combine the same way: PTRFLAGS_LBUTTON | PTRFLAGS_DOWN gives 0x9000, and
        /// dropping the DOWN bit leaves 0x1000.
        /// </summary>
        public static readonly int PTRFLAGS_DOWN = 0x8000;
        public static readonly int PTRFLAGS_LBUTTON = 0x1000;
        public static readonly int PTRFLAGS_MBUTTON = 0x4000;
        public static readonly int PTRFLAGS_MOVE = 0x0800;
        public static readonly int PTRFLAGS_RBUTTON = 0x2000;
        public static readonly int PTRFLAGS_WHEEL = 0x0200;
        /// <summary>
        /// Set together with PTRFLAGS_WHEEL, so the combination is 0x0300. It has the same bit
        /// value as KBD_FLAGS_EXTENDED, so the event family decides how the bit is read.
        /// </summary>
        public static readonly int PTRFLAGS_WHEEL_NEGATIVE = 0x0100;

        /// <summary>
        /// Position-indexed table whose entries are only the three layout kind values 0, 1 and 2;
        /// an index outside its length throws IndexOutOfRangeException. Static initializers run in
        /// text order, so the three kind fields above must stay declared before this array. If the
        /// array moved above them, the ISO and JIS slots would be filled with 0. readonly fixes
        /// only the array reference, so its elements can still be overwritten at run time.
        /// </summary>
        public static readonly int[] APPLE_KEYBOARDS = {
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_JIS,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ISO,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI,
            APPLE_KEYBOARD_TYPE_ANSI
        };

    }
}
