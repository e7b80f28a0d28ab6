/*
 * Embedded dashboard connector for Wayk Den entries. With a connection present it prepares its
 * credentials through SessionToolManager, then builds an EmbeddedWaykDenMachinesView; a null
 * connection yields null. Unlike the other embedded connectors, exceptions here are not caught.
 */
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using System.Reflection;
using Client;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [Obfuscation]
    [ConnectorForConnectionTypeDescriptor(typeof(WaykDenConnectionTypeDescriptor), true)]
    public class EmbeddedWaykDenDashboardConnector : EmbeddedConnector
    {
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            if (result.Connection == null)
            {
                return null;
            }
            
            if (result.Connection != null)
            {
                SessionToolManager.PrepareCredentials(result.Connection);
            }

            return new EmbeddedWaykDenMachinesView(result);
        }
    }
}
