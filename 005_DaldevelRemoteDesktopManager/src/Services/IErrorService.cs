/*
 * Handles exceptions and classifies them. IsException<T> restricts T to Exception types and
 * accepts any number of message strings, and IsSQLException accepts any number of int error codes.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IErrorService : IService
    {
        bool HandleError(Exception exception);
        bool IsException<T>(Exception exception, params string[] messages) where T : Exception;
        bool IsSqlConnectionTypeException(Exception exception);
        bool IsSQLException(Exception exception, params int[] errorCodes);
    }
}
