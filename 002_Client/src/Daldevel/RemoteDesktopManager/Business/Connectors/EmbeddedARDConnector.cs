/*
 * Opens entries of its connection type inside an embedded view, and is registered only with the
 * true flag of its descriptor. CreateFrame builds the view through NewFrame. Any exception while
 * building it is logged silently, and null is returned instead of a view.
 */
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(AppleRemoteDesktopConnectionTypeDescriptor), true)]
    [Obfuscation]
    public class EmbeddedARDConnector : EmbeddedConnector
    {
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                return NewFrame(result);
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e, true);
                return null;
            }
        }

        private static IEmbeddedView NewFrame(EmbeddedConnectionResult connectionResult)
        {
            return new EmbeddedARDView(connectionResult);
        }
    }
}
