/*
 * Turns a transport listener's connections into ConnectedClient events and keeps the most recently
 * accepted client, which Server uses as its only connection.
 */
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc {
    internal class ConnectionListener {

        public delegate void ConnectionEventHandler(ConnectedClient client);
        public event ConnectionEventHandler OnConnection;
        public event ConnectionEventHandler OnDisconnection;

        internal BaseConnectionListener Listener;

        /// <summary>
        /// Holds a single client, so each new connection replaces the previous one.
        /// </summary>
        private ConnectedClient client;

        public ConnectionListener(BaseConnectionListener listener) {

            Listener = listener;
            listener.OnConnection += Listener_OnConnection;
        }

        private void Listener_OnConnection(object sender, BaseConnection connection) {

            // On disconnection the handler raises OnDisconnection with the stored client, clears
            // the field and detaches itself from that connection.
            connection.OnDisconnection += Connection_OnDisconnection;

            client = new ConnectedClient(connection);
            OnConnection?.Invoke(client);
        }

        private void Connection_OnDisconnection(BaseConnection connection) {

            OnDisconnection?.Invoke(client);
            client = null;

            connection.OnDisconnection -= Connection_OnDisconnection;
        }

        public void Start() {

            Listener.Start();
        }

        public void Stop() {

            Listener.Stop();
        }

        public ConnectedClient GetClient() {
            return client;
        }
    }
}
