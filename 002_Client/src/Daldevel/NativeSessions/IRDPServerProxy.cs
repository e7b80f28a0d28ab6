using System;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Calls the RDP child process makes back into this process over the RPC link.
    /// </summary>
    public interface IRDPServerProxy
    {
        /// <summary>
        /// Asks for credentials; the child receives the changed values and the answer.
        /// </summary>
        bool OnAuthentication(ref string username, ref string password, ref string domain);

        /// <summary>
        /// The session has ended.
        /// </summary>
        void OnDisconnectionCompleted();

        /// <summary>
        /// A rectangle of the shared frame buffer was redrawn.
        /// </summary>
        void OnRegionUpdated(int x, int y, int width, int height);

        /// <summary>
        /// The remote desktop changed its size.
        /// </summary>
        void OnDesktopSizeChanged(int width, int height);

        /// <summary>
        /// The session reported an error code.
        /// </summary>
        void OnErrorCodeReceived(int code);

        /// <summary>
        /// The server clipboard holds new text.
        /// </summary>
        void OnServerClipboard(string text);

        /// <summary>
        /// A new cursor stands in the shared memory segment named by its ID.
        /// </summary>
        void OnNewCursor(uint id, long data, int x, int y, int w, int h, int hotX, int hotY);

        /// <summary>
        /// A cursor is freed; returns its handle, or 0.
        /// </summary>
        Int64 OnFreeCursor(uint id);

        /// <summary>
        /// The cursor with the given ID is shown.
        /// </summary>
        void OnSetCursor(uint id);

        /// <summary>
        /// The default cursor is shown.
        /// </summary>
        void OnDefaultCursor();
    }
}
