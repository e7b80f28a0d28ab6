using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credentials a data source was opened with in this session, kept so it can log in again
    /// without asking. The data source ID is kept upper-case, as DataSourceManager looks it up.
    /// </summary>
    public class DataSourceSessionState
    {
        private string dataSourceId;

        public DataSourceSessionState()
        {
        }

        public DataSourceSessionState(string dataSourceId)
        {
            DataSourceId = dataSourceId;
        }

        public DataSourceSessionState(string dataSourceId, string userName, string domain, SecureString password)
        {
            DataSourceId = dataSourceId;
            UserName = userName;
            Domain = domain;
            Password = password;
        }

        public string DataSourceId
        {
            get => dataSourceId;
            set => dataSourceId = value?.ToUpperInvariant();
        }

        public string Domain { get; set; }

        public SecureString Password { get; set; }

        public string UserName { get; set; }
    }
}
