/*
 * Describes the Device group type, a computer-like group that repeats its base's ComputerGroup
 * mode and COMPUTER prefix and so shares computer variables such as $COMPUTER_NAME$.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupDeviceConnectionTypeDescriptor : GroupComputerConnectionTypeDescriptor
    {
        public GroupDeviceConnectionTypeDescriptor() : base(BusinessResources.GroupConnectionType_Device, GroupConnectionType.Device, SvgNames.Device)
        {
        }
        public override VariableMode VariableMode { get { return VariableMode.ComputerGroup; } }
        public override string VariablePrefix { get { return "COMPUTER"; } }
    }
}
