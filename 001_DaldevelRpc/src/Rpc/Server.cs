/*
 * Listens through the given settings, accepts a client connection, runs the server handshake and
 * then serves register and call messages from that client. A register message gives each interface
 * an ID in the shared `interfaces` collection and is echoed back as a response carrying those IDs.
 * Calls and proxy use go through the single client the listener currently holds, so the server
 * works over one connection.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Structures;
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc {
    public class Server : Peer {

        public delegate void ServerConnectionEventHandler(Server server);
        public delegate void ServerRegisterEventHandler(Server server, string interfaceName);

        public event ServerConnectionEventHandler OnConnection;
        public event ServerConnectionEventHandler OnDisconnection;
        public event ServerRegisterEventHandler OnRegister;

        private ConnectionListener listener;

        /// <summary>
        /// Reads the port from the TCP listener's bound local endpoint rather than from the
        /// settings.
        /// </summary>
        public int Port => ((listener.Listener as TcpConnectionListener)?.TcpListener?.Server.LocalEndPoint as IPEndPoint).Port;

        /// <summary>
        /// Create an instance of Server
        /// </summary>
        public Server(ServerSettings settings, IArgumentSerializer argumentSerializer = null) : base(argumentSerializer ?? new MsgPackArgumentSerializer()) {

            listener = settings.CreateListener();
            listener.OnConnection += Listener_OnConnection;
            listener.OnDisconnection += Listener_OnDisconnection;

            listener.Start();
        }

        private void Listener_OnDisconnection(ConnectedClient client) {

            OnDisconnection?.Invoke(this);
        }

        /// <summary>
        /// Stops the listener as soon as a client connects, because ConnectionListener keeps only
        /// one client. The message handler is attached before the handshake. OnConnection is raised
        /// even when the handshake fails, after OnError.
        /// </summary>
        private void Listener_OnConnection(ConnectedClient client) {

            listener.Stop();

            client.OnMessage += Client_OnMessage;

            if (!client.Connection.DoServerHandshake()) {
                HandleError("Handshake failed");
            }

            OnConnection?.Invoke(this);
        }

        private void Client_OnMessage(ConnectedClient client, Message message) {

            switch (message.Type) {

                case MessageType.Register:
                    HandleRegisterMessage(client, message as RegisterMessage);
                    break;

                case MessageType.Call:
                    HandleCallMessage(client.Connection, message as CallMessage);
                    break;

                // Any other message type closes the client's connection.
                default:
                    Close();
                    break;
            }
        }

        private void HandleRegisterMessage(ConnectedClient client, RegisterMessage message) {

            // The response carries the IDs the server holds, also for a name it knew before.
            foreach (var @interface in message.Interfaces) {
                @interface.ID = interfaces.Add(@interface).ID;
            }

            // Only interfaces flagged Implemented are recorded as served by this client.
            client.RegisteredInterfaces.SetRange(message.Interfaces.Where(i => i.Flags.HasFlag(InterfaceFlags.Implemented)).ToArray());

            // The same message object is sent back, flagged as a response. The client's register
            // interceptor waits for it by interface name.
            message.Flags |= HeaderFlags.Response;
            client.Connection.Send(message);

            // OnRegister fires once per interface, only after the response has been sent.
            foreach (var @interface in message.Interfaces) {
                OnRegister?.Invoke(this, @interface.Name);
            }
        }

        public override void Close() {

            listener.GetClient()?.Connection.Stop();
        }

        internal override BaseConnection GetConnection() {

            return listener.GetClient()?.Connection;
        }

        /// <summary>
        /// The server assigns IDs itself, so it resolves a proxy interface by adding a fresh
        /// definition locally instead of asking the client.
        /// </summary>
        internal override Interface ResolveProxyInterface(Type type, bool implemented) {

            var definition = Interface.CreateDefinition(type);
            interfaces.Add(definition);

            return definition;
        }
    }
}
