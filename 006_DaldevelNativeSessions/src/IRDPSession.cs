/*
 * Contract for an RDP session. It holds a configuration, a shared memory buffer, and callback
 * properties for authentication, cursor, resize, region, clipboard and error events. Around these
 * sit methods to connect, disconnect, start updates and send input. Keyboard input comes in four
 * overloads: a Gdk key event with modifiers and hardware keycode, a scan code with flags, a raw
 * hardware keycode with a down flag, or a single Unicode character.
 */
using Gdk;

namespace Daldevel.NativeSessions
{
    public interface IRDPSession
    {
        RDPConfiguration Configuration { get; set; }

        IMemoryBuffer MemoryBuffer { get; }

        OnAuthentication OnAuthentication { get; set; }

        OnDefaultCursor OnDefaultCursor { get; set; }

        OnDisconnectionCompleted OnDisconnectionCompleted { get; set; }

        DesktopSizeChanged OnDesktopSizeChanged { get; set; }

        OnFreeCursor OnFreeCursor { get; set; }

        ErrorCodeReceived ErrorCodeReceived { get; set; }

        OnNewCursor OnNewCursor { get; set; }

        OnSetCursor OnSetCursor { get; set; }

        RegionUpdated OnRegionUpdated { get; set; }

        /// <summary>
        /// Write-only, unlike the other callback properties.
        /// </summary>
        ServerClipboardChanged ServerClipboardChanged { set; }

        int Height { get; set; }

        bool IsRunning { get; }

        int Width { get; set; }

        void Disconnect();

        void StartUpdateProcess();

        void SendKeyboardInput(Key key, ModifierType state, uint keyValue, ushort hardwareKeycode, bool down);

        void SendKeyboardInput(uint scanCode, int flags);

        void SendKeyboardInput(uint hardwareKeycode, bool down);

        void SendKeyboardInput(char unicodeChar);

        void SendMouseInput(int flags, int x, int y);

        void SendClipboard(string text);

        /// <summary>
        /// Returns an RDPConnectionResult rather than the int status used by IVNCSession.
        /// </summary>
        RDPConnectionResult Connect();
    }
}
