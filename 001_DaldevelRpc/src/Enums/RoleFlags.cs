/*
 * Bit flags for a peer's roles, carried in the handshake as a ushort.
 */
using System;

namespace Daldevel.Rpc.Enums
{
    [Flags]
    public enum RoleFlags : ushort
    {
        Callee = 1 << 0,
        Caller = 1 << 1,
    }
}
