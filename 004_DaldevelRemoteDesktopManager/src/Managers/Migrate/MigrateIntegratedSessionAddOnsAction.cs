/*
 * Converts connections that still use one of three integrated add-ons, identified by sub-type ID,
 * into their native connection types. For each match it sets the new type and clears the sub-type.
 * It then parses the add-on's XML properties into a configuration object and copies each of that
 * object's fields onto the matching typed settings. Finally it empties the XML, so the connection
 * no longer holds the old form. The method returns true only when a conversion happened.
 */
using Daldevel.RemoteDesktopManager.Business;
using RemoteDesktopManager.AddOn.AzureStorageExplorerAddOn;
using RemoteDesktopManager.AddOn.VmrcAddon;
using RemoteDesktopManager.AddOn.WindowsExplorerAddOn;

namespace Daldevel.RemoteDesktopManager.Managers.Migrate
{
    public class MigrateIntegratedSessionAddOnsAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            bool isMigrate = false;

            // Connections that are not add-ons, and add-ons with any other sub-type, fall through
            // unchanged and return false.
            if (connection.ConnectionType == ConnectionType.AddOn)
            {
                // Both sides are upper-cased before comparing, so a stored ID in lower or mixed
                // case still matches, whatever the casing of the literal.
                if (connection.ConnectionSubType.ToUpper() == "2B657353-30DC-411a-891D-8874E457F35F".ToUpper())
                {
                    connection.ConnectionType = ConnectionType.WindowsExplorer;
                    connection.ConnectionSubType = string.Empty;
                    // Properties is read here, before it is emptied at the end of the branch;
                    // clearing it any earlier would leave nothing to parse.
                    var config = WindowsExplorerConfiguration.FromXml(connection.AddOn.Properties);
                    connection.FileExplorer.CloseSessionIfCannotNavigate = config.CloseSessionIfCannotNavigate;
                    connection.FileExplorer.Domain = config.Domain;
                    connection.FileExplorer.Folder = config.Folder;
                    connection.FileExplorer.HideNavigationPane = config.HideNavigationPane;
                    connection.FileExplorer.Host = config.Host;
                    connection.FileExplorer.Password = config.Password;
                    connection.FileExplorer.RunAsAdmin = config.RunAsAdmin;
                    connection.FileExplorer.ShowHiddenFiles = config.ShowHiddenFiles;
                    connection.FileExplorer.UseRemote = config.UseRemote;
                    connection.FileExplorer.UserName = config.UserName;
                    connection.FileExplorer.ViewStyle = config.ViewStyle;
                    // Once its values live in FileExplorer, the add-on XML is dropped. The changed
                    // ConnectionType alone keeps this branch from matching on a later pass.
                    connection.AddOn.Properties = string.Empty;
                    isMigrate = true;
                }
                else if (connection.ConnectionSubType.ToUpper() == "45CF16EE-81AF-42fd-8585-BDCB69E390A8".ToUpper())
                {
                    // The steps match the Windows Explorer branch: set the type, then parse, copy
                    // and clear.
                    connection.ConnectionType = ConnectionType.AzureStorageExplorer;
                    connection.ConnectionSubType = string.Empty;
                    var config = AzureStorageExplorerConfiguration.FromXml(connection.AddOn.Properties);
                    connection.AzureStorage.AccountName = config.AccountName;
                    connection.AzureStorage.AccountSharedKey = config.AccountSharedKey;
                    connection.AzureStorage.Container = config.Container;
                    connection.AzureStorage.ForceNodeRefresh = config.ForceNodeRefresh;
                    connection.AzureStorage.LocalPath = config.LocalPath;
                    connection.AzureStorage.ShowFilesInTreeView = config.ShowFilesInTreeView;
                    connection.AzureStorage.ShowLocalFiles = config.ShowLocalFiles;
                    connection.AzureStorage.UseDevelopmentStorage = config.UseDevelopmentStorage;
                    connection.AzureStorage.UseSSL = config.UseSSL;
                    connection.AddOn.Properties = string.Empty;
                    isMigrate = true;
                }
                else if (connection.ConnectionSubType.ToUpper() == VMwareVmrcAddOn.ADDON_ID.ToUpper())
                {
                    connection.ConnectionType = ConnectionType.VMRC;
                    connection.ConnectionSubType = string.Empty;
                    var vmrc = VmrcConfiguration.FromXml(connection.AddOn.Properties);
                    connection.VMRC.AuthPassthrough = vmrc.AuthPassthrough;
                    connection.VMRC.Domain = vmrc.Domain;
                    connection.VMRC.Fullsreen = vmrc.Fullsreen;
                    connection.VMRC.Hostname = vmrc.Hostname;
                    connection.VMRC.Password = vmrc.Password;
                    connection.VMRC.PromptForVMName = vmrc.PromptForVMName;
                    connection.VMRC.UserName = vmrc.UserName;
                    connection.VMRC.UseVMPlayer = vmrc.UseVMPlayer;
                    connection.VMRC.VMid = vmrc.VMid;
                    connection.VMRC.VMName = vmrc.VMName;
                    connection.VMRC.VMPathAndFile = vmrc.VMPathAndFile;
                    connection.VMRC.VMWareConsole = vmrc.VMWareConsole;
                    connection.AddOn.Properties = string.Empty;
                    isMigrate = true;
                }
            }

            return isMigrate;
        }
    }
}
