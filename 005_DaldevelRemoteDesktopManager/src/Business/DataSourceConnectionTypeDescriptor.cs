using Daldevel.RemoteDesktopManager.Data;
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
    public class DataSourceConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DataSourceConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_DataSource, ConnectionType.DataSource, SvgNames.DataSource)
        {
            ConnectionCategory = ConnectionCategory.Misc;
            IsMisc = true;
        }        
    }
}
