namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Choices asked before a new database is created; they become the new data source's first
    /// settings.
    /// </summary>
    public class CreateDatabaseSettings
    {
        public bool AllowLocalPasswordTemplates { get; set; }

        public bool AllowLocalTemplates { get; set; }

        public bool AllowSubConnection { get; set; }

        public bool AllowVirtualGroups { get; set; }

        public bool EnablePwnedCheckByDefault { get; set; }

        public bool IsLockedDownByDefault { get; set; }

        public bool UseLegacySecurity { get; set; }
    }
}
