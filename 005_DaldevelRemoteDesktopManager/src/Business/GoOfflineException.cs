using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data source cannot be reached and the application should switch to offline mode. DisablePrompt: switch without asking the user (the error is already known, e.g. reported by the server).
    /// </summary>
    public class GoOfflineException : Exception
    {
        public GoOfflineException()
        {
        }

        public GoOfflineException(string message)
            : base(message)
        {
        }

        public GoOfflineException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public bool DisablePrompt { get; set; }
    }
}
