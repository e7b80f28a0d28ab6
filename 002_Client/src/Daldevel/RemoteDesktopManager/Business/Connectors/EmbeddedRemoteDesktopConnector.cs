/*
 * Embedded RDP connector. CreateFrame wraps NewFrame and logs any exception silently, returning
 * null so the base Connect yields no result. NewFrame resolves a Global screen size from the
 * application options before creating the EmbeddedRDPView.
 */
using System;
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
	[Obfuscation]
	[ConnectorForConnectionTypeDescriptor(typeof(RDPConnectionTypeDescriptor), true)]
	public class EmbeddedRemoteDesktopConnector : EmbeddedConnector
	{
		protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
		{
			try
			{
				return NewFrame(result);
			}
			catch (Exception exception)
			{
				LogManager.LogSilentError(exception);
				return null;
			}
		}

		private static IEmbeddedView NewFrame(EmbeddedConnectionResult connectionResult)
		{

			// The resolved size is written into the connection object itself, so it no longer
			// reads Global afterwards; width and height are copied only when the global choice is
			// Custom.
			if (connectionResult.Connection.ScreenSize == ScreenSize.Global)
			{
				connectionResult.Connection.ScreenSize = OptionManager.Options.RDPDisplaySize;

				if (OptionManager.Options.RDPDisplaySize == ScreenSize.Custom)
				{
					connectionResult.Connection.RDP.CustomWidth = OptionManager.Options.RDPCustomWidth;
					connectionResult.Connection.RDP.CustomHeight = OptionManager.Options.RDPCustomHeight;
				}
			}

			var embeddedRDPView = new Client.Views.Embedded.EmbeddedRDPView(connectionResult);

			return embeddedRDPView;
		}
	}
}
