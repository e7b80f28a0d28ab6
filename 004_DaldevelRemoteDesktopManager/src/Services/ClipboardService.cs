using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Clipboard service. Text goes through the static ClipboardManager; entries are copied to the
    /// clipboard as their XML and pasted back from it.
    /// </summary>
    public class ClipboardService : IClipboardService
    {
        public bool CanPaste => ClipboardManager.CanPaste;

        public string ServiceName => "ClipboardService";

        /// <summary>
        /// Puts copies of the entries (made with the copy parameters) on the clipboard.
        /// </summary>
        public void Copy(Connection[] connections, Connection[] currentSelection, ConnectionCopyParameters copyParameters)
        {
            var copies = connections.Select(connection => connection.Copy(copyParameters)).ToArray();
            ClipboardManager.SetText(SerializationManager.SaveObjectToString(copies));
        }

        public bool Copy(string value)
        {
            return ClipboardManager.Copy(value);
        }

        public bool CopySecure(string value, bool showEmptyMessage = false)
        {
            return ClipboardManager.CopySecure(value, showEmptyMessage);
        }

        public string GetText()
        {
            return ClipboardManager.GetText();
        }

        /// <summary>
        /// The entries on the clipboard, put in the given folder; none when the clipboard holds no
        /// entries.
        /// </summary>
        public Connection[] Paste(string currentGroup)
        {
            var connections = SerializationManager.LoadObjectFromString<Connection[]>(ClipboardManager.GetText(), true);
            if (connections == null)
            {
                return new Connection[0];
            }

            foreach (var connection in connections)
            {
                connection.Group = currentGroup;
            }

            return connections;
        }

        public bool SetText(string value)
        {
            return ClipboardManager.SetText(value);
        }
    }
}
