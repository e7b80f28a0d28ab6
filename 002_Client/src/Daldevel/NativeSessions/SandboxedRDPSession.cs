using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using System;

namespace Daldevel.NativeSessions
{

    /// <summary>
    /// Sandboxed RDP session to handle the RDP session to a child process.
    /// </summary>
    public class SandboxedRDPSession : IRDPSession
    {
        #region Members
        /// <summary>
        /// Set by Disconnect so the later status change is not reported as a cancelled connection.
        /// </summary>
        private bool disconnecting;

        /// <summary>
        /// RDP process to call. 
        /// </summary>
        private RDPProcess process;

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SandboxedRDPSession()
        {
            // The constructor launches the child and blocks up to 20 seconds, throwing if it never
            // connects.
            Initialize();
        }

        #endregion
        #region Properties
        /// <summary>
        /// Is the session currently running (process launched and client connected).
        /// </summary>
        public bool IsRunning
        {
            get
            {
                // Connected is checked first so no proxy call goes out to an exited child.
                return process.Connected && process.ClientProxy.IsRunning;
            }
        }

        /// <summary>
        /// Configuration for the RDP session.
        /// </summary>
        public RDPConfiguration Configuration
        {
            // Every property below goes through the IPC proxy and blocks until the child replies.
            get
            {
                return process.ClientProxy.Configuration;
            }

            set
            {
                process.ClientProxy.Configuration = value;
            }
        }

        /// <summary>
        /// Memory buffer for the RDP session.
        /// </summary>
        public IMemoryBuffer MemoryBuffer { get; private set; }

        /// <summary>
        /// Callback for the server authentication.
        /// </summary>
        public OnAuthentication OnAuthentication
        {
            // Callback properties only store delegates on the server proxy; the child invokes them
            // over IPC.
            get
            {
                return process.ServerProxy.OnAuthenticationCallback;
            }

            set
            {
                process.ServerProxy.OnAuthenticationCallback = value;
            }
        }

        /// <summary>
        /// Cursor callback for the RDP session.
        /// </summary>
        public OnDefaultCursor OnDefaultCursor
        {
            get
            {
                return process.ServerProxy.DefaultCursorCallback;
            }

            set
            {
                process.ServerProxy.DefaultCursorCallback = value;
            }
        }

        /// <summary>
        /// Disconnection completed callback for the RDP session.
        /// </summary>
        public OnDisconnectionCompleted OnDisconnectionCompleted
        {
            get
            {
                return process.ServerProxy.DisconnectionCompletedCallback;
            }

            set
            {
                process.ServerProxy.DisconnectionCompletedCallback = value;
            }
        }

        /// <summary>
        /// Desktop size changed callback for the session.
        /// </summary>
        public DesktopSizeChanged OnDesktopSizeChanged
        {
            get
            {
                return process.ServerProxy.DesktopSizeChangedCallback;
            }

            set
            {
                process.ServerProxy.DesktopSizeChangedCallback = value;
            }
        }

        /// <summary>
        /// Free cursor callback.
        /// </summary>
        public OnFreeCursor OnFreeCursor
        {
            get
            {
                return process.ServerProxy.FreeCursorCallback;
            }

            set
            {
                process.ServerProxy.FreeCursorCallback = value;
            }
        }

        /// <summary>
        /// Error callback for the RDP session.
        /// </summary>
        public ErrorCodeReceived ErrorCodeReceived
        {
            get
            {
                return process.ServerProxy.ErrorCodeReceivedCallback;
            }

            set
            {
                process.ServerProxy.ErrorCodeReceivedCallback = value;
            }
        }

        /// <summary>
        /// Callback called when a new cursor must be created.
        /// </summary>
        public OnNewCursor OnNewCursor
        {
            get
            {
                return process.ServerProxy.NewCursorCallback;
            }

            set
            {
                process.ServerProxy.NewCursorCallback = value;
            }
        }

        /// <summary>
        /// Callback called when the session sets the cursor
        /// </summary>
        public OnSetCursor OnSetCursor
        {
            get
            {
                return process.ServerProxy.SetCursorCallback;
            }

            set
            {
                process.ServerProxy.SetCursorCallback = value;
            }
        }

        /// <summary>
        /// Callback called when the framebuffer is updated for a specific rectangle.
        /// </summary>
        public RegionUpdated OnRegionUpdated
        {
            get
            {
                return process.ServerProxy.RegionUpdatedCallback;
            }

            set
            {
                process.ServerProxy.RegionUpdatedCallback = value;
            }
        }

        /// <summary>
        /// Callback for a change in the server clipboard.
        /// </summary>
        public ServerClipboardChanged ServerClipboardChanged
        {
            get
            {
                return process.ServerProxy.ClipboardUpdatedCallback;
            }

            set
            {
                process.ServerProxy.ClipboardUpdatedCallback = value;
            }
        }

        /// <summary>
        /// Width of the current RDP session.
        /// </summary>
        public int Width
        {
            // Width and Height are read from the child on each access; they are not cached here.
            get
            {
                return process.ClientProxy.Width;
            }

            set
            {
                process.ClientProxy.Width = value;
            }
        }

        /// <summary>
        /// Height of the current RDP session.
        /// </summary>
        public int Height
        {
            get
            {
                return process.ClientProxy.Height;
            }

            set
            {
                process.ClientProxy.Height = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Close the RDP session.
        /// </summary>
        public void Close()
        {
            // If the child has already exited, nothing is sent and nothing is killed.
            if (process.Connected)
            {
                // Disconnect is requested before killing so the remote session can end in an
                // orderly way.
                process.ClientProxy.Disconnect();
                process.Stop();
            }
        }  

        /// <summary>
        /// Connect the RDP session.
        /// </summary>
        /// <returns>Result of the connection.</returns>
        public RDPConnectionResult Connect()
        {
            var result = process.ClientProxy.Connect();

            // Buffer size is 4 bytes per pixel, so 1920x1080 gives 8,294,400 bytes, named by the
            // session ID.
            if (result.Succesful)
                // Initialize shared memory segments
                MemoryBuffer = SharedMemoryBuffer.NewInstanceRead(process.ID, Width*Height*4);

            return result;

        }

        /// <summary>
        /// Disconnect the RDP session.
        /// </summary>
        public void Disconnect()
        {
            // Set before Close so the exit that Close triggers is ignored by
            // ConnectionStatusChanged.
            disconnecting = true;
            Close();
        }

        /// <summary>
        /// Force a refresh of the RDP session screen.
        /// </summary>
        public void StartUpdateProcess()
        {
            process.ClientProxy.StartUpdateProcess();
        }

        /// <summary>
        /// Send a key to the RDP session.
        /// </summary>
        /// <param name="key">key to send.</param>
        /// <param name="state">Modifier type pressed</param>
        /// <param name="keyValue">key code of the key to send.</param>
        /// <param name="hardwareKeycode">hardware code of the key to send.</param>
        /// <param name="down">Key down or key up.</param>
        public void SendKeyboardInput(Key key, ModifierType state, uint keyValue, ushort hardwareKeycode, bool down)
        {
            process.ClientProxy.SendKeyboardInput(key, state, keyValue, hardwareKeycode, down);
        }
        /// <summary>
        /// Send a keyboard activity to the RDP session using a scancode and flags.
        /// </summary>
        /// <param name="scanCode">Scancode to send</param>
        /// <param name="flags">Flags to send</param>
        public void SendKeyboardInput(uint scanCode, int flags)
        {
            process.ClientProxy.SendKeyboardInput(scanCode, flags);
        }

        /// <summary>
        /// Send a key to the RDP session.
        /// </summary>
        /// <param name="hardwareKeycode">Key code to send.</param>
        /// <param name="down">Key up or key down.</param> 
        public void SendKeyboardInput(uint hardwareKeycode, bool down)
        {
            process.ClientProxy.SendKeyboardInput(hardwareKeycode, down);
        }

        /// <summary>
        /// Send a keyboard activity using a unicode char code to the RDP session.
        /// </summary>
        /// <param name="unicodeChar">Unicode Char to send</param>
        public void SendKeyboardInput(char unicodeChar)
        {
            process.ClientProxy.SendKeyboardInput(unicodeChar);
        }

        /// <summary>
        /// Send a mouse movement activity to the RDP session.
        /// </summary>
        /// <param name="flags">Flags to send</param>
        /// <param name="x">Cursor X position</param>
        /// <param name="y">Cursor Y position</param>
        public void SendMouseInput(int flags, int x, int y)
        {
            process.ClientProxy.SendMouseInput(flags, x, y);
        }

        /// <summary>
        /// Send the client clipboard to the session.
        /// </summary>
        /// <param name="text"></param>
        public void SendClipboard(string text)
        {
            process.ClientProxy.SendClipboard(text);
        }

        /// <summary>
        /// Callback called when the RDP process receives a change in the connection status.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Empty event args.</param>
        private void ConnectionStatusChanged(object sender, EventArgs e)
        {
            // Only an unexpected exit or IPC failure is reported; an intentional disconnect stays
            // silent.
            if (process.Connected || disconnecting)
                return;

            // Every unexpected loss is reported with the same cancelled code, whatever the cause.
            ErrorCodeReceived?.Invoke((int) RDPHelper.ConnectError.ERRCONNECT_CONNECT_CANCELLED);
        }

        /// <summary>
        /// Initialize the RDP session.
        /// </summary>
        private void Initialize()
        {
            // The callback is attached before Launch so failures during startup are seen.
            process = new RDPProcess {OnConnectionStatusChangeCallback = ConnectionStatusChanged};

            if (!process.Launch())
                throw new Exception("Failed to initialise RDP client");
        }

        #endregion
    }
}
