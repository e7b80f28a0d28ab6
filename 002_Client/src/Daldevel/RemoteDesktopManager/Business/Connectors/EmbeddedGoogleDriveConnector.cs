/*
 * Shows entries of its connection type in an embedded view and is registered for both values of
 * the descriptor flag. Any exception thrown while constructing the view is logged as a silent
 * error, and CreateFrame returns null, so no frame is created.
 */
using System;
using System.Reflection;

using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(GoogleDriveConnectionTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(GoogleDriveConnectionTypeDescriptor), false)]
    [Obfuscation]
    public class EmbeddedGoogleDriveConnector : EmbeddedConnector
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
            return new EmbeddedGoogleDriveView(connectionResult);
        }
    }
}
