using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

#if !MAC
using System.Windows.Forms;
using System.Windows.Forms.Design;
#endif

#region

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DropBoxExplorerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DropBoxExplorerConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_DropBox, ConnectionType.DropBox, SvgNames.DropBox)
        {
            ConnectionCategory = ConnectionCategory.Tool;
            SupportConnectionOverrides = false;
            SupportEmbedded = true;
            SupportExternal = false;
            SupportBuiltIn = true;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.DropBox.Email;
        }
    }
}
