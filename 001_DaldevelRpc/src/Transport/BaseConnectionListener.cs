/*
 * Base for listeners that accept incoming connections and pass each one to OnConnection
 * subscribers through HandleConnection.
 */
namespace Daldevel.Rpc.Transport
{
	internal abstract class BaseConnectionListener
	{
		public abstract void Start();
		public abstract void Stop();

		public event BaseConnectionEventHandler OnConnection;

		protected void HandleConnection(BaseConnection connection)
		{
			OnConnection?.Invoke(this, connection);
		}

		public delegate void BaseConnectionEventHandler(object sender, BaseConnection connection);
	}
}
