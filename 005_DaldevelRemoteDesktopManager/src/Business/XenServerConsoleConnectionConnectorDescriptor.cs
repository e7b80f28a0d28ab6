/*
 * Declares a XenServer console connector descriptor with only base-class behavior.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class XenServerConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        public XenServerConsoleConnectionConnectorDescriptor() : base()
        {

        }
    }
}
