namespace Client.Views.Controls.WaykNow
{
    public enum WaykFileTransferState
    {
        Pending,
        InProgress,
        Paused,
        Finished,
        Cancelled,
        FILE_TRANSFER_STATE_KILLED
    }
}
