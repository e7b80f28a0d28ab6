/*
 * Describes the plain Folder group type: it is marked general, placed in the Default category, and
 * uses VariableMode.FolderGroup with the GROUP prefix, giving tokens like $GROUP_NAME$.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupFolderConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupFolderConnectionTypeDescriptor() : base(BusinessResources.GroupConnectionType_Folder, GroupConnectionType.Folder, SvgNames.Folder)
        {
            this.IsGeneral = true;
        }

        public override GroupCategory Category { get { return GroupCategory.Default; } }
        public override VariableMode VariableMode { get { return VariableMode.FolderGroup; } }
        public override string VariablePrefix { get { return "GROUP"; } }
    }
}
