/*
 * Describes the Database group type with its resource name and icon, and ties its variables to
 * VariableMode.DatabaseGroup with the DB prefix, giving tokens such as $DB_NAME$.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupDatabaseConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupDatabaseConnectionTypeDescriptor() : base(BusinessResources.GroupConnectionType_Database, GroupConnectionType.Database, SvgNames.Database)
        {
        }

        public override VariableMode VariableMode { get { return VariableMode.DatabaseGroup; } }
        public override string VariablePrefix { get { return "DB"; } }
    }
}
