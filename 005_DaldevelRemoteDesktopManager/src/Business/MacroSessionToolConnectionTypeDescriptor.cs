/*
 * Registers the macro session-tool type, the only one that the Category property maps to Macro,
 * and creates a MacroSessionToolRunner for each runner request.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class MacroSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public MacroSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_Macro, SessionToolConnectionType.Macro, SvgNames.Macro)
    {
    }

    public override BaseSessionToolRunner CreateRunner()
    {
        return new MacroSessionToolRunner();
    }
}
