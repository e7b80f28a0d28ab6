/*
 * Forwards exception handling and exception classification to the static ErrorManager, and keeps
 * no state of its own.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ErrorService : IErrorService
    {
        public string ServiceName
        {
            get
            {
                return "ErrorService";
            }
        }

        public bool HandleError(Exception exception)
        {
            return ErrorManager.HandleError(exception);
        }

        /// <summary>
        /// The generic constraint matches ErrorManager.IsException. The params messages arrive as
        /// one array, so a call with no messages hands the manager an empty array, not null.
        /// </summary>
        public bool IsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            return ErrorManager.IsException<T>(exception, messages);
        }

        public bool IsSqlConnectionTypeException(Exception exception)
        {
            return ErrorManager.IsSqlConnectionTypeException(exception);
        }

        /// <summary>
        /// errorCodes is likewise an empty array when the caller gives no codes.
        /// </summary>
        public bool IsSQLException(Exception exception, params int[] errorCodes)
        {
            return ErrorManager.IsSQLException(exception, errorCodes);
        }
    }
}
