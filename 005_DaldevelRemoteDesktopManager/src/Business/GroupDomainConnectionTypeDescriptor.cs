/*
 * Describes the Domain group type with its resource name and icon, and ties its variables to
 * VariableMode.DomainGroup with the DOMAIN prefix, giving tokens like $DOMAIN_NAME$.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupDomainConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupDomainConnectionTypeDescriptor() : base(BusinessResources.GroupConnectionType_Domain, GroupConnectionType.Domain, SvgNames.Domain)
        {
        }

        public override VariableMode VariableMode { get { return VariableMode.DomainGroup; } }
        public override string VariablePrefix { get { return "DOMAIN"; } }
    }
}
