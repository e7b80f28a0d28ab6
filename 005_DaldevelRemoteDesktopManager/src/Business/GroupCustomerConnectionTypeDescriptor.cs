/*
 * Describes the Customer group type with its resource name and icon, and ties its variables to
 * VariableMode.Customer with the CUSTOMER prefix, giving tokens such as $CUSTOMER_NAME$.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupCustomerConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupCustomerConnectionTypeDescriptor() : base(BusinessResources.GroupConnectionType_Customer, GroupConnectionType.Customer, SvgNames.Customer)
        {
        }
        public override VariableMode VariableMode { get { return VariableMode.Customer; } }
        public override string VariablePrefix { get { return "CUSTOMER"; } }
    }
}
