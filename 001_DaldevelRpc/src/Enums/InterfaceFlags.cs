/*
 * Bit flags for an interface; bit 0 marks it as implemented.
 */
using System;

namespace Daldevel.Rpc.Enums
{
    [Flags]
    internal enum InterfaceFlags : ushort
    {
        Implemented = 1 << 0
    }
}
