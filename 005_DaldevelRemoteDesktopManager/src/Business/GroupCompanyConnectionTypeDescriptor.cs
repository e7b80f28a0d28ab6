/*
 * Describes the Company group type with its resource name and icon, and ties its variables to
 * VariableMode.Company with the COMPANY prefix, so GetVariableName("name") returns $COMPANY_NAME$.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupCompanyConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupCompanyConnectionTypeDescriptor() : base(BusinessResources.GroupConnectionType_Company, GroupConnectionType.Company, SvgNames.Company)
        {
        }

        public override VariableMode VariableMode { get { return VariableMode.Company; } }
        public override string VariablePrefix { get { return "COMPANY"; } }
    }
}
