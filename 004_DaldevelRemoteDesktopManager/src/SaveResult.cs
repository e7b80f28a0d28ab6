namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Result of saving an entry or account.
    /// </summary>
    public enum SaveResult
    {
        DuplicateLoginEmail,
        Error,
        Failed,
        InvalidSessionKey,
        MaxSizeError,
        MaximumAttachmentSizeReached,
        Modified,
        NotNeeded,
        OK,
        Overwritten,
        Save,
        Saved,
        Success,

        // Other names for the same values.
        Ok = OK,
        Succeed = Success,
        Sucess = Success
    }
}
