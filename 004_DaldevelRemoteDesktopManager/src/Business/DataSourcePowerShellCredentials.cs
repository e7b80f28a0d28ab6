using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Credentials given for a data source from outside the window (PowerShell, command line),
    /// used instead of asking the user when the data source opens.
    /// </summary>
    public class DataSourcePowerShellCredentials
    {
        public DataSourcePowerShellCredentials(string dataSourceId, string userName, SecureString password)
        {
            DataSourceId = dataSourceId;
            UserName = userName;
            Password = password;
        }

        public string DataSourceId { get; }

        public SecureString Password { get; }

        public string UserName { get; }
    }
}
