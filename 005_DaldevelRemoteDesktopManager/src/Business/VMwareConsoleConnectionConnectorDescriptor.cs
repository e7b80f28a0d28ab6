/*
 * Declares the VMware console connector descriptor, which relies wholly on base-class behavior.
 */
using Daldevel.IdentityModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VMwareConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        public VMwareConsoleConnectionConnectorDescriptor() : base()
        {

        }

    }
}
