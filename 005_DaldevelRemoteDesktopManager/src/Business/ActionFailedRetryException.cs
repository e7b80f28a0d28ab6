using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A server action failed in a way the user can mend (sign in again, renew, unlock), so the
    /// caller may retry it.
    /// </summary>
    public class ActionFailedRetryException : Exception
    {
        public ActionFailedRetryException()
        {
        }
    }
}
