using System;

namespace Daldevel.Protocols
{
    public delegate void TransferProgressEventHandler(object sender, IntPtr transferId, ulong progress, ulong size);
}
