using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// No Internet connection is available to reach an online data source.
    /// </summary>
    public class NoInternetException : Exception
    {
        public NoInternetException()
        {
        }

        public NoInternetException(string message)
            : base(message)
        {
        }

        public NoInternetException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
