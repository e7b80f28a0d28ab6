/*
 * Contract implemented by VNCSession. Callers set Configuration, call Connect (0 on success, -1 on
 * failure there) and StartUpdateProcess, then Disconnect. Callbacks are write-only here, and Width
 * and Height are read-only.
 */
namespace Daldevel.NativeSessions
{
    public interface IVNCSession
    {
        VNCConfiguration Configuration { get; set; }

        DesktopSizeChanged DesktopSizeChanged { set; }

        int Height { get; }

        bool IsRunning { get; }

        IMemoryBuffer MemoryBuffer { get; }

        RegionUpdated RegionUpdated { set; }

        ServerClipboardChanged ServerClipboardChanged { set; }

        VerifyCertificate VerifyCertificate { set; }

        int Width { get; }

        void Cancel();

        int Connect();

        void Disconnect();

        void StartUpdateProcess();

        void SendClipboard(string text);

        void SendKeyboardInput(uint keycode, bool down);

        void SendMouseInput(int flags, int x, int y);
    }
}
