/*
 * Unmanaged buffer: size, native pointer, and a lock for sharing access.
 */
using System;

namespace Daldevel.NativeSessions
{
    public interface IMemoryBuffer
    {
        int Size { get; }

        IntPtr Handle { get; }

        object Lock { get; }

        void Dispose();
    }
}
