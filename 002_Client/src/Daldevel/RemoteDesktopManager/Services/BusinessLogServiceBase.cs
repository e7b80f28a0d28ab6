using System;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Logging as the business layer asks for it (BusinessManager.LogService); each client writes
    /// to its own log.
    /// </summary>
    public abstract class BusinessLogServiceBase
    {
        public abstract void LogDebug(string message, DebugLevel level = DebugLevel.Normal);

        public abstract void LogDebug(Exception exception);

        public abstract void LogError(Exception exception);

        public abstract void LogError(string title, string message, LogMessageCategory category, Guid? contextId = null);

        public abstract void LogInfo(string message);

        public abstract void LogSilentError(Exception exception);

        public abstract void LogSilentError(string message);

        public abstract void LogValidationError(ValidationLogMessage logMessage);

        public abstract void ShowErrorMessage(string message);
    }
}
