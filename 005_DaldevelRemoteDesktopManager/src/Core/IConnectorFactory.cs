/*
 * A service that builds a connector for either an add-on or a built-in connection type descriptor;
 * both methods default to not embedded and accept an optional nullable custom tag.
 */
namespace Core
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Connectors;
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    public interface IConnectorFactory : IService
    {
        BaseConnector ConnectorForAddOnConnectionTypeDescriptor(AddOnConnectionTypeDescriptor addOnConnectionTypeDescriptor, bool embedded = false, System.Nullable<int> customTag = default);

        BaseConnector ConnectorForConnectionTypeDescriptor(BaseConnectionTypeDescriptor baseConnectionTypeDescriptor, bool embedded = false, System.Nullable<int> customTag = default);
    }
}
