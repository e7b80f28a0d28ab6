/*
 * Registers the WASPPowerShell session-tool type with its icon. It is hidden by default and
 * counted as a Session tool, and CreateRunner yields null, so it provides no runner.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class WaspSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public WaspSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_WASPPowerShell, SessionToolConnectionType.WASPPowerShell, SvgNames.Wasp)
    {
        DefaultVisibility = MacroScriptToolVisibility.Hidden;
    }

    public override BaseSessionToolRunner CreateRunner()
    {
        return null;
    }
}
