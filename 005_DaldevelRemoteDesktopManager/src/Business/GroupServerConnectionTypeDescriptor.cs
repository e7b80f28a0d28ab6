/*
 * Server group type: a computer-group descriptor that uses the server macro-tag mode and the same
 * COMPUTER prefix as the printer and workstation types.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class GroupServerConnectionTypeDescriptor : GroupComputerConnectionTypeDescriptor
{
    public GroupServerConnectionTypeDescriptor()
        : base(BusinessResources.GroupConnectionType_Server, GroupConnectionType.Server, SvgNames.Server)
    {
    }

    public override VariableMode VariableMode => VariableMode.ServerMacroTag;

    public override string VariablePrefix => "COMPUTER";
}
