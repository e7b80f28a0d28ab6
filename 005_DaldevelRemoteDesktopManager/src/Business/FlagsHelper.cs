/*
 * Tests, sets and clears bits of a flags value by boxing it to object and unboxing it as int. T
 * must therefore be an int-backed enum or int itself, because any other type throws
 * InvalidCastException when unboxed.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public static class FlagsHelper
    {
        public static bool IsSet<T>(T flags, T flag) where T : struct
        {
            int flagsValue = (int)(object)flags;
            int flagValue = (int)(object)flag;

            // Any shared bit counts, so a zero flag always gives false.
            return (flagsValue & flagValue) != 0;
        }

        public static void Set<T>(ref T flags, T flag) where T : struct
        {
            int flagsValue = (int)(object)flags;
            int flagValue = (int)(object)flag;

            flags = (T)(object)(flagsValue | flagValue);
        }

        public static void Unset<T>(ref T flags, T flag) where T : struct
        {
            int flagsValue = (int)(object)flags;
            int flagValue = (int)(object)flag;

            // For example, flags 0b0110 with flag 0b0010 gives 0b0100.
            flags = (T)(object)(flagsValue & ~flagValue);
        }
    }
}
