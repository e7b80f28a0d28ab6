using Gdk;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The RDP session that the child process serves over the RPC link; the procedures keep the
    /// names and order that <see cref="RDPClientProxyImplementation"/> calls.
    /// </summary>
    public interface IRDPClientProxy
    {
        RDPConfiguration Configuration { get; set; }

        bool IsRunning { get; }

        int Height { get; set; }

        int Width { get; set; }

        RDPConnectionResult Connect();

        void Disconnect();

        void SendClipboard(string text);

        void SendKeyboardInput(Key key, ModifierType state, uint keyValue, ushort hardwareKeycode, bool down);

        void SendKeyboardInput(uint scanCode, int flags);

        void SendKeyboardInput(uint hardwareKeycode, bool down);

        void SendKeyboardInput(char unicodeChar);

        void SendMouseInput(int flags, int x, int y);

        void StartUpdateProcess();
    }
}
