/*
 * Receives the calls that the sandboxed RDP child makes over the RPC server, where RDPProcess
 * registers it as callee, and forwards each one to a delegate property that SandboxedRDPSession
 * sets. A call whose delegate is unset does nothing, and the two methods that return a value then
 * give false and 0. For a new cursor, a shared memory segment is opened under the cursor id and
 * its handle is passed to the delegate.
 */
using System;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Server proxy class, wraps delegate callbacks
    /// </summary>
    public class RDPServerProxy : IRDPServerProxy
    {
        #region IRDPServerProxy interface implementation
        /// <inheritdoc />
        public OnAuthentication OnAuthenticationCallback { get; set; }

        /// <inheritdoc />
        public ServerClipboardChanged ClipboardUpdatedCallback { get; set; }

        /// <inheritdoc />
        public DesktopSizeChanged DesktopSizeChangedCallback { get; set; }

        /// <inheritdoc />
        public OnDisconnectionCompleted DisconnectionCompletedCallback { get; set; }

        /// <inheritdoc />
        public ErrorCodeReceived ErrorCodeReceivedCallback { get; set; }

        /// <inheritdoc />
        public RegionUpdated RegionUpdatedCallback { get; set; }

        /// <inheritdoc />
        public OnNewCursor NewCursorCallback { get; set; }

        /// <inheritdoc />
        public OnFreeCursor FreeCursorCallback { get; set; }

        /// <inheritdoc />
        public OnSetCursor SetCursorCallback { get; set; }

        /// <inheritdoc />
        public OnDefaultCursor DefaultCursorCallback { get; set; }

        /// <inheritdoc />
        public bool OnAuthentication(ref string username, ref string password, ref string domain)
        {
            // The ref arguments let the callback fill in the credentials, which then travel back
            // to the caller; without a callback the answer is false and the values stay as given.
            return OnAuthenticationCallback?.Invoke(ref username, ref password, ref domain) ?? false;
        }

        /// <inheritdoc />
        public void OnDisconnectionCompleted()
        {
            DisconnectionCompletedCallback?.Invoke();
        }

        /// <inheritdoc />
        public void OnRegionUpdated(int x, int y, int width, int height)
        {
            RegionUpdatedCallback?.Invoke(x, y, width, height);
        }

        /// <inheritdoc />
        public void OnDesktopSizeChanged(int width, int height)
        {
            DesktopSizeChangedCallback?.Invoke(width, height);
        }

        /// <inheritdoc />
        public void OnErrorCodeReceived(int code)
        {
            ErrorCodeReceivedCallback?.Invoke(code);
        }

        /// <inheritdoc />
        public void OnServerClipboard(string text)
        {
            ClipboardUpdatedCallback?.Invoke(text);
        }

        /// <inheritdoc />
        public void OnNewCursor(uint id, long data, int x, int y, int w, int h, int hotX, int hotY)
        {
            if (NewCursorCallback != null)
            {
                // The segment is named by the cursor id in decimal and sized at four bytes per
                // pixel, so a 32 by 32 cursor gives 32*32*4 = 4096 bytes; nothing is opened when
                // no callback is set.
                var memoryBuffer = SharedMemoryBuffer.NewInstanceRead(id.ToString(), w * h * 4);
                NewCursorCallback(id, memoryBuffer.Handle, x, y, w, h, hotX, hotY);
            }
        }

        /// <inheritdoc />
        public Int64 OnFreeCursor(uint id)
        {
            if (FreeCursorCallback != null)
            {
                IntPtr cursorH = FreeCursorCallback(id);
                // The handle from the callback goes back as a 64-bit integer; a zero handle and a
                // missing callback both give 0.
                return cursorH != IntPtr.Zero ? cursorH.ToInt64(): 0;
            }

            return 0;
        }

        /// <inheritdoc />
        public void OnSetCursor(uint id)
        {
            SetCursorCallback?.Invoke(id);
        }

        /// <inheritdoc />
        public void OnDefaultCursor()
        {
            DefaultCursorCallback?.Invoke();
        }
        #endregion
    }
}
