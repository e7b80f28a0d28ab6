/*
 * Wraps a named POSIX shared-memory region as an IMemoryBuffer. NewInstanceCreate asks the native
 * library to create the region, maps it read-write and marks the instance as its owner.
 * NewInstanceRead opens an existing region by the same name and maps it read-only. Both return
 * null on a non-positive size or on a failed open or map. Dispose unmaps the region, and only the
 * creating instance removes the name. Lock is a per-instance object that callers can use to
 * coordinate access.
 */
using System;
using System.Runtime.InteropServices;
using Mono.Unix.Native;

namespace Daldevel.NativeSessions
{
    public class SharedMemoryBuffer : IMemoryBuffer
    {
        [DllImport("lib/libPosix", EntryPoint = "csharp_create_shared_buffer", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CreateSharedBuffer(string name, int size);

        [DllImport("lib/libPosix", EntryPoint = "csharp_destroy_shared_buffer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DestroySharedBuffer(string name);

        [DllImport("lib/libPosix", EntryPoint = "csharp_open_shared_buffer", CallingConvention = CallingConvention.Cdecl)]
        private static extern int OpenSharedBuffer(string name);

        public IntPtr Handle { get; private set; }

        public object Lock { get; }

        public string Name { get; private set; }

        public int Size { get; private set; }

        private bool unlink;

        private SharedMemoryBuffer()
        {
            Lock = new object();
        }

        public static IMemoryBuffer NewInstanceCreate(string name, int size)
        {
            if (size <= 0)
                return null;

            // A leading slash is added to the name, so "frame" becomes "/frame". unlink marks this
            // instance as the owner whose Dispose removes the name.
            var instance = new SharedMemoryBuffer { Size = size, unlink = true, Name = $"/{name}" };

            var fd = CreateSharedBuffer(instance.Name, instance.Size);

            if (fd < 0)
                return null;

            // MAP_SHARED makes writes visible to every process that maps the same name. Failure
            // returns -1, which is why the check below tests both -1 and zero.
            instance.Handle = Syscall.mmap(IntPtr.Zero, (ulong)size, MmapProts.PROT_READ | MmapProts.PROT_WRITE, MmapFlags.MAP_SHARED, fd, 0);

            if (instance.Handle == IntPtr.Zero || instance.Handle == new IntPtr(-1))
                return null;

            // Closing the descriptor leaves the mapping in place, because POSIX keeps a mapping
            // valid after its descriptor is closed.
            Syscall.close(fd);

            return instance;
        }

        public static IMemoryBuffer NewInstanceRead(string name, int size)
        {
            if (size <= 0)
                return null;

            var instance = new SharedMemoryBuffer { Size = size, Name = $"/{name}" };

            var fd = OpenSharedBuffer(instance.Name);

            if (fd < 0)
                return null;

            // Reader side: PROT_READ only, so a write through Handle faults. size must not exceed
            // what the creator allocated.
            instance.Handle = Syscall.mmap(IntPtr.Zero, (ulong)size, MmapProts.PROT_READ, MmapFlags.MAP_SHARED, fd, 0);

            if (instance.Handle == IntPtr.Zero || instance.Handle == new IntPtr(-1))
                return null;

            Syscall.close(fd);

            return instance;
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                Syscall.munmap(Handle, (ulong)Size);
                Size = 0;
            }

            // Only the creator removes the name, so readers disposing first don't pull the region
            // away from the others.
            if (unlink)
            {
                DestroySharedBuffer(Name);
            }
        }
    }
}
