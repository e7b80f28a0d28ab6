// Stand-in for Daldevel.SpiceworksManagement, the maker's client of the Spiceworks help desk
// service (not here): the two events LogManager listens to. Nothing in the program calls the
// service, so they are never raised.
using System;

namespace Daldevel.SpiceworksManagement
{
    public static class SpiceworksManager
    {
        public static event EventHandler<LogEventArgs> OnLogSilent;

        public static event EventHandler<ApiEventArgs> OnApiError;

        public class LogEventArgs : EventArgs
        {
            public LogEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }

        public class ApiEventArgs : EventArgs
        {
            public ApiEventArgs(string message)
            {
                Message = message;
            }

            public string Message { get; }
        }
    }
}
