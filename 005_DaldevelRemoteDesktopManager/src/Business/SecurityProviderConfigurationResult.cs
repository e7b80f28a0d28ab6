namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What configuring a security provider for a data source gave: the data source, whether it
    /// succeeded and the provider settings to store.
    /// </summary>
    public class SecurityProviderConfigurationResult
    {
        public SecurityProviderConfigurationResult(IConnectionDataSource dataSource, bool success)
        {
            DataSource = dataSource;
            Success = success;
        }

        /// <summary>
        /// The provider settings, kept in the data source settings.
        /// </summary>
        public string Configuration { get; set; }

        public IConnectionDataSource DataSource { get; }

        public bool Success { get; }
    }
}
