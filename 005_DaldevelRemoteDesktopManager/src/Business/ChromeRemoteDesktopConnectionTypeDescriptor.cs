/*
 * Describes the remote desktop connection type named in its resources. The base constructor
 * receives its name, type value and icon, and the constructor allows embedded opening only, with
 * external mode and connection overrides turned off.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Managers.OptionManager;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ChromeRemoteDesktopConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ChromeRemoteDesktopConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_ChromeRemoteDesktop, ConnectionType.ChromeRemoteDesktop, SvgNames.ChromeRemoteDesktop)
        {
            SupportExternal = false;
            SupportEmbedded = true;
            SupportConnectionOverrides = false;
        }
    }
}
