/*
 * Clipboard contract for both plain text and connections. Copying connections takes the items, the
 * current selection and copy parameters, while Paste takes a group name and returns a Connection
 * array.
 */
using Daldevel.RemoteDesktopManager.Business;
using Client;
using Daldevel.RemoteDesktopManager.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IClipboardService : IService
    {
        bool CanPaste { get; }
        void Copy(Business.Connection[] connections, Business.Connection[] currentSelection, ConnectionCopyParameters copyParameters);
        bool Copy(string value);        
        /// <summary>
        /// showEmptyMessage defaults to false; the string Copy, CopySecure and SetText each return
        /// a bool.
        /// </summary>
        bool CopySecure(string value, bool showEmptyMessage = false);
        string GetText();
        Business.Connection[] Paste(string currentGroup);
        bool SetText(string value);
    }
}
