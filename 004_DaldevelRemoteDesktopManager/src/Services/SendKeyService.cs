/*
 * Keystroke service in which plain key strings go to the Windows Forms SendKeys class, while
 * connection-bound sequences and the Enter key go through SendKeyManager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class SendKeyService : ISendKeyService
    {
        public string ServiceName => "SendKeyService";

        public void Send(string keys)
        {
            // SendKeys.Send types into whichever window is active and needs the calling thread to
            // run a message loop.
            System.Windows.Forms.SendKeys.Send(keys);
        }

        public void Send(string sequence, int delay, int commandDelay, Connection connection, bool includePassword)
        {
            SendKeyManager.Send(sequence, delay, commandDelay, connection, includePassword);
        }

        public void SendEnter()
        {
            SendKeyManager.SendEnter();
        }
    }
}
