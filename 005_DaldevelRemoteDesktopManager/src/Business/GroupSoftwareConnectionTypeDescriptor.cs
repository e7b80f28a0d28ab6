/*
 * Software group type, derived from the plain group descriptor. Its variables use the software
 * macro-tag mode and a SOFTWARE prefix instead of COMPUTER.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class GroupSoftwareConnectionTypeDescriptor : GroupConnectionTypeDescriptor
{
    public GroupSoftwareConnectionTypeDescriptor()
        : base(BusinessResources.GroupConnectionType_Software, GroupConnectionType.Software, SvgNames.Software)
    {
    }

    public override VariableMode VariableMode => VariableMode.SoftwareMacroTag;

    public override string VariablePrefix => "SOFTWARE";
}
