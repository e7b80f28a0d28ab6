/*
 * Collects sync messages one per line and returns them as a single text block through Message.
 */
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SyncConnectionLog
    {
        public string Message => messages.ToString();

        private readonly StringBuilder messages = new StringBuilder();

        public void AddMessage(string message)
        {
            messages.AppendLine(message);
        }
    }
}
