/*
 * Thin static entry point that passes showing the pack data source window on to UIService.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PackDataSourceManager
    {
        static PackDataSourceManager()
        {
            
        }

        public static void ShowPackDataSource()
        {
           UIService.ShowPackDataSource();
        }
    }
}
