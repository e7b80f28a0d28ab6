/*
 * Holds a block of unmanaged process memory from Marshal.AllocHGlobal behind the same
 * IMemoryBuffer shape as the shared buffer, with null returned for a non-positive size. Dispose
 * frees the block and zeroes Handle and Size, so a second call returns early without freeing
 * twice.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
    public class UnmanagedMemoryBuffer : IMemoryBuffer
    {
        public int Size { get; private set; }

        public IntPtr Handle { get; private set; }

        public object Lock { get; private set; }

        private UnmanagedMemoryBuffer()
        {
            Lock = new object();
        }

        public void Dispose()
        {
            if (Handle == IntPtr.Zero)
                return;

            Marshal.FreeHGlobal(Handle);
            Handle = IntPtr.Zero;
            Size = 0;
        }

        public static IMemoryBuffer NewInstance(int size)
        {
            if (size <= 0)
                return null;

            var instance = new UnmanagedMemoryBuffer { Size = size, Handle = Marshal.AllocHGlobal(size) };

            if (instance.Handle == IntPtr.Zero)
                return null;

            return instance;
        }
    }
}
