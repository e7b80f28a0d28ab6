/*
 * Extends a Drive action with a transfer type, a name, and progress counters that only
 * UpdateProgress can change.
 */
using Google.Apis.Drive.v3.Data;

namespace RemoteDesktopManager.GoogleDrive
{
    public class GoogleDriveTransferAction : GoogleDriveAction
    {
        public GoogleDriveTransferAction(string actionID, GoogleDriveActionType actionType, GoogleDriveTransferType transferType, string name)
            : base(actionID, actionType)
        {
            GoogleDriveTransferType = transferType;
            Name = name;
        }
        public GoogleDriveTransferType GoogleDriveTransferType { get; private set; }
        public string Name { get; private set; }
        public ulong Progress { get; private set; }
        public ulong Size { get; private set; }

        /// <summary>
        /// Replaces both counters in one call, so progress and total size are reported together;
        /// neither value is checked against the other.
        /// </summary>
        public void UpdateProgress(ulong progress, ulong size)
        {
            Progress = progress;
            Size = size;
        }
    }
}
