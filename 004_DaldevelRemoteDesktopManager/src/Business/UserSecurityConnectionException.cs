using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Opening the data source failed on the user's credentials or rights (not on the network), so
    /// going offline does not help.
    /// </summary>
    public class UserSecurityConnectionException : Exception
    {
        public UserSecurityConnectionException(string message) : base(message)
        {
        }
    }
}
