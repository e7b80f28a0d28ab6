/*
 * Security sub data source for hub personal that reports allow-shortcut as unsupported and exposes
 * its parent as a typed data source.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalSecuritySubDataSource : SecuritySubDataSource
    {
        #region Properties

        public override bool IsAllowShortcutSupported => false;

        protected HubPersonalConnectionDataSource DataSource => Parent as HubPersonalConnectionDataSource;
        #endregion
    }
}
