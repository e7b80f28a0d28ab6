/*
 * Opens a connection from the given settings, starts it and runs the client handshake, moving
 * State through Connecting, Handshake and Connected. Message and disconnection handlers are
 * attached only after a successful handshake. Incoming call messages go to the shared Peer call
 * handling, and any other message type closes the client. Proxy interfaces are resolved by sending
 * a RegisterMessage and waiting for the matching reply on the same connection.
 */
using System;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Misc;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Structures;
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc {

    public sealed class Client : Peer {

        public event ConnectionEventHandler OnDisconnection;

        internal BaseConnection Connection { get; }

        public ClientState State { get; private set; }

        /// <summary>
        /// Create an instance of Client.
        /// </summary>
        public Client(ClientSettings settings, IArgumentSerializer argumentSerializer = null) : base(argumentSerializer ?? new MsgPackArgumentSerializer()) {

            State = ClientState.Connecting;
            Connection = settings.Connect();
            Connection.Start();

            State = ClientState.Handshake;

            // On failure the connection is stopped and the error reported before throwing, so no
            // client object is returned with a half-open connection.
            if (!Connection.DoClientHandshake()) {
                Close();
                HandleError("Handshake failure");
                throw new InvalidOperationException("Handshake failure");
            }

            State = ClientState.Connected;

            Connection.OnDisconnection += Connection_OnDisconnection;
            Connection.OnMessage += Connection_OnMessage;
        }

        public override void Close() {

            State = ClientState.Disconnecting;

            Connection.Stop();

            State = ClientState.Disconnected;
        }

        private void Connection_OnMessage(BaseConnection connection, Message message) {

            switch (message.Type) {

                case MessageType.Call:
                    HandleCallMessage(connection, message as CallMessage);
                    break;

                // Any message other than a call, including a stray reply, ends the session.
                default:
                    Close();
                    break;
            }
        }

        private void Connection_OnDisconnection(BaseConnection connection) {

            // The client itself is passed as the sender, not the underlying connection.
            OnDisconnection?.Invoke(this);
        }

        internal override Interface ResolveProxyInterface(Type type, bool implemented) {

            var definition = Interface.CreateDefinition(type);

            if (implemented) {
                definition.Flags |= InterfaceFlags.Implemented;
            }

            // The answer is awaited before the message is sent, so a quick answer is not taken for
            // an unexpected message.
            var interceptor = Connection.InterceptRegisterMessage(definition.Name);

            Connection.Send(new RegisterMessage(new Interface[] { definition }));

            // If no reply arrives within the wait, null is returned instead of an exception being
            // thrown.
            if (interceptor.Wait(1000000)) {
                return interceptor.Result.Interfaces[0];
            }

            return null;
        }

        internal override BaseConnection GetConnection() {

            return Connection;
        }
    }
}
