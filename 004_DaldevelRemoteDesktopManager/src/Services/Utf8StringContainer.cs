/*
 * Wraps a .NET string as a zero-terminated UTF-8 buffer in unmanaged memory, passed to native code
 * as an IntPtr and freed on Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class Utf8StringContainer : IDisposable
    {
        public Utf8StringContainer(string str)
        {
            if (str == null)
            {
                // A null string gives a zero handle, which the IntPtr conversion passes on as a
                // null pointer.
                Handle = IntPtr.Zero;
            }
            else
            {
                var bytes = Encoding.UTF8.GetBytes(str);
                // One extra byte holds the terminating zero: "é" encodes to 2 bytes, so 3 are
                // allocated.
                Handle = Marshal.AllocHGlobal(bytes.Length + 1);
                Marshal.Copy(bytes, 0, Handle, bytes.Length);
                Marshal.WriteByte(Handle + bytes.Length, 0);
            }
        }

        public IntPtr Handle { get; protected set; }

        public static implicit operator IntPtr(Utf8StringContainer container)
        {
            if (container == null)
            {
                return IntPtr.Zero;
            }
            else
            {
                return container.Handle;
            }
        }

        public static implicit operator Utf8StringContainer(string str)
        {
            // Each implicit conversion allocates a new buffer, and only Dispose frees it.
            return new Utf8StringContainer(str);
        }

        public virtual void Dispose()
        {
            // Zeroing the handle after freeing makes a second Dispose do nothing; a container
            // built from null frees nothing.
            if (Handle != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Handle);
                Handle = IntPtr.Zero;
            }
        }
    }
}
