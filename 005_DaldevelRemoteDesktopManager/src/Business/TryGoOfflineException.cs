using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A failure reaching the data source after which the user may be offered the offline mode.
    /// </summary>
    public class TryGoOfflineException : Exception
    {
        public TryGoOfflineException()
        {
        }

        public TryGoOfflineException(string message)
            : base(message)
        {
        }

        public TryGoOfflineException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
