/*
 * Opens web browser and data entries outside the embedded view, and offers static helpers that
 * open content embedded instead. The URL helper builds a dynamic WebBrowser connection flagged
 * OpenEmbedded and passes it to EmbeddedWebBrowserConnector in EmbeddedTab mode; the connection
 * helper does the same for an existing connection and returns null for null. Connect hands the
 * settings to WebBrowserService.OpenBrowser and pauses 250 ms before returning when a process was
 * started.
 */
using System.Reflection;
using System.Threading;
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gdk;
using HtmlAgilityPack;
using ResponseType = Gtk.ResponseType;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
	[Obfuscation]
	[ConnectorForConnectionTypeDescriptor(typeof(WebBrowserConnectionTypeDescriptor), false)]
	[ConnectorForConnectionTypeDescriptor(typeof(DataEntryDescriptor), false)]
	public class WebBrowserConnector : BaseConnector
	{
		public static ConnectionResult OpenEmbeddedBrowser(string url, string title)
		{
			var connection = ConnectionManager.CreateConnectionDynamicInstance(ConnectionType.WebBrowser);
			connection.WebBrowserUrl = url;
			connection.OpenEmbedded = true;
			connection.Name = title;


            return new EmbeddedWebBrowserConnector().Connect(connection, OpenConnectionMode.EmbeddedTab);

		}

		/// <summary>
		/// Launches browser instance based on connection.
		/// </summary>
		public static ConnectionResult OpenEmbeddedBrowser(Connection connection, OpenConnectionMode connectionMode = OpenConnectionMode.EmbeddedTab)
		{
			if (connection == null)
			{
				return null;
			}

            return new EmbeddedWebBrowserConnector().Connect(connection, connectionMode);

		}
		
		

		public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
		{
			if (connection == null)
			{
				return null;
			}

			var connectionResult = WebBrowserService.OpenBrowser(connection,
				connection.Web,
				connection.AsWebConnection().WebBrowserUrl,
				connection.WebBrowserApplication, 
				openConnectionMode);

			// A null result, or one without a process, is returned as it is with no pause.
			if (connectionResult == null || connectionResult.Process == null)
			{
				return connectionResult;
			}
			else
			{
				try
				{
					// Any exception from the sleep is swallowed; the result is returned either
					// way.
					Thread.Sleep(250);
				}
				catch
				{
				}

				return connectionResult;
			}
		}
	}
}
