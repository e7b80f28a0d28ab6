/*
 * Forwards exception handling and exception classification calls to ErrorService and returns its
 * boolean answers unchanged.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class ErrorManager
    {
        internal static bool HandleError(Exception exception)
        {
            return ErrorService.HandleError(exception);
        }

        /// <summary>
        /// messages is a params array, so a call with no messages passes an empty array rather than
        /// null. T must derive from Exception.
        /// </summary>
        internal static bool IsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            return ErrorService.IsException<T>(exception, messages);
        }

        internal static bool IsSqlConnectionTypeException(Exception exception)
        {
            return ErrorService.IsSqlConnectionTypeException(exception);
        }

        /// <summary>
        /// errorCodes is params too: IsSQLException(ex) sends an empty int array, and
        /// IsSQLException(ex, 1, 2) sends {1, 2}.
        /// </summary>
        internal static bool IsSQLException(Exception exception, params int[] errorCodes)
        {
            return ErrorService.IsSQLException(exception, errorCodes);
        }
    }
}
