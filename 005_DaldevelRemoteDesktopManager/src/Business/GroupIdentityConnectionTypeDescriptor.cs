/*
 * Describes the Identity group type with its resource name and icon, and ties its variables to
 * VariableMode.Identity with the IDENTITY prefix, giving tokens like $IDENTITY_NAME$.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupIdentityConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupIdentityConnectionTypeDescriptor() : base(BusinessResources.GroupConnectionType_Identity, GroupConnectionType.Identity, SvgNames.Identity)
        {
        }

        public override VariableMode VariableMode { get { return VariableMode.Identity; } }
        public override string VariablePrefix { get { return "IDENTITY"; } }
    }
}
