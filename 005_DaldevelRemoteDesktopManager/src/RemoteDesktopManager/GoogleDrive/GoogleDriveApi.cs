/*
 * Google Drive enums numbered implicitly from 0 in declaration order, so Move is 3 in
 * GoogleDriveActionType but 0 in GoogleDriveFileOperation, and casting between the two changes
 * meaning.
 */
namespace RemoteDesktopManager.GoogleDrive
{
    public enum GoogleDriveActionType
    {
        Transfer,
        List,
        Delete,
        Move,
        NewDir,
        Rename,
        Copy
    }

    public enum GoogleDriveResultType
    {
        Success,
        Error
    }

    public enum GoogleDriveFileOperation { Move, Copy }

    public enum GoogleDriveTransferType
    {
        Download,
        Upload
    }
}
