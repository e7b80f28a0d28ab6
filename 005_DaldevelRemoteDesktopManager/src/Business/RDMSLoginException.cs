using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The server refused the login (expired subscription, disabled, locked or unapproved user, ...); the message says why.
    /// </summary>
    public class RDMSLoginException : Exception
    {
        public RDMSLoginException()
        {
        }

        public RDMSLoginException(string message)
            : base(message)
        {
        }

        public RDMSLoginException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
