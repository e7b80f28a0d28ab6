/*
 * Registers the WMI session-tool type, which is hidden by default and falls into the System
 * category. CreateRunner yields null, so this type supplies no runner of its own.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class WMISessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public WMISessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_WMI, SessionToolConnectionType.WMI, SvgNames.WMI)
    {
        DefaultVisibility = MacroScriptToolVisibility.Hidden;
    }

    public override BaseSessionToolRunner CreateRunner()
    {
        return null;
    }
}
