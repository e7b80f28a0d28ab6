/*
 * Embedded VNC connector: CreateFrame delegates to NewFrame, which only constructs an
 * EmbeddedVNCView from the result. An exception during construction is logged silently and becomes
 * null, so the base Connect returns no result.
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
    [ConnectorForConnectionTypeDescriptor(typeof(VNCConnectionTypeDescriptor), true)]
    public class EmbeddedVNCConnector : EmbeddedConnector
    {
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                return NewFrame(result);
            }
            catch (Exception exception)
            {
                // Silent logging means no error message reaches the user from here.
                LogManager.LogSilentError(exception);
                return null;
            }
        }

        private static IEmbeddedView NewFrame(EmbeddedConnectionResult connectionResult)
        {
            var embeddedVNCView = new EmbeddedVNCView(connectionResult);
            return embeddedVNCView;
        }
    }
}
