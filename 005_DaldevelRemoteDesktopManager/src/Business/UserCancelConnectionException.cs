using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Thrown when the user cancels while a data source or entry is connecting.
    /// </summary>
    public class UserCancelConnectionException : Exception
    {
        public UserCancelConnectionException()
        {
        }

        public UserCancelConnectionException(string message)
            : base(message)
        {
        }
    }
}
