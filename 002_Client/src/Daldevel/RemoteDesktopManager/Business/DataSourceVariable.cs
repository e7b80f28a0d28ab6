namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A custom variable defined in the data source settings, replaced by its value wherever
    /// entries use its name.
    /// </summary>
    public class DataSourceVariable
    {
        public string Description { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
