/*
 * The top two bits of a message header's flags mark a response and a failure.
 */
using System;

namespace Daldevel.Rpc.Enums
{
    [Flags]
    internal enum HeaderFlags : ushort
    {
        Response = 1 << 14,
        Failure = 1 << 15
    }
}
