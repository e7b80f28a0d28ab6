using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A vault's root entry is missing or would be duplicated (a vault has exactly one root).
    /// </summary>
    public class RootException : Exception
    {
        public RootException()
        {
        }

        public RootException(string message)
            : base(message)
        {
        }

        public RootException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
