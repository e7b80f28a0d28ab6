using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Daldevel.Rpc.Rpc;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Wrapper around an <see cref="ExternalProcess"/> dedicated to the RDP client.
    /// </summary>
    internal class RDPProcess
    {
        #region Constants

        /// <summary>
        /// File name of the sandboxed program, found beside this one.
        /// </summary>
        private const string DefaultExecutableName = "FreeRDPSandboxed";

        #endregion
        #region Readonly fields

        private readonly ExternalProcess process;
        /// <summary>
        /// Set by the server's register handler; Launch waits on it to know the child has connected
        /// back.
        /// </summary>
        private readonly AutoResetEvent connectionWaitHandle = new AutoResetEvent(false);
        #endregion

        #region Fields

        private bool clientConnected;

        private IRDPClientProxy clientProxy;

        private string id;

        private Rpc.Rpc.Server server;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public RDPProcess()
        {

            process = new ExternalProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultExecutableName));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Proxy for the process.
        /// </summary>
        public IRDPClientProxy ClientProxy
        {
            get
            {
                // Created lazily and needs server, so reading it before Launch throws.
                return clientProxy ?? (clientProxy = server.InstanciateProxy<RDPClientProxyImplementation>());
            }
        }

        /// <summary>
        /// Is the process currently connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                return process.Connected;
            }
        }

        /// <summary>
        /// ID for the RDP session.
        /// </summary>
        public string ID
        {
            get
            {
                if (id == null)
                {
                    // A 16-byte GUID becomes 24 Base64 characters; '/' and '+' are swapped so the
                    // ID can serve as a name.
                    string rawID = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                    rawID = rawID.Replace("/", "_").Replace("+", "-");

                    // Remove special characters.
                    id = rawID.Substring(0, 22);
                }
                return id;
            }

        }

        /// <summary>
        /// Quicker access to the underlying process callback.
        /// </summary>
        public ExternalProcess.ConnectionStatusChangeCallback OnConnectionStatusChangeCallback
        {
            set
            {
                process.OnConnectionStatusChanged = value;
            }
        }

        /// <summary>
        /// Proxy for the server connected to the child process.
        /// </summary>
        public RDPServerProxy ServerProxy { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Launch the child process.
        /// </summary>
        /// <returns>True is client connects, false if not</returns>
        public bool Launch()
        {
            // Port 0 lets the system pick a free loopback port, which the child receives as its
            // first argument.
            server = new Rpc.Rpc.Server(new TcpServerSettings(IPAddress.Loopback, 0));
            ServerProxy = new RDPServerProxy();

            server.RegisterCallee(ServerProxy);

            // The child receives "<port> <id>", for example "40123 AbCdEfGhIjKlMnOpQrStUv".
            var arg = server.Port.ToString(CultureInfo.InvariantCulture) + " " + ID;

            // Handlers are attached before the child starts so an early register or error is not
            // missed.
            server.OnRegister += (Server, s) =>
                                 {
                                     clientConnected = true;
                                     connectionWaitHandle.Set();
                                 };

            // Disconnection and IPC errors reuse the process status callback so the session checks
            // whether the child is still alive.
            server.OnDisconnection += server1 =>
                                      {
                                          process.OnConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
                                      };

            server.OnError += (client, message) =>
                              {
                                  LogManager.LogDebug("RDP IPC: " + message);
                                  process.OnConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
                              };

            // Launch FreeRDP with the arguments
            if(!process.Start(arg))
                return false;

            // The AutoResetEvent will unblock with a timeout of 20s instead of blocking forever.
            connectionWaitHandle.WaitOne(TimeSpan.FromSeconds(20));
            return clientConnected;
        }

        public void Stop()
        {
            process?.Stop();
        }
        #endregion
    }
}
