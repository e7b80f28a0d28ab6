/*
 * Registers the smart folder entry type under the miscellaneous category and turns off opening,
 * external launch, connection overrides and every credential option, so this descriptor carries no
 * host or login data.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class SmartFolderConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public SmartFolderConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_SmartFolder, ConnectionType.SmartFolder, Managers.SvgNames.SmartFolder)
        {
            IsMisc = true;
            SupportExternal = false;
            SupportOpen = false;
            ConnectionCategory = ConnectionCategory.Misc;
            SupportConnectionOverrides = false;
            SupportCredentialRepository = false;
            SupportCredentials = false;
        }
    }
}
