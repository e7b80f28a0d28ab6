using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Use this class to give out a handle to the security string for p/invoke calls. The best practice use
    /// of this is with a using statement around it. This will guarantee the zero-freeing of the memory
    /// allocated unmanaged.
    /// </summary>
    internal sealed class SecureStringHandle : IDisposable
    {
        #region construction
        public SecureStringHandle(SecureString secureString)
        {
            SecureString = secureString;
        }
        #endregion
        #region fields

        /// <summary>
        /// Null means not yet allocated; IntPtr.Zero means freed or no source string.
        /// </summary>
        private IntPtr? value;
        #endregion

        #region properties

        /// <summary>
        /// The source secure string
        /// </summary>
        public SecureString SecureString { get; private set; }

        /// <summary>
        /// Allocates unmanaged memory on first read, and Dispose frees it with zeroing.
        /// </summary>
        public IntPtr Value => value ?? InitializeHandle();
        #endregion
        #region methods
        /// <summary>
        /// The caller owns this copy and must free it; Dispose does not release it.
        /// </summary>
        public IntPtr CreateCopy()
        {
            return Marshal.SecureStringToGlobalAllocUnicode(SecureString.Copy());
        }

        public void Dispose()
        {
            if (value.HasValue && value.Value != IntPtr.Zero)
            {
                Marshal.ZeroFreeGlobalAllocUnicode(value.Value);

                // Reset to Zero so a second Dispose does not free the memory twice.
                value = IntPtr.Zero;
            }

            SecureString = null;

        }

        private IntPtr InitializeHandle()
        {
            value = SecureString == null
                ? IntPtr.Zero
                : Marshal.SecureStringToGlobalAllocUnicode(SecureString);

            return value.Value;
        }
        #endregion
    }

    public static class SecureStringHelper
    {
        public static SecureString FromString(string str)
        {
            if (str == null)
            {
                return null;
            }

            // warning SecureString it's not secure anymore because we pass insecure str as parameter
            SecureString result = new SecureString();
            // Each char is appended in turn, so an empty string gives an empty SecureString and
            // not null.
            foreach (char c in str)
            {
                result.AppendChar(c);
            }

            return result;
        }

        public static string ToString(SecureString secureString)
        {
            if (secureString == null)
            {
                return null;
            }

            // The unmanaged buffer lives only for this using block; PtrToStringUni copies it into
            // a managed string before it is zeroed and freed.
            using (SecureStringHandle handle = new SecureStringHandle(secureString))
            {
                return Marshal.PtrToStringUni(handle.Value);

            }
        }

    }
}
