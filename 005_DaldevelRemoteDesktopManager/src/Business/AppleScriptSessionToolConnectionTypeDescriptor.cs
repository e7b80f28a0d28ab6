/*
 * Registers the AppleScript session-tool type with its display name, type value and icon, and
 * hands out a new AppleScriptSessionToolRunner each time a runner is requested.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class AppleScriptSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public AppleScriptSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_AppleScript, SessionToolConnectionType.AppleScript, SvgNames.AppleScript)
    {
    }

    public override BaseSessionToolRunner CreateRunner()
    {
        return new AppleScriptSessionToolRunner();
    }
}
