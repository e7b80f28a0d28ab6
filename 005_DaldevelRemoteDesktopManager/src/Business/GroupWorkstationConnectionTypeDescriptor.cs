/*
 * Workstation group type: a computer-group descriptor with the workstation macro-tag mode and the
 * COMPUTER prefix, which the printer and server group types also return.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class GroupWorkstationConnectionTypeDescriptor : GroupComputerConnectionTypeDescriptor
{
    public GroupWorkstationConnectionTypeDescriptor()
        : base(BusinessResources.GroupConnectionType_Workstation, GroupConnectionType.Workstation, SvgNames.Workstation)
    {
    }

    public override VariableMode VariableMode => VariableMode.WorkstationMacroTag;

    public override string VariablePrefix => "COMPUTER";
}
