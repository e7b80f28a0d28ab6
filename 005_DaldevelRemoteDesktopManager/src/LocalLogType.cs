namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of an entry of the local log (stored as its number in the Category column).
    /// Normal, Info, Silent and ErrorSilent are other names used by callers for the same values:
    /// LogManager writes reported errors as Normal, information as Info and silent errors as
    /// Silent; the log views filter on Error, SilentError (ErrorSilent) and Information.
    /// </summary>
    public enum LocalLogType
    {
        Error = 0,
        SilentError = 1,
        Information = 2,
        Debug = 3,

        Normal = Error,
        Silent = SilentError,
        ErrorSilent = SilentError,
        Info = Information,
    }
}
