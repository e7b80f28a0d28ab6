/*
 * Menu actions for a Wayk session control, covering zoom, file transfer, remote execution, chat
 * and close, plus settable switches for file transfer, chat and remote execution.
 */
using Daldevel.RemoteDesktopManager;

namespace Client.Views.Controls.WaykNow
{
    public enum GtkMouseButtons
    {
        None,
        Left,
        Middle,
        Right
    }

    public interface IWaykMenu
    {
        Sessions.WaykControl Control { get; }

        bool FileTransferEnabled { get; set; }
        bool ChatEnabled { get; set; }
        bool RemoteExecutionEnabled { get; set; }

        void MnuZoomAuto();
        void MnuZoomIn();
        void MnuZoomOut();
        void MnuZoomInitial();

        void MnuFileTransferSendFile();

        void MnuShowFileTransferOrRemoteExecution();
        void MnuExecs(WaykRemoteExecutionType type);

        void MnuShowChat();
        void MnuClose();
    }

    /// <summary>
    /// A flags enum, so buttons combine bitwise: Left and Right together give 3, unlike the plain
    /// GtkMouseButtons.
    /// </summary>
    [System.Flags]
    public enum WaykMouseButtons : byte
    {
        None = 0,
        Left = 1,
        Right = 2,
        Middle = 4,
    }
}
