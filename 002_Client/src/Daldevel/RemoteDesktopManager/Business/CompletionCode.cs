namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CompletionCode
    {
        Success,
        Ok = Success,
        OK = Success,
        ErrorPassphraseNeeded,
        ErrorWrongPassphrase,
        ErrorFileFormatInvalid,
        Aborted,
        ConnectionFailed,
        Error,
        ClientTimeout,
        ExceptionOccurred,
        ServerConnectionFailed,
        GeneralError
    }
}
