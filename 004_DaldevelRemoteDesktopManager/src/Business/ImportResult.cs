namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an import or paste did with the entries it was given.
    /// </summary>
    public class ImportResult
    {
        public int AddCount { get; set; }

        public int IgnoreCount { get; set; }

        /// <summary>
        /// The number of entries the user is told about: added, skipped, overwritten or ignored.
        /// </summary>
        public int NotificationCount => AddCount + SkipCount + OverwriteCount + IgnoreCount;

        public int OverwriteCount { get; set; }

        public int SkipCount { get; set; }
    }
}
