/*
 * Embedded connector for web browser and data entries. CreateFrame delegates to NewFrame, which
 * constructs an EmbeddedWebBrowserView from the result; construction errors are logged silently
 * and turned into null, making the base Connect return null.
 * WebBrowserConnector.OpenEmbeddedBrowser creates this connector directly to show a URL or
 * connection inside the application.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using System.Reflection;
using Client;
using Client.Interfaces;
using Client.Views.Embedded;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [Obfuscation]
	[ConnectorForConnectionTypeDescriptor(typeof(WebBrowserConnectionTypeDescriptor), true)]
	[ConnectorForConnectionTypeDescriptor(typeof(DataEntryDescriptor), true)]
	public class EmbeddedWebBrowserConnector : EmbeddedConnector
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
            var embeddedWebBrowserView = new EmbeddedWebBrowserView(connectionResult);
            return embeddedWebBrowserView;
        }
    }
}
