/*
 * Shared flow for connectors that show a session inside the application. Connect builds an
 * EmbeddedConnectionResult, asks the subclass for a view through CreateFrame, then passes that
 * view to EmbeddedViewManager.Open. A cancel, a null view or a null container each make Connect
 * return null instead of a result. The two-argument Connect forwards with a null undocked window.
 */
using Client;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Views.Embedded;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
	public abstract class EmbeddedConnector : BaseConnector
	{
		protected abstract IEmbeddedView CreateFrame(EmbeddedConnectionResult result);

		public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode, IForm undockedWindow)
		{

			var connectionResult = new EmbeddedConnectionResult(connection.ConnectionType, connection, openConnectionMode);


            // Building the result can already mark the open as cancelled, and then no view is
            // created at all.
            if (connectionResult.CancelOpenConnection)
			{
				return null;
			}

            var embeddedView = CreateFrame(connectionResult);

            
            if (embeddedView == null)
			{
				return null;
			}

            
            // The container is only requested once a view exists; docking follows the connection's
            // own Undocked flag.
            connectionResult.EmbeddedContainer = EmbeddedViewManager.Open(connection, embeddedView, true, openConnectionMode, connection.Undocked);

            
			if (connectionResult.EmbeddedContainer != null)
			{
				return connectionResult;
			}
            
			return null;
		}

		public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
		{

			return Connect(connection, openConnectionMode, null);
		}
	}
}
