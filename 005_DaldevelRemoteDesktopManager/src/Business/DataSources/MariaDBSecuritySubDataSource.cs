/*
 * MySQL security sub data source for MariaDB whose offline password validation warning is always
 * an empty string.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class MariaDBSecuritySubDataSource : MySQLSecuritySubDataSource
    {
        #region Properties
        public override string OfflinePasswordValidationWarning => string.Empty;
        #endregion

    }
}
