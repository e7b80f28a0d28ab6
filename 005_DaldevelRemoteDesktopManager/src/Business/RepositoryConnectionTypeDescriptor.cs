/*
 * Describes the Repository connection type: a miscellaneous entry in the Imported category that
 * cannot open externally and takes no credentials. It overrides no accessors, so all host handling
 * comes from the base class.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RepositoryConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        public RepositoryConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Repository, ConnectionType.Repository, SvgNames.Repository)
        {
            this.IsMisc = true;
            this.ConnectionCategory = ConnectionCategory.Imported;
            this.SupportExternal = false;
            this.SupportCredentials = false;
        }
    }
}
