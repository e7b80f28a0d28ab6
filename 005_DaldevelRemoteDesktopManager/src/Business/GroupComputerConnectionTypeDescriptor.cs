/*
 * Base for computer-like group types: the protected constructor passes name, type and icon
 * through, and the class sets VariableMode.ComputerGroup and the COMPUTER prefix, which
 * FindVariableContext uses to match any computer-like group.
 */
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupComputerConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        protected GroupComputerConnectionTypeDescriptor(string name, GroupConnectionType connectionType, string svgName) : base(name, connectionType, svgName)
        {
        }

        public override VariableMode VariableMode { get { return VariableMode.ComputerGroup; } }
        public override string VariablePrefix { get { return "COMPUTER"; } }
    }
}
