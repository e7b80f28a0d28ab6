namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CompletionCode
    {
        Success,
        Ok,
        OK,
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
