/*
 * Wraps one accepted connection and re-raises its messages with itself as the sender. This lets
 * the server's handler reach the interfaces this client registered as implemented, kept in
 * RegisteredInterfaces.
 */
using Daldevel.Rpc.Misc;
using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc {

    internal class ConnectedClient {

        public delegate void MessageEventHandler(ConnectedClient client, Message message);
        public event MessageEventHandler OnMessage;

        public BaseConnection Connection { get; }
        public InterfaceCollection RegisteredInterfaces { get; } = new InterfaceCollection();

        public ConnectedClient(BaseConnection connection) {

            Connection = connection;
            connection.OnMessage += Connection_OnMessage;
        }

        private void Connection_OnMessage(BaseConnection connection, Message message) {
            OnMessage?.Invoke(this, message);
        }
    }
}
